using D = DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.Linq;

namespace ProcessCodeReader
{
	/// <summary>
	/// Small extension functions for reading values from sheet cells
	/// Here we don't need any information about this workbook data
	/// </summary>
	internal static class CellExtension
	{
		/// <summary>
		/// Turns a sheet cell into a SumoCell keyed by its row and column; the cell must carry a
		/// CellReference, since its Value is read without a null check.
		/// </summary>
		public static SumoCell ToSumoCell(this D.Cell sheetCell, WorkbookPart workbookPart)
		{
			OpenXmlElement value = sheetCell.CellValue;
			string cellReference = sheetCell.CellReference.Value;
			string column = Utl.CellConversion.GetColumnFromCellReference(cellReference);
			int row = Utl.CellConversion.GetRowFromCellReference(cellReference);

			// If the cell does not contain a text value, we are done here
			if (sheetCell.DataType == null)
			{
				 return SumoCell.Create(row, column, value);
			}
			else
			{
				SharedStringTablePart sharedStringTablePart;

				switch (sheetCell.DataType.Value)
				{
					case D.CellValues.Boolean:
						// Any stored text other than "0" is reported as "true", so only "0" yields
						// "false".
						return SumoCell.Create(row, column, value.InnerText == "0" ? "false" : "true");
					
					// The cell text is an index into the workbook's shared string table, e.g. "3"
					// selects the fourth shared string item.
					case D.CellValues.SharedString:
						// Sharedstring refers
						sharedStringTablePart = workbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
						// Valid data sheet?
						if (sharedStringTablePart == null) return SumoCell.Default;
						// Locate cell data
						value = sharedStringTablePart.SharedStringTable
							.ElementAt(int.Parse(sheetCell.InnerText));
						// The whole shared string item is passed on, not the raw index held in the
						// cell.
						return SumoCell.Create(row, column, value );

					default:
						return SumoCell.Create(row, column, value);
				}
			}
		}
	}
}
