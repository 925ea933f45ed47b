using System.Text;

namespace Sumo.Support.DataManipulation
{
    /// <summary>
    /// Collects the text in memory; the files an object names are not needed for its text copy.
    /// </summary>
    class StringBuilderWrap : IStringBuilder
    {
        private readonly StringBuilder _text = new StringBuilder();

        public void Append(string str)
        {
            _text.Append(str);
        }

        public void IncludeFile(string fileName) { }

        public override string ToString()
        {
            return _text.ToString();
        }
    }
}
