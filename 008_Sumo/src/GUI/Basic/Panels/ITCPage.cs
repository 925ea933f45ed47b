/*
 * Contract for a page that exposes its text, icon and hosted WinForms Control; its color and
 * enabled flag can be set.
 */
using Sumo.Support.DataManipulation;
using System.Drawing;
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Panels
{
    interface ITCPage
    {
        string ITCPage_Text { get; }
        Color ITCPage_Color { get; set; }
        Control ITCPage_Control { get; }
        Image ITCPage_Icon { get; }

        bool ITCPage_Enabled { get; set; }

    }
}
