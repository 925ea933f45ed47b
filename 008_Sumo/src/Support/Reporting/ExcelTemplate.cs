/*
 * Opens a spreadsheet template read-only, wraps each worksheet in an ExcelTemplateSheet keyed by
 * its sheet name, and resolves a cell's displayed text, turning shared-string indexes into their
 * strings. The document stays open until Dispose releases it.
 */
namespace Sumo.Support.Reporting
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Spreadsheet;
    using AlriBex.Support;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal class ExcelTemplate : IDisposable
    {
        private SpreadsheetDocument _spdoc;
        public Dictionary<string, ExcelTemplateSheet> TemplateSheets { get; private set; }
        public SpreadsheetDocument TemplateDocument {
            get {
                return _spdoc;
            }
        }

        public ExcelTemplate(string filename)
        {
            TemplateSheets = new Dictionary<string, ExcelTemplateSheet>();
            // FileShare.ReadWrite lets other handles read or write the file while the template is
            // held open.
            FileStream fsTemplate = SumoFileHandler.Open(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _spdoc = SpreadsheetDocument.Open(fsTemplate, false);
            foreach (Sheet sheet in _spdoc.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>())
            {
                WorksheetPart wsp = (WorksheetPart)_spdoc.WorkbookPart.GetPartById(sheet.Id);
                // Indexer assignment means a repeated sheet name keeps the last sheet rather than
                // throwing.
                TemplateSheets[sheet.Name] = new ExcelTemplateSheet(this, wsp);
            }
        }

        public string GetCellValue(Cell cell)
        {
            String value = cell.InnerText;
            // Cells without a data type keep their value as written, so the raw text is returned.
            if (cell.DataType == null)
            {
                return value;
            }
            if (cell.DataType.Value == CellValues.SharedString)
            {
                var stringTable = _spdoc.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
                if (stringTable != null)
                {
                    // The cell text is a zero-based index, so "3" yields the fourth shared string;
                    // without a string table the index text itself is returned.
                    value = stringTable.SharedStringTable.ElementAt(int.Parse(value)).InnerText;
                }
            }
            return value;
        }

        #region IDisposable Members

        public void Dispose()
        {
            if(_spdoc!=null)
                _spdoc.Dispose();

            // Clearing the field makes later Dispose calls do nothing.
            _spdoc = null;
        }
        #endregion
    }
}
