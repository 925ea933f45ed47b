using System.Collections.Generic;
using System.Drawing;
using Sumo.GUI.Basic.Drawingboards;
using Sumo.Logic.Plants;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Engine;
using ProcessCodeReader;
using AlriBex.Support;

namespace Sumo.GUI.Charts.Popups
	{
	/// <summary>
	/// A popup filler that is dark yellow and uses Popup tables to display information.
	/// </summary>
	class ExcelPoweredPopupFiller : IPopupFiller
		{
		/// <summary>
		/// Popup compares against this id to decide on shadow, background and close button.
		/// </summary>
		public const string TypeId = "ExcelPoweredPopupFiller";

		/// <summary>
		/// Gets/sets the unit this popup is located.
		/// </summary>
		public int OwnerUnit
			{
			get;
			set;
			}

		/// <summary>
		/// Gets/sets the connector on the unit this popup is located.
		/// </summary>
		public string OwnerConn
			{
			get;
			set;
			}

		/// <summary>
		/// Gets the background colour of new popups.
		/// </summary>
		public Color BackColor
		{
			get;
			private set;
		} = Color.FromArgb(232, 240, 148);

		public ExcelPoweredPopupFiller(ProcUnit pu, Connector c)
			{
			OwnerUnit = pu.Identifier;
			// A null connector means the popup belongs to the unit itself.
			OwnerConn = (c==null ? (string)null : c.OriginalName);
			}

		/// <summary>
		/// Claims this particular popup for further updates.
		/// </summary>
		/// <param name="p">The popup.</param>
		public void ClaimPopup(Popup p)
			{
			popup = p;
			}

		/// <summary>
		/// The popup cache.
		/// </summary>
		private Popup popup;

		/// <summary>
		/// Updates values from engine.
		/// </summary>
		public void UpdateFromEngine()
			{
			// Tabs are always cleared, so if no model is loaded or the unit is gone the popup
			// falls back to the empty Info tab.
			popup.Tabs.Root.Children.Clear();
			if (GSE.Engine.IsModelLoaded && GSE.WorkingTable.Units.ContainsKey(this.OwnerUnit))
				{
				IList<SumoCode> rows = GSE.UnitExpander.GetSheet(GSE.WorkingTable, GSE.WorkingTable.Units[this.OwnerUnit], "Popup");

				// filter them further for the appropriate rows
				List<SumoCode> filteredRows = new List<SumoCode>();

				string infoProperty = "$info";
				foreach (SumoCode sheetrow in rows)
					{
					string prop = sheetrow.GetProperty(infoProperty);
					// Connector popups take only rows whose $info is exactly Location(connector);
					// unit popups take rows with no location or Location(Unit).
					if (!string.IsNullOrEmpty(this.OwnerConn))
						{
						if (string.Format("Location({0})", this.OwnerConn) == prop)
							{
							filteredRows.Add(sheetrow);
							}
						}
					else
						{
						if (string.IsNullOrWhiteSpace(prop) || prop == "Location(Unit)")
							{
							filteredRows.Add(sheetrow);
							}
						}
					}

				popup.Tabs.AddDisplayTables(popup.Tabs.Root, filteredRows, GSE.WorkingTable.Units[this.OwnerUnit], null);
				popup.Tabs.Finalize(GSE.Engine);
				}
			}

		public bool IsOwnerConnecterSelected(PlantView view)
			{
			return (this.OwnerUnit == view.SelectedConn.Owner.Identifier) &&
				(this.OwnerConn == view.SelectedConn.OriginalName);
			}

		public bool IsOwnerUnitSelected(PlantView view)
			{
			// Unit popups are those without a connector; a connector popup on the same unit does
			// not count.
			return (this.OwnerUnit == view.Selected.Identifier) &&
				(this.OwnerConn == null);
			}

		public object GetVariableContext()
			{
			return this.OwnerConn;
			}

		public string GetTypeId()
			{
			return TypeId;
			}

		public bool IsAttachedToUnit(ProcUnit pu)
			{
			if (this.OwnerUnit == pu.Identifier)
				{
				return true;
				}

			return false;
			}

		/// <summary>
		/// Calculates size extra.
		/// </summary>
		public void CalculateSizeExtra()
			{
			// close button boundaries
			popup.RelCloseButtonBoundaries = new RectangleF(popup.Size.Width - Popup.CloseButtonSize, 0, Popup.CloseButtonSize, Popup.CloseButtonSize);
			}

		public string GetPopupTitle()
			{
			ProcUnit unit = GSE.WorkingTable.GetUnitByID(this.OwnerUnit);
			if (unit == null)
				return "";

			string symboldef;
			// Builds a placeholder variable name on the unit or connector only to use its computed
			// column name as the title.
			if (!string.IsNullOrEmpty(this.OwnerConn))
				symboldef = string.Format("{0}{1}dummy", HumanToAsciiConversion.SumoName(unit.GetConnector(this.OwnerConn)), "__");
			else
				symboldef = string.Format("{0}{1}dummy", HumanToAsciiConversion.SumoName(unit), "__");

			VariableItem dummy = VariableItem.Create(null, GSE.WorkingTable, symboldef, 0, this.GetVariableContext());
			return dummy.ComputeColumnName();
			}

		public int GetDimension(string dim)
			{
			ProcUnit unit = GSE.WorkingTable.GetUnitByID(this.OwnerUnit);
			if (unit == null)
				return 0;

			// easiest way
			if (unit.Parameters.ParameterBySymbol.ContainsKey(dim))
				{
				// A parameter value that cannot be read as an integer gives 0.
				return AlriBex.Support.SumoConverter.ToInt(unit.Parameters.ParameterBySymbol[dim].Value, 0);
				}

			// more elaborate way
			string varname = HumanToAsciiConversion.SumoName(unit, dim, false);
			if (GSE.Engine.Core.Variables.ContainsKey(varname))
				{
				Variable v = GSE.Engine.Core.Variables[varname];
				if (v.Type == CType_e.INT)
					{
					return (int)GSE.Engine.Core.CSumo_Var_Get_Int_Pos(v.ArrayIndex);
					}
				}

			// at least cover the first index
			return 1;
			}

		public void GetData(Dictionary<string, string> dict)
			{
			dict["filler"] = TypeId;
			dict["unitid"] = this.OwnerUnit.ToString();
			// Stored location is "Unit" when there is no connector, matching the $info filter
			// text.
			dict["location"] = (string.IsNullOrEmpty(this.OwnerConn)?"Unit":this.OwnerConn);
			}
		}
	}
