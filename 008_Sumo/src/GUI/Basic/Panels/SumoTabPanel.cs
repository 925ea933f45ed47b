/*
 * Base user control whose PanelSelected property calls OnTabPanelEntered or OnTabPanelLeft only
 * when the value actually changes; the field is updated before the hook runs.
 */
using System.Windows.Forms;

namespace Sumo.GUI.Basic.Panels
{
    internal class SumoTabPanel : UserControl
    {
        /// <summary>
        /// Setting the current value again does nothing.
        /// </summary>
        public bool PanelSelected
        {
            get => panelSelected;
            set
            {
                if (value && !panelSelected)
                {
                    panelSelected = true;
                    OnTabPanelEntered();
                }
                else if (!value && panelSelected)
                {
                    panelSelected = false;
                    OnTabPanelLeft();
                }
            }
        }

        private bool panelSelected;

        public int MyTabIndex { get; set; }
        protected virtual void OnTabPanelEntered(){}
        protected virtual void OnTabPanelLeft() { }
    }
}
