/*
 * Bundles the main form, the tool, settings read from the registry and the setup page into one
 * object that is handed to the setup page.
 */
using SumoGUITools.Controls;
using AlriBex.Support;

namespace ModelChecker.Pages
{
    class ToolEnvironment
    {
        public Form1 Form { get; private set; }
        public SumoTool Tool { get; private set; }

        public MixedSettingsMgr Settings { get; private set; }
        public SetupPage Setup {get; private set ; }

        public ToolEnvironment(Form1 form, SumoTool tool)
        {
            Form = form;
            Tool = tool;

            Settings = new MixedSettingsMgr();
            Settings.LoadFromRegistry("Sumo22");

            // Built last, after Settings is loaded, because the page receives this whole
            // environment.
            Setup = new SetupPage(this, Tool);
        }
    }
}
