/*
 * Save kinds; None has value zero and is the default.
 */
namespace Sumo.GUI.Main
{
    enum SaveState { None, AutoSave, Save, CrashSave }
}
