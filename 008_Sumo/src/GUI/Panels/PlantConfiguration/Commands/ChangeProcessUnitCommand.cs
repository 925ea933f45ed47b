/*
 * Replaces a process unit in its parent WorkingTable with a unit built from another prototype.
 * Identity, placement, pipes, attributes, input data and user-changed parameters carry over. The
 * constructor reuses the unit already cached in the SameUnit map for that prototype, or clones one
 * and adds it to the map. Execute gives up and sets WasIncompatible when any old connector lacks a
 * counterpart with the same original name. Undo runs the same Execute with old and new exchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Sumo.Logic.Plants;
using Sumo.Logic.Projects;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;

namespace Sumo.GUI.Panels.PlantConfiguration.Commands
{
	internal class ChangeProcessUnitCommand : PlantModifyingCommand
	{
		private ProcUnit _oldprocunit, _newprocunit;
		private WorkingTable _table;
		private bool _oldchosen, _newchosen;

		/// <summary>
		/// Set when Execute stopped because a connector was missing; the table then holds the old
		/// unit again.
		/// </summary>
		public bool WasIncompatible { get; private set; }

		public ProcUnit OldProcUnit
		{
			get { return _oldprocunit; }
		}

		public ChangeProcessUnitCommand(BasicProject project, ProcUnit procunit, ProcUnit newprototype, bool autochosen)
			: base(project)
		{
			WasIncompatible = false;
			_oldprocunit = procunit;
			_oldchosen = _oldprocunit.AutoChosenPU;
			_newchosen = autochosen;

			// SameUnit maps prototypes to units already built for this slot, so switching back and
			// forth reuses those objects along with any edits made to them.
			if (_oldprocunit.SameUnit.ContainsKey(newprototype))
				_newprocunit = _oldprocunit.SameUnit[newprototype];
			else
			{
				UnitPalette.Instance().EnsureLoad(newprototype);

				_newprocunit = newprototype.Clone(_oldprocunit.Parent);
				// The new unit gets the old unit's map before its own entry is added, so both find
				// each other through it.
				_newprocunit.SameUnit = _oldprocunit.SameUnit;
				_newprocunit.SameUnit[newprototype] = _newprocunit;
				_newprocunit.CustomModelParameters = _oldprocunit.CustomModelParameters;
			}

			_table = _oldprocunit.Parent;
		}

		/// <summary>
		/// Copies only what differs from its default: the comment, and the value. For array
		/// parameters, the destination arrays are recreated and overlapping elements are copied.
		/// For example, source length 5 and destination length 3 copies indices 0 to 2. For a
		/// dimension parameter, the parameters it sizes get their arrays recreated.
		/// </summary>
		protected void CopyParameter(Parameter source, Parameter dest)
		{
			if (source.Comment != source.DefaultComment)
			{
				dest.Comment = source.Comment;
			}

			if (source.DefaultValue != source.Value)
			{
				dest.Value = source.Value;

				if (dest.Rule.Dimensions.Count > 0)
				{
					dest.CreateArrayValues(false);
					if (source.Rule.Dimensions.Count > 0)
						for (int i = 0; i < source.ArrayLength && i < dest.ArrayLength; i++)
							dest.ArrayValues[i] = source.ArrayValues[i];
					dest.CreateArrayValues(false);
				}
				else if (dest.Rule.ScalarType == ScalarType.Dimension)
				{
					foreach (string s in dest.Dimensionating)
					{
						dest.Collection.ParameterBySymbol[s].CreateArrayValues(false);
					}
				}
			}
		}

		public override void Execute()
		{
			Execute(_newchosen);
		}

		/// <summary>
		/// The flag is a parameter so that Undo can apply the old auto-chosen value. Returns early
		/// when the cached unit for the prototype is the current unit itself.
		/// </summary>
		protected void Execute(bool autochosen)
		{
			_newprocunit.AutoChosenPU = autochosen;

			if (_newprocunit == _oldprocunit)
				return;

			_newprocunit.Identifier = _oldprocunit.Identifier;
			_newprocunit.Name = _oldprocunit.Name;
			_newprocunit.Label = _oldprocunit.Label;
			_newprocunit.Location = _oldprocunit.Location;
			_newprocunit.Rotates = _oldprocunit.Rotates;
			_newprocunit.VerticalMirror = _oldprocunit.VerticalMirror;
			_newprocunit.HorizontalMirror = _oldprocunit.HorizontalMirror;

			_newprocunit.ModelBased = _oldprocunit.ModelBased;
			_table.Units[_newprocunit.Identifier] = _newprocunit;
			_newprocunit.ShowName = _oldprocunit.ShowName;
			_newprocunit.Parent = _table;
			_newprocunit.ControlData = _oldprocunit.ControlData;

			// All connectors are checked before any pipe moves, so an incompatible swap leaves
			// pipes on the old unit, and the table gets the old unit back.
			foreach (Connector c in _oldprocunit.Connectors)
			{
				if (_newprocunit.GetConnector(c.OriginalName) == null)
				{
					_table.Units[_oldprocunit.Identifier] = _oldprocunit;
					WasIncompatible = true;
					return;
				}
			}

			foreach (Connector c in _oldprocunit.Connectors)
			{
				Connector d = _newprocunit.GetConnector(c.OriginalName);

				foreach (Pipe p in c.Pipes)
				{
					d.Pipes.Add(p);

					// Each pipe end that pointed at the old connector is moved to the new one. A
					// pipe not attached by Input is treated as attached by Output.
					if (p.Input == c)
						p.Input = d;
					else
						p.Output = d;
				}
				// Cleared only after iterating its pipes, since changing the list inside the
				// foreach would break the enumeration.
				c.Pipes.Clear();
			}

			// A boolean attribute carries over only if the new unit has it and it is not marked
			// constant, if-exists, inherit or required there.
			foreach (KeyValuePair<string, Logic.Plants.Attribute<bool>> kv in _oldprocunit.Attributes.PULevelAttributes)
				if (_newprocunit.Attributes.PULevelAttributes.ContainsKey(kv.Key) &&
						!_newprocunit.Attributes.PULevelAttributes[kv.Key].Rule_Constant &&
						!_newprocunit.Attributes.PULevelAttributes[kv.Key].Rule_IfExists &&
						!_newprocunit.Attributes.PULevelAttributes[kv.Key].Rule_Inherit &&
						!_newprocunit.Attributes.PULevelAttributes[kv.Key].Rule_Required)
				{
					_newprocunit.Attributes.PULevelAttributes[kv.Key].Value = kv.Value.Value;
				}

			// A group selection carries over when the new group has an entry with the same symbol;
			// otherwise the new unit keeps its own selection.
			foreach (KeyValuePair<string, AttributeGroup> kv in _oldprocunit.Attributes.AttributeGroups)
				if (kv.Value.Selected != null &&
						_newprocunit.Attributes.AttributeGroups.ContainsKey(kv.Key) &&
						_newprocunit.Attributes.AttributeGroups[kv.Key].Values.ContainsKey(kv.Value.Selected.Symbol))
				{
					_newprocunit.Attributes.AttributeGroups[kv.Key].Selected = _newprocunit.Attributes.AttributeGroups[kv.Key].Values[kv.Value.Selected.Symbol];
				}

			GSE.UnitExpander.UpdateUnitParameters(_newprocunit.Parent, _newprocunit);

			// The new unit takes over the old unit's input tables, each revalidated against the
			// new unit.
			_newprocunit.InputData.Clear();
			_newprocunit.InputData.AddRange(_oldprocunit.InputData);
			foreach (InputDataTable shortCut in _newprocunit.InputData)
			{
				shortCut.Revalidate(_newprocunit);
			}

			foreach (KeyValuePair<string, Parameter> kv in _oldprocunit.Parameters.ParameterBySymbol)
				if (_newprocunit.Parameters.ParameterBySymbol.ContainsKey(kv.Key))
				{
					Parameter param = _newprocunit.Parameters.ParameterBySymbol[kv.Key];
					CopyParameter(kv.Value, param);
				}

			Dictionary<string, Attribute<string>> dummy = new Dictionary<string, Attribute<string>>();
			// Validity is recomputed for the new unit; the out details are discarded.
			_newprocunit.IsValidForModel = _newprocunit.ModelBased.IsValidModelForUnit(_table, _newprocunit, out dummy);
		} //Execute

		public override void Undo()
		{
			// Exchanging the fields lets Execute move everything from the current unit back to the
			// original, using the old auto-chosen flag. The fields are then restored so that Redo
			// swaps forward again.
			ProcUnit p = _oldprocunit;
			_oldprocunit = _newprocunit;
			_newprocunit = p;
			Execute(_oldchosen);
			_newprocunit = _oldprocunit;
			_oldprocunit = p;
		}

		public override void Redo()
		{
			Execute();
		}

		public override string Message()
		{
			return LanguageSupport.Instance().Translate("@TR_GUI_UNDO_CHANGEUNIT", _oldprocunit.Name);
		}
	} //class
}
