namespace Sumo.GUI.Main
{
    /// <summary>
    /// The tab indices of the main panels, as MainForm_OldLoad gives them.
    /// </summary>
    enum DyTabNames { DrawingBoard = 0, ModelSetup = 1, PlantWide = 2, Input = 3, Monitor = 4, Simulate = 5 }
}
