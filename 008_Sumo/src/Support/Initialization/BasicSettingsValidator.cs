/*
 * Checks at setup that the first process code folder and the build folder are non-empty paths that
 * exist on disk, and that a demo license file sits in the install folder. It throws an Exception
 * with a message at the first check that fails and logs each folder it accepts.
 */
using System;
using AlriBex.Support;

namespace Sumo.Support.Initialization
{
    class BasicSettingsValidator
    {
        public BasicSettingsValidator()
        { }

        public void Validate(MixedSettingsMgr settings)
        {
            GSE.Logger.LogDebug("SETUP", "Settings validation ... ");

            //Check ProcessCodes
            { //scope
                // Only the first ProcessCodes entry is checked.
                string pcFolder = settings.ProcessCodes[0].Path;
                if (string.IsNullOrEmpty(pcFolder))
                    throw new Exception("Process code folder path cannot be computed");
                if (!System.IO.Directory.Exists(pcFolder))
                    throw new Exception(string.Format("Process code folder '{0}' does not exist", pcFolder));
                GSE.Logger.LogInfo("SETUP", "   Process code folder: " + pcFolder);
            } //scope

            //Check Build
            { //scope
                // The checks run in order and stop at the first throw, so a missing build folder
                // is reported only once the process code folder has passed.
                string buildFolder = settings.BuildPath;
                if (string.IsNullOrEmpty(buildFolder))
                    throw new Exception("Build folder path cannot be computed");
                if (!System.IO.Directory.Exists(buildFolder))
                    throw new Exception(string.Format("Build folder '{0}' does not exist", buildFolder));
                GSE.Logger.LogDebug("SETUP", "   Build folder: " + buildFolder);
            } //scope

            //Check license file
            { //scope
                // The license file is looked up through SumoFileHandler, unlike the folder checks
                // above, which use System.IO directly.
                if (!SumoFileHandler.Exists(System.IO.Path.Combine(settings.InstallPath, "demo.dynlic")))
                    throw new Exception(string.Format("Demo license is not included."));
            } //scope

            GSE.Logger.LogDebug("SETUP", "Settings validation done!");
        }
    }
}
