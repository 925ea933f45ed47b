using System.IO;
using System.Windows.Forms;
using AlriBex;
using SumoGUITools.Controls;

namespace ModelChecker
{
    /// <summary>
    /// The model checker's window: a SumoTool that shows the pages of the tool environment, the
    /// init page first. The language table is loaded before the pages, which read it.
    /// </summary>
    class Form1 : Form
    {
        public Form1()
        {
            Text = "Model checker";
            using (var table = new StreamReader(typeof(Form1).Assembly.GetManifestResourceStream("ModelChecker.Language.tsv")))
                Language.Init(table.ReadToEnd().ToCharArray());
            var tool = new SumoTool();
            Controls.Add(tool);
            SumoTool.Init(this);
            tool.State = new ToolEnvironment(this, tool).Init;
        }
    }
}
