/*
 * Implements the "Controlled" mark, which flags a unit port as the controlled target of a general
 * equation. Eligibility and ownership are keyed on the unit's ControlData entry for the symbol
 * Q<connector>_target; for connector "In" that is "QIn_target". CloneToAttached creates an
 * attached copy that registers itself in the port's Marks and claims that symbol for the port's
 * tab, and Detach undoes both, so the two calls are meant to be paired. Paint draws the mark
 * centred on the connector, or in the corner when no port is attached, greyed when the tab is
 * inactive.
 */
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.Undomanager;
using System;
using System.Collections.Generic;
using System.Drawing;
using Comm = Sumo.GUI.Basic.EquationDefinitions.Commands;

namespace Sumo.GUI.Basic.EquationDefinitions.Generalized
{
    class ControlledMark : IEqMark
    {
        EqUnitOrPort _elem;
        GeneralEquation _tab;

        public EqUnitOrPort AttachedTo
        {
            get
            {
                return _elem;
            }
        }

        public IEqMark Prototype { get; private set; }

        public string Symbol
        {
            get
            {
                return "Controlled";
            }
        }

        public string TranslatedName
        {
            get
            {
                return LanguageSupport.Instance().Translate("@TR_PLANTWIDE_GENERALEQUATION_MARK_CONTROLLED");
            }
        }

        public ControlledMark(GeneralEquation tab)
        {
            _tab = tab;
        }

        /// <summary>
        /// Checks run in order: no unit or connector hides the mark; an existing mark with the same
        /// symbol reports Marked before ownership is examined; a symbol whose ControlData ownership
        /// is Unique is Busy; a port that has the target parameter is Enabled; anything else is
        /// Disabled.
        /// </summary>
        public Markable_e Markable(EqUnitOrPort element)
        {
            if (element == null || element.Unit == null)
            {
                return Markable_e.Hidden;
            }
            if (String.IsNullOrEmpty(element.Connector))
            {
                return Markable_e.Hidden;
            }
            foreach (var v in element.Marks)
            {
                if (v.Symbol == Symbol)
                {
                    return Markable_e.Marked;
                }
            }

            string symbol = String.Format("Q{0}_target", element.Connector);
            if (element.Unit.ControlData.Owned(symbol) == ControlOwnership.Unique)
            {
                return Markable_e.Busy;
            }
            if (element.HasParameter(symbol, out string _))
            {
                return Markable_e.Enabled;
            }

            return Markable_e.Disabled;
        }

        /// <summary>
        /// Returns the owners of the port's target symbol, or null when there is no element,
        /// unit or connector.
        /// </summary>
        public List<IEqMarkOwner> Claimer(EqUnitOrPort element)
        {
            if (element == null || element.Unit == null)
            {
                return null;
            }
            if (String.IsNullOrEmpty(element.Connector))
            {
                return null;
            }

            string symbol = String.Format("Q{0}_target", element.Connector);
            return element.Unit.ControlData.Get(symbol);
        }

        public void Paint(Graphics gr, RectangleF rec)
        {
            // The icon is 12 units at 100% scaling, multiplied by the DPI factor.
            float size = 12F * Constants.DPI.DPIScale;
            // With no port attached, or its connector gone, the mark is drawn in the bottom-right
            // corner of the rectangle instead of at a connector.
            if (_elem is null || _elem.GetConnector() == null)
            {
                gr.DrawImage(ImageCache.Mark_Manipulated, rec.Right - size, rec.Bottom - size, size, size);
                return;
            }

            Logic.Plants.Connector con = _elem.GetConnector();
            Logic.Plants.ProcUnit uni = con.Owner;
            // The connector's absolute position is computed from the rectangle's centre and the
            // owning unit's size; the icon is then centred on that point by subtracting half its
            // size on each axis.
            float left = rec.Left + rec.Width * 0.5f;
            float top = rec.Top + rec.Height * 0.5f;
            var p = con.GetAbsolutePosition(left, top, uni.Size.Width, uni.Size.Height);

            gr.DrawImage(_tab.GetActive() ? ImageCache.Mark_Manipulated : ImageCache.Mark_Manipulated_disabled, p.X - size * 0.5f, p.Y - size * 0.5f, size, size);
        }

        public IEqMark CloneToAttached(EqUnitOrPort element)
        {
            var result = new ControlledMark(_tab);
            result._elem = element;

            // The clone is linked both ways: the port lists the mark, and the unit's ControlData
            // records the port's tab as a claimer of the target symbol, which Claimer later
            // returns.
            element.Marks.Add(result);

            string symbol = String.Format("Q{0}_target", element.Connector);
            element.Unit.ControlData.Add(symbol, element.Tab);

            result.Prototype = this;
            return result;
        }

        public void Detach()
        {
            // The symbol is rebuilt from the current connector, so the connector must be unchanged
            // since CloneToAttached for the matching claim to be removed.
            _elem.Marks.Remove(this);
            string symbol = String.Format("Q{0}_target", _elem.Connector);
            _elem.Unit.ControlData.Remove(symbol, _elem.Tab);
        }

        public void UnitOrPortAddedToEq(EqUnitOrPort element, List<ICommand> lst)
        {
            Markable_e markable = Markable(element);
            // Busy and Marked ports still count as markable and are flagged, but a command is
            // queued only for an Enabled port, and only while this mark has no attachments on the
            // tab; the command goes into lst and is not executed here.
            if (markable == Markable_e.Enabled ||
                markable == Markable_e.Marked ||
                markable == Markable_e.Busy)
            {
                element.MarkableWithSomething = true;
                if (markable == Markable_e.Enabled && _tab.Marks[this].Count == 0)
                {
                    lst.Add(
                        new Comm.AddMarkCommand(_tab.Project,
                        element, this, _tab));
                }
            }
        }
    }
}
