/*
 * Groups a welcome-panel label with its widgets, scale factors and a new-line flag that starts
 * false.
 */
using System.Collections.Generic;
using System.Windows.Forms; 

namespace Sumo.GUI.Panels.WelcomeToSumo
{
    class WelcomeClass
    {
        public Label Label { get; set; }  
        public List<Control> BoxWidgets { get; set; }
        public bool StartNewLine { get; set; } 
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }

        public WelcomeClass(Label label, float scaleX, float scaleY, params Control[] widgets)
        {
            StartNewLine = false; 
            BoxWidgets = new List<Control>();   
            // A null widget array leaves the list empty instead of failing.
            if(widgets != null)
                BoxWidgets.AddRange(widgets);   
            Label = label;  
            ScaleX = scaleX;
            ScaleY = scaleY;
        }
    }
}
