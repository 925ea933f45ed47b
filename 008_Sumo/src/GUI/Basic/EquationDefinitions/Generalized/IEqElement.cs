/*
 * Defines one element in a tree of equation elements linked through Parent. Each element holds
 * indexed string parameters, paints itself, emits code, measures its size, and saves to or loads
 * from XML. Editing operations receive a caller-supplied List<ICommand> that implementations can
 * fill with commands.
 */
using System.Collections.Generic;
using System.Drawing;
using Sumo.Support.Conversion;
using System.Xml;
using Sumo.Support.Undomanager;
using Sumo.Support.DataManipulation;


namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    interface IEqElement
    {
        IEqElement Parent { get; set; }
        int GetParameterCount();
        /// <summary>
        /// Accepts a params array, so callers may pass any number of strings, including none.
        /// </summary>
        void SetParameters(params string[] args);
        string GetParameter(int index);

        string GetElementCode(List<string> ignoreMarks, bool paramns);
        SizeF GetElementSize();
        void RemoveDependents(object o, List<ICommand> lst);
        bool IsDependent(object o);
        void Paint(Graphics gr, float left, float cy);
        void RegisterDropAreas(GeneralEquation equation);
        bool WillAcceptDrop(object o);
        void DropReset();
        void ObjectDropped(object o, List<ICommand> lst);
        string GetMeasurementUnit();

        bool IsWorking();

        bool RequiresEnergy();

        /// <summary>
        /// Returns an element for a point; the declared return type allows null.
        /// </summary>
        IEqElement GetLeafElementAtPosition(int x, int y);

        string Name { get; }

        GeneralEquation Tab { get;  }

        int GetElementCount(HashSet<int> units);

        void ObjectXml(IStringBuilder sbuilder, string tab);
        void FromXml(XmlNode node, GeneralEquation tab);

    }
}
