using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlriBex.Support;
using Sumo.Logic.SystemCodes;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;

namespace Sumo.GUI.Basic.Dialogs
{
    /// <summary>
    /// A small window with one button per special character of the system code (its Sumoconv
    /// table, such as µ or °), for typing them into a search box.
    /// </summary>
    internal class InsertSymbolForm : Form
    {
        private static List<string> _symbols = new List<string>();

        public Event<StringEventArgs> InsertSymbol { get; } = new Event<StringEventArgs>(false);

        /// <summary>
        /// Takes the characters from the system code once it is loaded.
        /// </summary>
        public static void Init(SystemCode systemCode)
        {
            _symbols = systemCode?.SumoConv?.Keys.Where(s => !string.IsNullOrEmpty(s)).ToList() ?? new List<string>();
        }

        public InsertSymbolForm()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            var pn = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, MaximumSize = new Size(320, 0) };
            foreach (var symbol in _symbols)
            {
                var bt = new Button { Text = symbol, Size = new Size(32, 32), Font = new Font(Font.FontFamily, 11f) };
                bt.Click += (s, e) => InsertSymbol.Invoke(this, new StringEventArgs(symbol));
                pn.Controls.Add(bt);
            }
            Controls.Add(pn);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            LanguageSupport.Instance().AddControl(this, LanguageSupport.ControlText, "@TR_INSERTSYMBOLFORM_TITLE");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                LanguageSupport.Instance().RemoveControl(this);
            base.Dispose(disposing);
        }
    }
}
