using System;
using System.Collections.Generic;

using Sumo.Plugins.Interfaces;
using System.Windows.Forms;
using AlriBex.Support;

namespace Sumo.Plugins.VariableFilter
{
    class VariableFilterMain : ISumoPlugin
    {
        private ToolStripMenuItem mi_main = new ToolStripMenuItem("Open Variable Filter");

        /// <summary>
        /// One form for the plug-in's lifetime. The user's close only hides it, so Show can be
        /// called again and again.
        /// </summary>
        private VariableFilterForm vff = new VariableFilterForm();

        public VariableFilterMain()
        {
            mi_main.Click += mi_main_Click;
        }

        void mi_main_Click(object sender, EventArgs e)
        {
            vff.Show();
        }

        public void GUILoaded(Sumo.GUI.Main.MainForm mainform)
        {
            // The entry is placed under the main window's debug menu.
            mainform.mi_debug.DropDownItems.Add(mi_main);
        }

        public void GUIClosing()
        {
            
        }

        public void Init(Sumo.Logic.Projects.V1.BasicProject project)
        {
            vff.Core = Sumo.GSE.Engine.Core;
        }

        public void Load(string directory)
        {
        }

        public void Save(string directory, HashSet<string> includedFiles)
        {            
        }

        public void SetDefaultINI(MixedSettingsMgr settings)
        {            
        }

        public void Dispose()
        {
            // The user's close does not dispose the form, so it is disposed here together with the
            // menu item.
            mi_main.Dispose();
            vff.Dispose();
        }
    }
}
