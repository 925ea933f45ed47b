/*
 * Supplies the editable comment column of the parameter table, plus a word-wrapping helper for its
 * tooltip. A comment is shown translated only while it still equals DefaultComment; once edited it
 * is shown verbatim. SetStringValue reverses this: text equal to the translated default is stored
 * back as DefaultComment itself, so an untouched comment survives an edit round trip unchanged and
 * stays unhighlighted. WordWrap splits text at whitespace and regroups the words into lines below
 * a given length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sumo.GUI.Basic.TableViews.Interfaces;
using Sumo.Support.Conversion;
using AlriBex.Support;
using System.IO;

namespace Sumo.GUI.Basic.TableViews.ParameterDescriptors
{
    internal class CommentDescriptor : DescriptorBase<TableViewParameter>
    {
        public static readonly CommentDescriptor Instance = new CommentDescriptor();
        private static StringBuilder _sb = new StringBuilder();
        private CommentDescriptor()
            : base()
        {
            ColumnWidth = 100;
        }

        public override string Title
        {
            get { return "@TR_TABLEVIEW_HEADER_COMMENT"; }
        }

        public override int AutoSizeColumnMinWidth
        {
            get { return 60; }
        }

        public override bool Editable
        {
            get
            {
                return true;
            }
        }

        public override bool Formatable
        {
            get { return false; }
        }

        public override bool CustomSort
        {
            get { return true; }
        }

        public override ColumnType ColumnType
        {
            get { return ColumnType.Text; }
        }

        public override string GetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv)
        {
            if (parameter.Comment != parameter.DefaultComment)
            {
                return parameter.Comment;
            }
            else
            {
                return LanguageSupport.Instance().TranslateEntryWithDefault(parameter.Comment, parameter.Comment);
            }

        }

        public override SetEvent SetStringValue(TableViewParameter parameter, IFormatter format, IUnitConverter conv, string value)
        {
            if (value == LanguageSupport.Instance().TranslateEntryWithDefault(parameter.DefaultComment, parameter.DefaultComment))
            {
                parameter.Comment = parameter.DefaultComment;
            }
            else
            {
                parameter.Comment = value;
            }

            return SetEvent.Succeed;
        }

        /// <summary>
        /// Sorts on the stored comment, so an unedited comment sorts by its default entry rather
        /// than by its translated text.
        /// </summary>
        public override IComparable GetSortingValue(TableViewParameter parameter, IUnitConverter conv)
        {
            return parameter.Comment;
        }

        public override bool Highlighted(TableViewParameter parameter)
        {
            return parameter.DefaultComment != parameter.Comment;
        }

        public override bool Errorous(TableViewParameter parameter)
        {
            return parameter.Tag.Errorous;
        }

        public override bool Extendable(TableViewParameter parameter)
        {
            return false;
        }

        public override string GetToolTip(TableViewParameter parameter)
        {
            // Comment must not be null here; above 50 characters it is wrapped into lines of at
            // most 49 characters, except where a single word is longer.
            if (parameter.Comment.Length > 50)
                return parameter.Comment.Wrap(50);
            else
                return parameter.Comment;
        }
    }

    public static class WordWrap
    {
        public static string Wrap(this string text, int lineLength)
        {
            using (StringReader reader = new StringReader(text))
                return reader.ReadToEnd(lineLength);
        }

        public static string ReadToEnd(this TextReader reader, int lineLength)
        {
            return string.Join(Environment.NewLine, reader.ReadLines(lineLength));
        }

        /// <summary>
        /// A word joins the current line while line.Length + word.Length &lt; lineLength, where
        /// line.Length includes the trailing space; with lineLength 10, abcd gives 5, efgh fits (5
        /// + 4 = 9), ij does not (10 + 2), so abcd efgh is yielded. A first word at least
        /// lineLength long yields an empty line before it.
        /// </summary>
        public static IEnumerable<string> ReadLines(this TextReader reader, int lineLength)
        {
            StringBuilder line = new StringBuilder();
            foreach (string word in reader.ReadWords())
            {
                if (line.Length + word.Length < lineLength)
                    line.Append(word + " ");
                else
                {
                    yield return line.ToString().Trim();
                    line = new StringBuilder(word + " ");
                }
            }
            // Emits the last partial line; empty input yields no lines, so Wrap returns an empty
            // string.
            if (line.Length > 0)
                yield return line.ToString().Trim();
        }

        /// <summary>
        /// Collects characters until whitespace or the end, then consumes that break character;
        /// runs of whitespace produce empty words, which are dropped.
        /// </summary>
        public static IEnumerable<string> ReadWords(this TextReader reader)
        {
            while (!reader.IsEOF())
            {
                StringBuilder word = new StringBuilder();
                while (!reader.IsBreak())
                {
                    word.Append(reader.Text());
                    reader.Read();
                }

                reader.Read();

                if (word.Length > 0)
                    yield return word.ToString();

            }
        }

        private static bool IsBreak(this TextReader reader)
        {
            return reader.IsEOF() || reader.IsWhiteSpace();
        }

        private static bool IsWhiteSpace(this TextReader reader)
        {
            return string.IsNullOrWhiteSpace(reader.Text());
        }

        /// <summary>
        /// Only called when not at the end, because IsBreak checks IsEOF first and so the -1 from
        /// Peek is never read as text.
        /// </summary>
        private static string Text(this TextReader reader)
        {
            return ((char)reader.Peek()).ToString();
        }

        private static bool IsEOF(this TextReader reader)
        {
            return reader.Peek() == -1;
        }
    }
}
