/*
 * Assigns chart series colors from a fixed cycle of 15 colors built once in the static constructor
 * and shared by all instances. Each instance keeps only its own position in the cycle.
 * GetNextStyle returns the color at that position and then advances it, Reset starts again from
 * the first color, and Clone copies the position.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Charts.Styles
{
    class SimpleDataStyleMgr
    {
        /// <summary>
        /// Static and filled once, so the same color order applies to every instance.
        /// </summary>
        static List<Color> _styles;
        int _nextStyleIndex;

        static SimpleDataStyleMgr()
        {
            _styles = new List<Color>();
            _styles.Add(ColorTranslator.FromHtml("#3f51b5"));
            _styles.Add(ColorTranslator.FromHtml("#afb42b"));
            _styles.Add(ColorTranslator.FromHtml("#c2185b"));
            _styles.Add(ColorTranslator.FromHtml("#2196f3"));
            _styles.Add(ColorTranslator.FromHtml("#43a047"));
            _styles.Add(ColorTranslator.FromHtml("#f06292"));
            _styles.Add(ColorTranslator.FromHtml("#fbc02d"));
            _styles.Add(ColorTranslator.FromHtml("#607d8b"));

            _styles.Add(ColorTranslator.FromHtml("#C8B8DB")); // fialova
            _styles.Add(ColorTranslator.FromHtml("#ba68c8")); // fialova
            _styles.Add(ColorTranslator.FromHtml("#4dd0e1")); // svet. modra
            _styles.Add(ColorTranslator.FromHtml("#dce775")); // sv. zelena
            _styles.Add(ColorTranslator.FromHtml("#90a4ae")); // blue grey
            _styles.Add(ColorTranslator.FromHtml("#ff8a65")); // deep orange red
            _styles.Add(ColorTranslator.FromHtml("#aed581")); // light greenish
        }

        public Object Clone()
        {
            // The copy continues the cycle from the same position; the color list itself is
            // shared, not copied.
            return new SimpleDataStyleMgr() { _nextStyleIndex = _nextStyleIndex };
        }

        public void Reset()
        {
            _nextStyleIndex = 0;
        }

        public Color GetNextStyle()
        {
            Color c = _styles[_nextStyleIndex];
            // Wraps around: after index 14 the next index is (14 + 1) % 15 = 0, so the 16th call
            // returns the first color again.
            _nextStyleIndex = (_nextStyleIndex + 1) % _styles.Count;
            return c;
        }
    }
}
