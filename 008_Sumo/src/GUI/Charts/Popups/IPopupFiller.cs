/*
 * Contract for content that claims a Popup and refreshes itself from the engine. It reports
 * whether its owner unit or connector is selected in a PlantView, and whether it is attached to a
 * ProcUnit. It also fills a string dictionary and gives a title, a type id and dimensions looked
 * up by name.
 */
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Plants;
using System.Collections.Generic;
using System.Drawing;

namespace Sumo.GUI.Charts.Popups
{
    interface IPopupFiller
    {
        Color BackColor { get; }

        void ClaimPopup(Popup p);
        void UpdateFromEngine();
        bool IsOwnerConnecterSelected(PlantView view);
        bool IsOwnerUnitSelected(PlantView view);
        bool IsAttachedToUnit(ProcUnit pu);
        object GetVariableContext();

        void GetData(Dictionary<string, string> dict);

        int GetDimension(string dim);

        string GetPopupTitle();

        string GetTypeId();

        void CalculateSizeExtra();

    }
}
