using Sumo.Support.DataManipulation;
using Sumo.Logic.Plants;
using Sumo.GUI.Basic.TableViews.OutputDescriptors;
using ProcessCodeReader;
using AlriBex.Support;
using System.Drawing;
using System;
using Sumo.Support.Conversion;
using Sumo.GUI.Basic.Drawingboards;
using System.Collections.Generic;
using Sumo.Engine;

namespace Sumo.GUI.Charts.Popups
	{
	/// <summary>
	/// A popup filler that is dark yellow and uses pipe to display info.
	/// </summary>
	class PipePopupFiller : IPopupFiller
		{
		public const string TypeId = "PipePopupFiller";

		/// <summary>
		/// Gets the background colour of new popups.
		/// </summary>
		public Color BackColor
		{
			get;
			private set;
		} = Color.FromArgb(247, 255, 157);

		private int _pipeid = -1;

		public PipePopupFiller(Pipe p)
			{
			_pipeid = p.Identifier;
			}

		/// <summary>
		/// Claims this particular popup for further updates.
		/// </summary>
		/// <param name="p">The popup.</param>
		public void ClaimPopup(Popup p)
			{
			popup = p;
			// Pipe popups use the normal font for the title and a white background, replacing the
			// filler colour set in the constructor.
			p.TitleFont = p.Font;

			// make it accessible from the pipe object itself. makes updates quicker without popup text jumbling
			Pipe refPipe = this.GetPipe();
			// Registers the popup on the pipe so the pipe can reach it directly; skipped if the
			// pipe is gone.
			if (refPipe != null)
				refPipe.DataPopup = p;

			p.BackColor = Color.White;
			}

		/// <summary>
		/// Gets the pipe
		/// </summary>
		public Pipe GetPipe()
			{
			return GSE.WorkingTable.GetPipeByID(this._pipeid);
			}

		/// <summary>
		/// Calculates size extra.
		/// </summary>
		public void CalculateSizeExtra()
			{
			// close button boundaries
			popup.RelCloseButtonBoundaries = new RectangleF(popup.Size.Width - Popup.CloseButtonSize, 0,
			                                                Popup.CloseButtonSize, Popup.CloseButtonSize);
			}

		/// <summary>
		/// The popup cached for later use
		/// </summary>
		private Popup popup;

		/// <summary>
		/// Updates values from engine.
		/// </summary>
		public void UpdateFromEngine()
			{
			popup.Tabs.Root.Children.Clear();

			Pipe pipe = GSE.WorkingTable.GetPipeByID(this._pipeid);
			// The unit is looked up with the pipe id and may be null; it is only passed on to
			// AddLeaf.
			ProcUnit unit = GSE.WorkingTable.GetUnitByID(this._pipeid);

			// get source table from drawingboard
			if (GSE.Engine.IsModelLoaded && pipe != null
			    && GSE.DrawingBoard.VariablesOnPipeLabels != null)
				{
				DisplayTreeNode main = new DisplayTreeNode();
				main.FormattedName = GSE.DrawingBoard.VariablesOnPipeLabels.Text;
				main.Category = DisplayNodeType.Table;
				popup.Tabs.Root.Children.Add(main);

				foreach (OutputRow row in GSE.DrawingBoard.VariablesOnPipeLabels.Chart.Rows)
					{
					if (row.Variable == null)
						continue;
					// displayable names are always generated from internal names
					DisplayTreeNode leaf = popup.Tabs.AddLeaf(
						main,
						row.Variable.Symbol, row.FormattedName, unit,
						row.Formatter.Decimals,
						new Rule(), row.Variable.Symbol);

					// hotfix for time profiles
					if (leaf.FormattedName.StartsWith("F_"))
						{
						leaf.FormattedName = leaf.FormattedName.Substring(2);
						}
					}

				popup.Tabs.Finalize(GSE.Engine);
				}
			}

		public bool IsOwnerConnecterSelected(PlantView view)
			{
			return false;
			}

		public bool IsOwnerUnitSelected(PlantView view)
			{
			// no popups for pipes
			return false;
			}

		public object GetVariableContext()
			{
			return null;
			}

		public string GetTypeId()
			{
			return TypeId;
			}

		public bool IsAttachedToUnit(ProcUnit pu)
			{
			// are we asked about a unit?
			if (this._pipeid == pu.Identifier)
				return true;

			Pipe p = GSE.WorkingTable.GetPipeByID(this._pipeid);
			if (p == null)
				return false;

			if (pu.Identifier == p.Input.Owner.Identifier)
				return true;

			if (pu.Identifier == p.Output.Owner.Identifier)
				return true;

			return false;
			}

		/// <summary>
		/// Get new popup title.
		/// </summary>
		public string GetPopupTitle()
			{
			Pipe p = GSE.WorkingTable.GetPipeByID(this._pipeid);
			return (p == null || !p.ShowName ? "" : p.VisibleName);
			}

		/// <summary>
		/// Gets a dimensions size out of a unit
		/// </summary>
		private int GetDimFromUnit(ProcUnit pu, string dim)
			{
			// easiest way
			if (pu.Parameters.ParameterBySymbol.ContainsKey(dim))
				{
				// Unknown symbols or unreadable values give 0 here, unlike the unit filler which
				// falls back to 1.
				return AlriBex.Support.SumoConverter.ToInt(pu.Parameters.ParameterBySymbol[dim].Value, 0);
				}

			return 0;
			}
		/// <summary>
		/// Gets the dimension of the variable with the name given
		/// </summary>
		public int GetDimension(string dim)
			{
			// this assumption works only if we do not use source/sink table indexing
			// from this only position. (AND we do not have recirculation with outlet at index higher than input)

			Pipe p = GSE.WorkingTable.GetPipeByID(this._pipeid);
			if (p == null)
				return 0;

			// return the larger of the two to display all data. In some cases, the smaller dimension
			// is the output unit, which is still acceptable by showing what we have, rather than the opposite.
			return Math.Max(GetDimFromUnit(p.Input.Owner, dim), GetDimFromUnit(p.Output.Owner, dim));
			}

		public void GetData(Dictionary<string, string> dict)
			{
			dict["filler"] = TypeId;
			// Only the pipe id is stored; the popup is rebuilt from it.
			dict["pipeid"] = this._pipeid.ToString();
			}
		}
	}
