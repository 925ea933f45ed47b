using System;
using System.Linq;

namespace Utl
{
    /// <summary>
    /// In case of a runtime error GUI friendly exceptions can provide information about the location of the error
    /// inside the process code and a language text entry to display anywhere the SUMO environment uses the
    /// language database.
    /// </summary>
    public class GUIFriendlyException : Exception
    {
        private const int LangParamCount = 20;

        /// <summary>
        /// Gets or sets the language entry, can emit error text to language database.
        /// </summary>
        public string LangEntry { get; set; }

        /// <summary>
        /// Gets or sets the location information, currently file name and cell reference.
        /// </summary>
        public ExceptionSource ProcessCodeError { get; set; }

        public GUIFriendlyException(string normalmessage, string guimessage, ExceptionSource pcError, Exception innerEx)
            : base(normalmessage, innerEx)
        {
            this.ProcessCodeError = pcError;
            this.LangEntry = guimessage;
        }

        public GUIFriendlyException(string normalmessage, string guimessage, ExceptionSource pcError)
            : base(normalmessage)
        {
            this.ProcessCodeError = pcError;
            this.LangEntry = guimessage;
        }

        /// <summary>
        /// Missing keys and null values both give the "[N/A]" placeholder, so every slot filled by
        /// GetLangParams holds text.
        /// </summary>
        private string GetData(ExDataKey key)
        {
            if (this.Data.Contains(key) && this.Data[key] != null)
            {
                return this.Data[key].ToString();
            }

            return "[N/A]";
        }

        /// <summary>
        /// Gets the information found in the Data dictionary to array form for language database consumption.
        /// </summary>
        /// <returns>Arry of strings</returns>
        public string[] GetLangParams()
        {
            var array = new string[LangParamCount];

            // Slots are indexed by the numeric value of ExDataKey, starting at ExDataKey.File.
            // Slots below that value stay null, and nothing at or beyond LangParamCount is read.
            for (ExDataKey i = ExDataKey.File; (int)i < LangParamCount; i++)
            {
                array[(int)i] = GetData(i);
            }

            return array;
        }

        public string DataToString()
        {
            // Only entries keyed by ExDataKey are listed, and a null value prints as an empty
            // string.
            var keys = this.Data.Keys.OfType<ExDataKey>();
            return string.Join(", ", keys.Select(k => (k.ToString() + ": " + (this.Data[k] == null ? "" : this.Data[k].ToString()))));
        }
    }
}
