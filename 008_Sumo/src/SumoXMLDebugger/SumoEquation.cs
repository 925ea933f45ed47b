/*
 * Turns one line of section code into a parsed equation. It splits the text into identifier and
 * non-identifier pieces and links each known variable as the single left-hand side or as a
 * right-hand read. It records a SumoDependency for every left/right pair and adds a section
 * warning when parentheses do not balance. Lines of the form call_<block>_<section>(); also set
 * that section's Caller. Parse needs Text and Section set first, and Section.Block.SumoXML must
 * already hold the declared variables, since every lookup and missing-variable registration goes
 * through it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SumoXMLDebugger
{
    class SumoEquation
    {
        public string Text;
        public List<SumoTextEntry> Entries = new List<SumoTextEntry>();
        public List<SumoVariable> LeftSide = new List<SumoVariable>();
        public List<SumoVariable> RightSide = new List<SumoVariable>();

        public SumoSection Section;
        public int LineInSection;
        public SumoSection InnerSection;
        /// <summary>
        /// Matches C-like identifiers; used here to tokenize equation text and in SumoSection to
        /// name inner sections after a line's first word.
        /// </summary>
        public static Regex Identifier = new Regex("[a-zA-Z_][a-zA-Z0-9_]*", RegexOptions.Compiled);
        public float Bottom;
        /// <summary>
        /// Linear scan over every section of every block; Parse uses it so a Sumo__ token that
        /// names a section is not registered as a missing variable.
        /// </summary>
        bool IsSectionName(SumoXML sumoxml, string name)
        {
            foreach (var b in sumoxml.Blocks)
            {
                foreach (var s in b.Sections)
                {
                    if (s.Name == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public void Parse()
        {
            // Only ' = ' with spaces on both sides counts as an assignment, so 'a == b' or 'a=b'
            // leave pos at -1 and the whole line is treated as right-hand side.
            var pos = Text.IndexOf(" = ");
            bool isleft = true;
            if (pos < 0)
            {
                isleft = false;

                //call stuff                
                if (Text.StartsWith("call_"))
                {
                    
                    foreach (var b in Section.Block.SumoXML.Blocks)
                    {
                        
                        if (Text.StartsWith($"call_{b.Name}_"))
                        {
                            foreach(var s in b.Sections)
                            {
                                var wholename = $"call_{b.Name}_{s.Name}";
                                // Both the plain call and the _ode variant bind the section to
                                // this equation; the prefix test on the block name narrows the
                                // search first.
                                if (Text == $"{wholename}();" || Text == $"{wholename}_ode();")
                                {
                                    s.Caller = this;
                                }
                            }
                        }
                    } 
                }
            }
            var sumoxml = Section.Block.SumoXML;
            MatchCollection matches = Identifier.Matches(Text);
            
            // lastpos marks the end of the previous match, so the gap text between identifiers
            // (operators, digits, spaces) becomes its own unlinked entry.
            int lastpos = 0;
            foreach (Match m in matches)
            {
                if (lastpos < m.Index)
                {
                    Entries.Add(sumoxml.AddText(Text.Substring(lastpos, m.Index- lastpos), null));
                }
                // Unknown names with the Sumo__ prefix are registered as MISSING variables, so the
                // ContainsKey test below succeeds and they are linked like declared ones.
                if (!sumoxml.Variables.ContainsKey(m.Value) && m.Value.StartsWith("Sumo__") && !IsSectionName(sumoxml, m.Value))
                {
                    sumoxml.AddMissingVariable(m.Value);
                }
                if (sumoxml.Variables.ContainsKey(m.Value))
                {
                    // A variable is left-hand only if it is the first identifier token and lies
                    // before ' = '; any earlier token, known or not, clears isleft. Example: in
                    // 'Sumo__a = Sumo__b + 1' with both declared, Sumo__a goes to LeftSide and
                    // Sumo__b to RightSide.
                    if (pos >= m.Index && isleft)
                    {
                        var v = sumoxml.Variables[m.Value];
                        Entries.Add(sumoxml.AddText(m.Value, v));
                        if (v.AliasedTo != null)
                        {
                            v = v.AliasedTo;  //Alias should not be selectable in the list
                        }
                        LeftSide.Add(v);
                        v.OnLeftSide.Add(this);
                        if (Section.Name == "setvalues")
                        {
                            // In the setvalues section the default becomes the text from ' = '
                            // onward, so 'x = 3;' stores ' = 3;'.
                            v.DefaultValue = Text.Substring(pos);
                        }
                        isleft = false; //only one left side
                    }
                    else
                    {
                        var v = sumoxml.Variables[m.Value];
                        Entries.Add(sumoxml.AddText(m.Value, v));
                        if (v.AliasedTo != null)
                        {
                            v = v.AliasedTo;  //Alias should not be selectable in the list
                        }
                        // Duplicates are skipped, so a variable read twice on one line yields one
                        // dependency per left side.
                        if (!RightSide.Contains(v))
                        {
                            RightSide.Add(v);
                            v.OnRightSide.Add(this);
                        }
                        isleft = false;
                    }
                }
                else
                {
                    isleft = false;
                    Entries.Add(sumoxml.AddText(m.Value, null));
                }
                lastpos = m.Index + m.Length;
            }
            if (lastpos < Text.Length)
            {
                Entries.Add(sumoxml.AddText(Text.Substring(lastpos), null));
            }
            // Cross product of sides: one left and n distinct right variables give n dependencies,
            // each stored on both variables. Equations with no left side create none, and reading
            // a variable only in its own assignment does not clear Unused.
            foreach (var l in LeftSide)
            {
                foreach (var r in RightSide)
                {
                    var dep = new SumoDependency();
                    dep.Dependent = l;
                    dep.DependsOn = r;
                    dep.Equation = this;
                    l.Dependent.Add(dep);
                    r.DependsOnMe.Add(dep);
                    if (l != r)
                    {
                        r.Unused = false;
                    }
                }
            }
            // Counts parentheses left to right and stops at the first negative depth, so ')(' is
            // reported even though its totals balance.
            int bracket = 0;
            for (int i = 0; i < Text.Length; ++i )
            {
                if (Text[i] == '(')
                {
                    bracket++;
                }
                else if (Text[i] == ')')
                {
                    bracket--;
                    if (bracket < 0)
                        break;
                }
            }
            if (bracket != 0)
            {
                Section.Errors.Add(SumoSection.SumoWarning("Bracket mismatch in '" + Text + "'", Section));
            }
        }
    }
}
