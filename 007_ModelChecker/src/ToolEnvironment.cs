using ModelChecker.Pages;
using SumoGUITools.Controls;
using AlriBex.Support;
using System;

namespace ModelChecker
{
    class ToolEnvironment
    {
        public Form1 Form { get; private set; }
        public SumoTool Tool { get; private set; }
        public MixedSettingsMgr Settings { get; private set; }

        public XmlCompilerPage XmlCompiler { get; private set; }
        public TablePage Table { get; private set; }
        public InitPage Init { get; private set; }

        public ToolEnvironment(Form1 form, SumoTool tool)
        {
            Form = form;
            Tool = tool;
            Settings = new MixedSettingsMgr();
            // Settings are loaded before any page is built, so each page constructor can read them
            // through this environment: the main program's registry install, or without one the
            // program's own folder as the installation.
            try
            {
                Settings.LoadFromRegistry("Calsatia26");
            }
            catch (Exception)
            {
                Settings.LoadFromCommonSense("Calsatia26");
            }
            // Every page gets this instance while it is still being constructed, so a page
            // constructor must not touch pages created after it.
            Init = new InitPage(this);
            XmlCompiler = new XmlCompilerPage(this);
            Table = new TablePage(this);
        }
    }
}
