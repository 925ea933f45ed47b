/*
 * Builds the workbook's shared-string table from a streamed sharedStrings.xml, so sheet cells can
 * look up their text by index. LoadStream drives TokenReader.ReadStream with a callback that keeps
 * parse state in local variables and appends one plain string and one marked-up string per `si`
 * element. The two arrays share one index and are read back through GetNormalizedString and
 * GetRichString. The rich copy records changes in vertical alignment (subscript, superscript,
 * normal) as backslash markers.
 */
using System.IO;
using System.Web;

namespace XlRipper.Reader.Internal
{
    class SharedStrings
    {
        /// <summary>
        /// Plain text per shared index. Capacity grows by doubling, so slots past the last loaded
        /// string stay null.
        /// </summary>
        private string[] _normalizedStrings;
        private string[] _richStrings;        

        public SharedStrings()
        {
        }

        /// <summary>
        /// Returns null before any load and for any index outside the array, including negative
        /// ones.
        /// </summary>
        public string GetNormalizedString(int index)
        {
            if (_normalizedStrings == null || index < 0 || index >= _normalizedStrings.Length)
                return null;

            return _normalizedStrings[index];
        }

        /// <summary>
        /// A null result means "no markup". When the rich copy equals the plain one, the string had
        /// neither alignment markers nor backslashes. For example, "abc" stored as "abc" in both
        /// arrays yields null.
        /// </summary>
        public string GetRichString(int index)
        {
            if (_normalizedStrings == null || _richStrings == null || index < 0 || index >= _normalizedStrings.Length || index >= _richStrings.Length)
                return null;

            if (_normalizedStrings[index] == _richStrings[index])
                return null;

            return _richStrings[index];
        }

        private enum SubsType
        {
            Subscript, Normal, Superscript
        }
        
        /// <summary>
        /// Callback state lives in these locals across calls, so tokens must arrive in document
        /// order. The arrays are filled in place on this instance.
        /// </summary>
        public void LoadStream(StreamReader sr)
        {
            int sharedIndex = 0;
            SubsType currentSubs = SubsType.Normal;
            string currentRich="";
            string currentNormalized="";
            bool isReading = false;
            bool isPhonetic = false;
            bool isFontChanging = false;
            SubsType nextSubs = SubsType.Normal;

            TokenReader.ReadStream(sr, delegate (string str, bool tag)
            {
                if (tag) // Si es una etiqueta
                {
                    // Only the first `sst` with a uniqueCount resets the table, because
                    // _normalizedStrings is null only until then. After the reset the arrays have
                    // zero length, so the first `/si` grows them to 16. Without uniqueCount
                    // nothing is reset and the arrays are created at the first `/si`.
                    if (_normalizedStrings == null && str.StartsWith("sst "))
                    {
                        var s = TokenReader.GetAttribute(str, "uniqueCount");
                        if (string.IsNullOrEmpty(s))
                            return;

                        sharedIndex = 0;
                        this._normalizedStrings = new string[0];
                        this._richStrings = new string[0];
                        currentSubs = SubsType.Normal;
                        currentRich = currentNormalized = "";
                    }
                    else if (str == "t" || str.StartsWith("t "))
                    {
                        // Matches `t` and forms with attributes such as `t xml:space="preserve"`.
                        // A self-closing `t .../` leaves reading off.
                        isReading = !str.EndsWith("/");
                    }
                    else if (str == "/t")
                    {
                        isReading = false;
                    }
                    else if (!isReading && str.StartsWith("rPh "))   // Si no estamos leyendo un valor y empieza la etiqueta rPh                   
                    {
                        // A phonetic run is recognised only outside a text element. While it is
                        // open, even text inside its own `t` is dropped.
                        isPhonetic = !str.EndsWith("/");   // Comprobamos si se cierra aquí mismo y sino activamos el flag
                    }
                    else if (str == "/rPh") // Si estamos dentro de un rPh y se cierra la etiqueta
                    {
                        isPhonetic = false; // Desactivamos el flag
                    }
                    else if (str == "rPr")
                    {
                        isFontChanging = !str.EndsWith("/");
                        // Reset on every run property block, so a run without vertAlign falls back
                        // to normal alignment.
                        nextSubs = SubsType.Normal;
                    }
                    else if (str=="/rPr")
                    {
                        isFontChanging = false;

                        // A marker is written only when the alignment differs from the previous
                        // run. For runs "H", "2" (subscript) and "O" (no vertAlign), the rich text
                        // is "H\d2\mO" while the plain text is "H2O".
                        if (nextSubs != currentSubs)
                        {
                            currentSubs = nextSubs;
                            switch (currentSubs)
                            {
                                case SubsType.Normal: 
                                    currentRich += "\\m"; break;
                                case SubsType.Subscript:
                                    currentRich += "\\d"; break;
                                case SubsType.Superscript:
                                    currentRich += "\\u"; break;
                            }
                        }

                    }
                    else if (isFontChanging && str.StartsWith("vertAlign "))
                    {
                        switch (TokenReader.GetAttribute(str, "val"))
                        {
                            case "superscript":
                                nextSubs = SubsType.Superscript;
                                break;
                            case "subscript":
                                nextSubs = SubsType.Subscript;
                                break;
                            // Any other val, such as "baseline", counts as normal alignment.
                            default:
                                nextSubs = SubsType.Normal;
                                break;
                        }

                    }                     
                    else if (str == "/si")
                    {
                        if (_normalizedStrings == null || sharedIndex >= _normalizedStrings.Length)
                        {
                            // Capacity goes 16, 32, 64 and so on. Array.Resize creates the array
                            // when the reference is still null.
                            var size = System.Math.Max(16, (_normalizedStrings == null ? 0 : _normalizedStrings.Length) * 2);
                            System.Array.Resize(ref _normalizedStrings, size);
                            System.Array.Resize(ref _richStrings, size);
                        }

                        _normalizedStrings[sharedIndex] = currentNormalized;
                        _richStrings[sharedIndex] = currentRich;
                        sharedIndex++;
                        currentNormalized = "";
                        currentRich = "";
                        // Each string starts at normal alignment, so a leading subscript run in
                        // the next string emits `\d` again.
                        currentSubs = SubsType.Normal;
                    }
                }
                else // Si son texto
                {                    
                    // Text counts only inside a `t` element and outside a phonetic run. Entities
                    // such as `&amp;` are decoded first.
                    if (isReading && !isPhonetic) // Si no es una etiqueta y nos encontramos dentro de un valor
                    {
                        currentNormalized += HttpUtility.HtmlDecode(str);
                        // Doubling literal backslashes keeps text like "\d" apart from a real
                        // marker: it becomes "\\d".
                        currentRich += HttpUtility.HtmlDecode(str).Replace("\\", "\\\\");
                    }
                }
            });
        }

        public void Load(string fileName)
        {
            // A missing file returns silently, leaving the table empty so that both getters return
            // null.
            if (!File.Exists(fileName))
                return;

            using (var sr = new StreamReader(fileName))
            {
                LoadStream(sr);
            }
        }

    }
}
