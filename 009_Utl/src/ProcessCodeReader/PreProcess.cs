using System.Text;

namespace ProcessCodeReader
{
    /// <summary>
    /// Rewrites source text before it is parsed.
    /// </summary>
    public interface IPreProcess
    {
        string Replace(string source);
    }

    /// <summary>
    /// Turns typographic characters that spreadsheets and users type (non-breaking space, dashes
    /// and minus signs, curly quotes) into their plain ASCII forms.
    /// </summary>
    public class DefaultPreProcessor : IPreProcess
    {
        private const string Human = "\u00A0\u2212\u2013\u2014\u2018\u2019\u201C\u201D";
        private const string Ascii = " ---''\"\"";

        public string Replace(string source)
        {
            if (string.IsNullOrEmpty(source) || source.IndexOfAny(Human.ToCharArray()) < 0)
            {
                return source;
            }

            var sb = new StringBuilder(source);

            for (int i = 0; i < Human.Length; i++)
            {
                sb.Replace(Human[i], Ascii[i]);
            }

            return sb.ToString();
        }
    }
}
