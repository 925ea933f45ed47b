/*
 * Splits an expression into a singly linked list of SyntaxNode values and joins such a list back
 * into text. Split scans left to right: a letter or '[' starts an identifier token, and a digit
 * starts a number. Each of seven operator characters becomes its own node, and any other
 * character, whitespace included, becomes a one-character Unknown node. The MoveTo helpers return
 * the index of a run's last character so Split can cut it out and resume after it. Since each
 * character lands in exactly one node, Restore rebuilds the source from Split's result.
 */
namespace Utl
{
    public enum NodeType
    {
        Token,
        Operator,
        Number,
        Delimiter,
        Unknown,
    }

    /// <summary>
    /// Content is the exact source text of the piece; Next is null on the last node.
    /// </summary>
    public class SyntaxNode
    {
        public string Content;
        public NodeType Type;
        public SyntaxNode Next;

        public SyntaxNode(string content, NodeType type)
        {
            Content = content;
            Type = type;
            Next = null;
        }
    }

    public static class Tokens
    {
        /// <summary>
        /// Returns the head node, or null for an empty source. For example, "a+[b-c]*2.5" gives
        /// Token "a", Operator "+", Token "[b-c]", Operator "*" and Number "2.5".
        /// </summary>
        public static SyntaxNode Split(string source)
        {
            var retval = default(SyntaxNode);
            var curr = default(SyntaxNode);
            var chSource = source.ToCharArray();

            for (int i = 0; i < chSource.Length; i++)
            {
                switch (chSource[i])
                {
                    case '[':
                        {
                            int start = i;
                            // i becomes the token's last index, and the loop's i++ then moves past
                            // it.
                            i = MoveToTokenEnd(chSource, i + 1);

                            // The first node becomes the returned head and later ones are linked
                            // after curr; every branch repeats this pattern.
                            if (retval == null)
                            {
                                retval = new SyntaxNode(source.Substring(start, (i - start + 1)), NodeType.Token);
                                curr = retval;
                            }
                            else
                            {
                                var next = new SyntaxNode(source.Substring(start, (i - start + 1)), NodeType.Token);
                                curr.Next = next;
                                curr = next;
                            }
                            break;
                        }
                    default:
                        {
                            // Only a letter starts an identifier; digits, '_', ',' and '.' may
                            // follow but not lead, so "_x" gives Unknown "_" and Token "x".
                            if (char.IsLetter(chSource[i]))
                            {
                                int start = i;
                                i = MoveToTokenEnd(chSource, i + 1);

                                if (retval == null)
                                {
                                    retval = new SyntaxNode(source.Substring(start, (i - start + 1)), NodeType.Token);
                                    curr = retval;
                                }
                                else
                                {
                                    var next = new SyntaxNode(source.Substring(start, (i - start + 1)), NodeType.Token);
                                    curr.Next = next;
                                    curr = next;
                                }
                            }
                            else if (char.IsDigit(chSource[i]))
                            {
                                // A leading '.' or sign is not part of a number: ".5" gives
                                // Unknown "." and Number "5", and "-2" gives Operator "-" and
                                // Number "2".
                                int start = i;
                                i = MoveToNumEnd(chSource, i + 1);

                                if (retval == null)
                                {
                                    retval = new SyntaxNode(source.Substring(start, (i - start + 1)), NodeType.Number);
                                    curr = retval;
                                }
                                else
                                {
                                    var next = new SyntaxNode(source.Substring(start, (i - start + 1)), NodeType.Number);
                                    curr.Next = next;
                                    curr = next;
                                }
                            }
                            else if (IsOp(chSource[i]))
                            {
                                if (retval == null)
                                {
                                    retval = new SyntaxNode(source.Substring(i, 1), NodeType.Operator);
                                    curr = retval;
                                }
                                else
                                {
                                    var next = new SyntaxNode(source.Substring(i, 1), NodeType.Operator);
                                    curr.Next = next;
                                    curr = next;
                                }
                            }
                            else
                            {
                                // Whitespace, '=' and any other unmatched character are kept as
                                // one-character nodes so no text is lost for Restore.
                                if (retval == null)
                                {
                                    retval = new SyntaxNode(source.Substring(i, 1), NodeType.Unknown);
                                    curr = retval;
                                }
                                else
                                {
                                    var next = new SyntaxNode(source.Substring(i, 1), NodeType.Unknown);
                                    curr.Next = next;
                                    curr = next;
                                }
                            }
                            break;
                        }
                }
            }

            return retval;
        }

        /// <summary>
        /// Reconstructs the string content of splitted (@see Split method).
        /// The content should be same as the original source string.
        /// </summary>
        public static string Restore(SyntaxNode node)
        {
            var sb = SumoStringBuilderCache.Acquire(16);

            // The last node is appended after the loop. node must not be null, so an empty Split
            // result has to be handled before calling this method.
            while (node.Next != null)
            {
                sb.Append(node.Content);
                node = node.Next;
            }

            sb.Append(node.Content);

            return SumoStringBuilderCache.GetStringAndRelease(sb);
        }

        private static bool IsOp(char ch)
        {
            switch (ch)
            {
                case '(':
                case ')':
                case '*':
                case '+':
                case '-': // negative sign not handled here
                case '/':
                case '^':
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// regular expression: [^\s+|^\s*\+\-\*/()\^=]+
        /// </summary>
        private static int MoveToTokenEnd(char[] chSource, int pos)
        {
            bool hasBracket = chSource[pos - 1] == '[';

            while ((pos < chSource.Length) && IsTokenChar(chSource[pos], ref hasBracket))
            {
                ++pos;
            }

            // pos is the first rejected index, so pos - 1 is the last accepted one; when nothing
            // is accepted this is the start index and the token has one character.
            return pos - 1;
        }

        private static bool IsTokenChar(char ch, ref bool hasBracket)
        {
            switch (ch)
            {
                case '_':
                    return true;
                case ',':
                    return true;
                case '.':
                    return true;
                case '[':
                    hasBracket = true;
                    return true;
                // This is a single flag, not a depth count: the first ']' clears it, so "[a[b]+c]"
                // gives Token "[a[b]", Operator "+" and Token "c]".
                case ']':
                    hasBracket = false;
                    return true;
                // Signs join a token only inside brackets: "[b-c]" stays whole, while "b-c" gives
                // three nodes.
                case '+':
                    return hasBracket;
                case '-':
                    return hasBracket;
                default:
                    if (char.IsLetter(ch))
                    {
                        return true;
                    }

                    if (char.IsNumber(ch))
                    {
                        return true;
                    }

                    return false;
            }
        }

        /// <summary>
        /// valid number syntax regular expression pattern:
        /// ((\d+(\.\d*)?)|(\.\d+))((e|E)(\+|\-)?\d+)?
        /// </summary>
        private static int MoveToNumEnd(char[] chSource, int pos)
        {
            bool hasExponent = false;
            bool hasDecimal = false;

            while ((pos < chSource.Length) && IsNumChar(chSource[pos], ref hasExponent, ref hasDecimal))
            {
                ++pos;
            }

            return pos - 1;
        }

        /// <summary>
        /// Sequence exception version, doesn't do valid string search: [0-9]+(\.?[0-9]+)?(E?[+-]?[0-9]+)?
        /// </summary>
        private static bool IsNumChar(char ch, ref bool hasExponent, ref bool hasDecimal)
        {
            if (char.IsNumber(ch))
            {
                // A digit closes the exponent window, so a sign is accepted only right after 'e'
                // or 'E': "2e-3" is one number, while "2-3" splits.
                hasExponent = false;
                return true;
            }

            // A second decimal point ends the number: "1.2.3" gives Number "1.2", Unknown "." and
            // Number "3".
            if ((ch == '.') && !hasDecimal)
            {
                hasDecimal = true;
                return true;
            }

            // An 'e' is taken even when no digits follow, so "2ex" gives Number "2e" and Token
            // "x".
            if ((ch == 'E') || (ch == 'e'))
            {
                hasExponent = true;
                return true;
            }

            if (hasExponent)
            {
                if ((ch == '-') || (ch == '+'))
                {
                    hasExponent = false;
                    return true;
                }
            }

            return false;
        }
    }
}
