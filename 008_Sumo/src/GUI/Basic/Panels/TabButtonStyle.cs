using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Basic.Panels
{
    /// <summary>
    /// Normal keeps tab buttons at their own size; Stretch fills the width.
    /// </summary>
    enum TabButtonStyle
    {
     Normal,
     Stretch   
    }
}
