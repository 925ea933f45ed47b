/*
 * Holds one code section of a block, turns its text into SumoEquation objects and checks their
 * order. Init normalizes line endings and folds a '{' standing on its own line onto the previous
 * line. ParseLines then walks the lines recursively: each line containing '{' opens an inner
 * SumoSection that consumes lines up to its closing '}', and solver inputs and outputs are wrapped
 * as pseudo-equations around the code. Check must run after every section of the model is parsed,
 * because it reads dependencies and Caller links created by other sections, and it folds
 * inner-section errors into Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using Sumo.Support.Conversion;

namespace SumoXMLDebugger
{
    class SumoSection
    {
        public SumoBlock Block;
        public string Name;
        public List<SumoEquation> Equations = new List<SumoEquation>();
        public string Text;
        public XmlNode SectionNode,CodeNode;
        public List<SumoVariable> Inputs = new List<SumoVariable>();
        public List<SumoVariable> Outputs = new List<SumoVariable>();
        public List<SumoEquation> Errors = new List<SumoEquation>();
        /// <summary>
        /// Rebuilt by Check: other sections holding equations that assign a variable also assigned
        /// here, merged upward from inner sections.
        /// </summary>
        public List<SumoSection> KnownSections = new List<SumoSection>();
        public List<SumoSection> InnerSections = new List<SumoSection>();
        /// <summary>
        /// The equation that invokes this section: a call line, or the header line that opened it
        /// as an inner block; Check compares line order against its position.
        /// </summary>
        public SumoEquation Caller = null;
        /// <summary>
        /// Returns the index of the '}' closing this section, or lines.Length when input runs out;
        /// the caller resumes its own loop from that index.
        /// </summary>
        public int ParseLines(string[] lines, int startfrom)
        {
            //Inputs:
            foreach (var var in Inputs)
            {
                var eq = new SumoEquation();
                eq.Text = var.FullName + " = (Input)";
                eq.Section = this;
                eq.LineInSection = 0;
                eq.Parse();
                Equations.Add(eq);
            }
            for (int i = startfrom; i < lines.Length; ++i)
            {
                var e = new SumoEquation();
                // Blank lines make no equation but still advance i, so LineInSection stays the
                // index in the split text.
                if (!string.IsNullOrWhiteSpace(lines[i]))
                {
                    e.Text = lines[i];
                    e.Section = this;
                    e.LineInSection = i;
                    // A line with '{' opens an inner section named after its first identifier plus
                    // the line index, e.g. 'if (x) {' at index 4 of section 'calc' becomes
                    // 'calc/if#4'.
                    if (lines[i].Contains("{"))
                    {
                        var section = new SumoSection();
                        section.Block = this.Block;
                        InnerSections.Add(section);
                        var m = SumoEquation.Identifier.Match(lines[i]);
                        if (m != null && m.Success)
                        { 
                            section.Name = Name + "/" + m.Value + "#" + i; 
                        }
                        else
                        {
                            section.Name = Name +"/line#" + i;
                        }
                        section.Caller = e;
                        e.InnerSection = section;
                        e.Text += "...}";
                        // i becomes the index of the closing '}', and the loop's ++i resumes after
                        // it; the header is parsed only once the inner lines are consumed.
                        i = section.ParseLines(lines, i + 1);
                        e.Parse();

                    }
                    else if (lines[i].Trim() == "}")
                    {
                        // Returning here skips the output loop, so output pseudo-equations are
                        // added only at the level where the lines run out.
                        return i;
                    }
                    else
                    {
                        // A line that exactly equals a registered call key such as
                        // 'call_blk_sec();' only sets that section's Caller and is not parsed;
                        // other call forms go through Parse.
                        if (Block.SumoXML.Sections.ContainsKey(lines[i]))
                        {
                            Block.SumoXML.Sections[lines[i]].Caller = e;
                        }
                        else
                        {
                            e.Parse();
                        }
                    }
                    Equations.Add(e);
                }
            }
            //Outputs:
            foreach (var var in Outputs)
            {
                var eq = new SumoEquation();
                // Outputs become '(Output) = name', placing the variable on the right side only.
                eq.Text = "(Output) = " + var.FullName;
                eq.Section = this;
                eq.LineInSection = 0;
                eq.Parse();
                Equations.Add(eq);
            }
            return lines.Length;

        }
        public void Init()
        {
            // Example: 'a\r\n{\r\nb' becomes the lines 'a{' and 'b', so the '{' test in ParseLines
            // sees the brace on the header line.
            var lines = Text.Replace("\r", "").Replace("\n{", "{").Split('\n');

            ParseLines(lines, 0);

        }
        /// <summary>
        /// Wraps a message as an equation with one unlinked text entry, so warnings are listed
        /// through the same equation lists as code.
        /// </summary>
        internal static SumoEquation SumoWarning(string warning, SumoSection sect)
        {
            return new SumoEquation()
            {
                Entries = { new SumoTextEntry(warning, null) },
                Text = warning,
                Section = sect
            };
        }
        /// <summary>
        /// Clears and rebuilds Errors and KnownSections. For each left-side variable it walks the
        /// equations that assign that same variable: a same-section one on a later line with a
        /// different source adds a warning, and one in the caller's section after the call line
        /// adds a 'not yet calculated' warning.
        /// </summary>
        public void Check()
        {
            Errors.Clear();
            KnownSections.Clear();
            var newsections = new List<SumoSection>();
            foreach (var eq in Equations)
            {
                foreach (var left in eq.LeftSide)
                {
                    newsections.Clear();
                    foreach (var dep in left.Dependent)
                    {
                        if (dep.Equation.Section == this)
                        {
                            newsections.Clear();
                            if (dep.Equation.LineInSection > eq.LineInSection && dep.DependsOn != left)
                            {
                                Errors.Add(SumoWarning(left.FullName + " (line " + eq.LineInSection + ") depends on " + dep.DependsOn.FullName + " (line " + dep.Equation.LineInSection + ") ", this));
                                break; //Single message is enough
                            }
                            // Only the first same-section dependency is checked.
                            break;
                        }
                        else if (Caller != null && dep.Equation.Section == Caller.Section) //at least same block
                        {
                            if (dep.Equation.LineInSection > Caller.LineInSection)
                            {
                                Errors.Add(SumoWarning(left.FullName + " (line " + eq.LineInSection + ") depends on " + dep.DependsOn.FullName + " (" + Caller.Section.Block.Name + "/" + Caller.Section.Name + " line " + dep.Equation.LineInSection + ") which is not yet calculated in the caller section", this));
                            }
                        }
                        if (!newsections.Contains(dep.Equation.Section) && !KnownSections.Contains(dep.Equation.Section) )
                        {
                            newsections.Add(dep.Equation.Section);
                        }
                    }
                    KnownSections.AddRange(newsections);
                }
                foreach (var right in eq.RightSide)
                {
                    // The MISSING role marks names created by AddMissingVariable during Parse.
                    if (right.Role == "MISSING")
                    {
                        Errors.Add(SumoWarning(right.FullName + " (line " + eq.LineInSection + ") uses an undeclared variable: " + right.FullName, this));
                    }
                }
            }
            foreach (var innersect in InnerSections)
            {
                innersect.Check();
                foreach (var onsect in innersect.KnownSections)
                {
                    if (!KnownSections.Contains(onsect))
                    {
                        KnownSections.Add(onsect);
                    }
                }
                // Inner errors are appended after this section's own, so a parent's Check pulls in
                // the whole nested tree.
                Errors.AddRange(innersect.Errors);
            }
        }
    }
}
