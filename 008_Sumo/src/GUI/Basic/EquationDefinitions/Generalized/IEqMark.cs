/*
 * Declares the states a mark can report for a unit or port, and a mark contract that can be cloned
 * onto an EqUnitOrPort and detached again. It also declares an owner contract with an active flag
 * and the unit and symbol it manipulates.
 */
using System.Collections.Generic;
using Sumo.Logic.Plants;
using System.Drawing;
using Sumo.Support.Undomanager;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    /// <summary>
    /// Marked has value zero, so a default Markable_e is Marked.
    /// </summary>
    enum Markable_e
    {
        Marked,
        Enabled,
        Disabled,
        Hidden,
        Busy,
    }

    interface IEqMark
    {
        string Symbol { get;  }
        string TranslatedName { get;  }
        EqUnitOrPort AttachedTo { get; }
        Markable_e Markable(EqUnitOrPort element);
        /// <summary>
        /// Returns a list, so several owners may claim the same element.
        /// </summary>
        List<IEqMarkOwner> Claimer(EqUnitOrPort element);
        void Paint(Graphics gr, RectangleF rec);
        IEqMark CloneToAttached(EqUnitOrPort element);
        void Detach();
        void UnitOrPortAddedToEq(EqUnitOrPort element, List<ICommand> lst);

        IEqMark Prototype { get; }

    }


    interface IEqMarkOwner
    {
        string GetBlameName();
        bool GetActive();
        void SetActive(bool active);
        bool IsUnique();
        ProcUnit GetManipulatedUnit();
        string GetManipulatedSymbol();
    }
}
