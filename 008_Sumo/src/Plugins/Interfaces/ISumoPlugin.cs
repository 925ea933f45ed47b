/*
 * Plugin contract. It receives default settings, notices when the GUI loads and closes, and
 * project initialization. It saves data to a directory, with a set of file names passed in, and
 * loads from one.
 */
using System.Collections.Generic;
using AlriBex.Support;
using Sumo.GUI.Main;
using Sumo.Logic.Projects.V1;

namespace Sumo.Plugins.Interfaces
{
    interface ISumoPlugin
    {
        void SetDefaultINI(MixedSettingsMgr settings);
        
        void GUILoaded(MainForm mainform);
        void GUIClosing();

        void Init(BasicProject project);

        void Save(string directory, HashSet<string> includeFiles);

        void Load(string directory);
    }
}
