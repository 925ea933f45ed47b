/*
 * Loads spreadsheet process code into SourceCode objects and keeps them in a dictionary keyed by
 * file name. GetSourceCode returns a cached entry or builds one from a binary cell cache through
 * XlIRApi, skipping exempt sheets, while the workbook paths read cells through Open XML, convert
 * them with ToSumoCell and drop blank values. Open supplies the stream for those paths, copying
 * the .xlsx or .xlsm entry of an .epc archive into memory. MergeCode loads a list of files and
 * folds all their tables into one aggregated SourceCode, which GetSystemCode returns; before
 * MergeCode runs it returns null.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Ionic.Crc;
using Ionic.Zip;
using AlriBex.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Utl;

namespace ProcessCodeReader
{
    public sealed class ProcessCode
    {
        /// <summary>
        /// The first two extensions are the entry names searched inside an encrypted archive; the
        /// third is compared after lowercasing the path's extension.
        /// </summary>
        public const string ProcessUnitExt = ".xlsx";
        public const string ModelExt = ".xlsm";
        public const string EncryptedExt = ".epc";

        public string CacheDirectory { get; set; }
        public string InstallCacheDirectory { get; set; }
        private readonly SumoLogger logger;
        private readonly bool includeBalancing;
        /// <summary>
        /// Cache of loaded code by exact file name string; loaders store the entry before parsing
        /// its sheets, so a lookup during or after a failed parse sees what was added up to then.
        /// </summary>
        private readonly Dictionary<string, SourceCode> project = new Dictionary<string, SourceCode>();
        /// <summary>
        /// Sheet names are matched exactly and case-sensitively; SetSheetExempts replaces the whole
        /// set rather than adding to it.
        /// </summary>
        private HashSet<string> sheetExempts = new HashSet<string>
        {
            // Used for manual pdi instruction
            "Help",
            // List of predefined charts can also be sumocode created
            "Predefined charts",
            // List of ModelInterfaces can also be sumocode created
            "Model Interfaces",
            // List of Variables is sumocode maybe even obsolete?
            "Variables",
            // List of Translation is repeated in every ENG model but now maybe no longer actively used
            "Translation"
        };

        /// <summary>
        /// Set only by MergeCode, together with systemCodeFiles.
        /// </summary>
        private SourceCode systemCode;
        private IList<string> systemCodeFiles;

        /// <summary>
        /// Given to each SourceCode created afterwards; changing it later does not affect entries
        /// already in the cache.
        /// </summary>
        private IPreProcess preProcessor = new DefaultPreProcessor();

        public ProcessCode(SumoLogger logger, bool includeBalancing, string cacheDir, string installCacheDir)
        {
            this.logger = logger;
            this.includeBalancing = includeBalancing;

            CacheDirectory = cacheDir;
            InstallCacheDirectory = installCacheDir;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the exempt set through it.
        /// </summary>
        public IEnumerable<string> GetSheetExempts() => sheetExempts.ToList();

        public SumoLogger Logger => logger;

        public void SetSheetExempts(IEnumerable<string> exempts) => sheetExempts = new HashSet<string>(exempts);
        
        public void SetPreprocessor(IPreProcess externalPreProcessor) => preProcessor = externalPreProcessor;

        /// <summary>
        /// A cache miss always loads through the binary cache, never from the workbook file itself.
        /// </summary>
        public SourceCode GetSourceCode(string fileName)
        {
            project.TryGetValue(fileName, out SourceCode result);

            return result ?? LoadWorkbookCache(fileName);
        }

        /// <summary>
        /// Reads one visible sheet, matched by exact name, into a single table. It also stores a
        /// new empty SourceCode under fileName, replacing any cached entry for that file, so a
        /// later GetSourceCode call returns that empty entry.
        /// </summary>
        public SumoTable GetFirstTable(string fileName, string sheetName)
        {
            // For an .epc file the stream is the in-memory copy made by Open; the using block
            // disposes it either way.
            using (Stream stream = Open(fileName).stream)
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(stream, false))
            {
                WriteLog(fileName);
                WorkbookPart workbookPart = document.WorkbookPart;
                SourceCode entry = new SourceCode(fileName, preProcessor);
                project[fileName] = entry;

                SumoStringBuilderCache.Acquire(16);

                // Define the sheet filter using a lambda expression
                Func<Sheet, bool> sheetFilter = s => sheetName == (string)s.Name && s.State?.Value != SheetStateValues.Hidden;

                // Apply the filter to the sheets
                Sheet sheet = workbookPart.Workbook.Descendants<Sheet>().FirstOrDefault(sheetFilter);

                // A missing or hidden sheet gives an empty table instead of an error.
                if (sheet == null)
                {
                    return new SumoTable();
                }

                // Only cells with a CellValue element are read, so inline-string cells are
                // skipped; values that are null, empty or whitespace after conversion are removed.
                var sumoCells = ((WorksheetPart)workbookPart.GetPartById(sheet.Id.Value))
                    .Worksheet.Descendants<Cell>()
                    .Where(c => c.CellValue != null)
                    .Select(c => c.ToSumoCell(workbookPart))
                    .Where(c => !string.IsNullOrWhiteSpace(c.Value))
                    .ToList();

                var sourceCodeParser = new SourceCodeParser();
                return sourceCodeParser.ExecuteTable(sumoCells);
            }
        }

        public SourceCode PeekSourceCode(string fileName)
        {
            project.TryGetValue(fileName, out SourceCode result);

            return result;
        }

        /// <summary>
        /// Files are merged in list order, so the first file that has a given table name supplies
        /// the table that later files add lines to. A symbol found in both raises an exception
        /// tagged with the file that brought the clash. systemCodeFiles is set before loading, and
        /// systemCode is replaced before merging, so a failure leaves it partly filled.
        /// </summary>
        internal void MergeCode(List<string> sysFiles)
        {
            systemCodeFiles = sysFiles;

            List<SourceCode> list = new List<SourceCode>();

            foreach (string file in sysFiles)
            {
                list.Add(GetSourceCode(file));
            }

            // The one-argument constructor gives the aggregate its own default preprocessor, not
            // the one set on this instance.
            systemCode = new SourceCode("aggregated systemcode");

            foreach (var code in list)
            {
                foreach (string sheetName in code.SheetNames)
                {
                    foreach (SumoTable table in code.GetTablesOf(sheetName))
                    {
                        try
                        {
                            systemCode.AddTable(sheetName, table);

                        }
                        catch (GUIFriendlyException fe)
                        {
                            // Adds the file name so the error can point at the file whose table
                            // clashed.
                            fe.Data[ExDataKey.File] = code.FileName;
                            throw fe;
                        }
                    }
                }
            }
        }

        public SourceCode GetSystemCode() => systemCode;
        
        public IList<string> GetSystemCodeFiles() => systemCodeFiles;
        
        /// <summary>
        /// After removal the next GetSourceCode call loads the file again.
        /// </summary>
        public bool RemoveSourceCode(string fileName) => project.Remove(fileName);
        
        private SourceCode LoadWorkbook(string fileName)
        {
            using (Stream stream = Open(fileName).stream)
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(stream, false))
            {
                WriteLog(fileName);

                WorkbookPart workbookPart = document.WorkbookPart;

                SourceCode entry = new SourceCode(fileName, preProcessor);

                project[fileName] = entry;

                // Define the sheet filter using a lambda expression
                Func<Sheet, bool> sheetFilter = s => !sheetExempts.Contains(s.Name.Value) && s.State?.Value != SheetStateValues.Hidden;

                // Apply the filter to the sheets
                foreach (Sheet sheet in workbookPart.Workbook.Descendants<Sheet>().Where(sheetFilter).ToList())
                {
                    // Sheets are filtered by exemption and visibility before this, and the sheet
                    // list is materialised first; each sheet's cells become tables under its name.
                    var sumoCells = ((WorksheetPart)workbookPart.GetPartById(sheet.Id.Value))
                        .Worksheet.Descendants<Cell>()
                        .Where(c => c.CellValue != null)
                        .Select(c => c.ToSumoCell(workbookPart))
                        .Where(c => !string.IsNullOrWhiteSpace(c.Value))
                        .ToList();

                    // Parse errors get the sheet and file name added before they propagate.
                    entry.CreateTablesOf(sheet.Name, sumoCells, includeBalancing);
                }

                return entry;
            }
        }

        private SourceCode LoadWorkbookCache(string fileName)
        {
            // The file name is logged before any reading, so it appears even when loading fails.
            WriteLog(fileName);
           
            // Get all data from binary file
            XlIRApi.ProcessUnitCellCatalog cellCatalog = XlIRApi.ReadCacheCells(fileName, CacheDirectory, InstallCacheDirectory, logger);

            // The Empty result signals that the file name or both cache directories were missing.
            if (cellCatalog == XlIRApi.ProcessUnitCellCatalog.Empty) throw new GUIFriendlyException("Missing file name or cache directories.", "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode) { Data = { [ExDataKey.File] = fileName } };
            
            // The catalog's own error text becomes the exception message.
            if (cellCatalog.CatalogError != null) throw new GUIFriendlyException(cellCatalog.CatalogError.Error(), "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode) { Data = { [ExDataKey.File] = cellCatalog.CatalogError.Error() } };

            SourceCode entry = new SourceCode(fileName, preProcessor);

            project[fileName] = entry;

            // for each codebearing sheet create table based on sufficient tableheaders
            foreach (string sheetName in cellCatalog.SheetCatalog.Keys)
            {
                // Only exempt names are skipped here; unlike the workbook paths, there is no
                // hidden-sheet check.
                if (!sheetExempts.Contains(sheetName))
                {
                    entry.CreateTablesOf(sheetName, cellCatalog, includeBalancing);
                }
            }

            return entry;
        }
        
        #region zip
        /// <summary>
        /// Opens the process code file; an encrypted file is unzipped into memory
        /// </summary>
        /// <param name="filePath">path of the process code file</param>
        internal static (Stream stream, bool del) Open(string filePath)
        {
            // A missing path fails early with the path attached to the exception data.
            if (!File.Exists(filePath)) throw new GUIFriendlyException("Missing file.", "@ERROR_PROCESSCODE_SMTERROR", ExceptionSource.ProcessCode) { Data = { [ExDataKey.File] = filePath } };

            // Lowercasing makes ".EPC" and ".epc" both take the archive path.
            if (Path.GetExtension(filePath).ToLower() == EncryptedExt)
            {
                using (ZipFile zip = new ZipFile(filePath))
                {
                zip.Enc();

                // look for main stream
                ZipEntry mainZipEntry = null;
                // For "Unit1.epc" the entry searched is "Unit1.xlsx", then "Unit1.xlsm", so .xlsx
                // wins when both exist.
                string onlyFileName = Path.GetFileNameWithoutExtension(filePath);
                //Read file from zip file
                if (zip.ContainsEntry(onlyFileName + ProcessUnitExt))
                {
                    mainZipEntry = zip[onlyFileName + ProcessUnitExt];
                }
                else if (zip.ContainsEntry(onlyFileName + ModelExt))
                {
                    mainZipEntry = zip[onlyFileName + ModelExt];
                }

                if (mainZipEntry == null) throw new GUIFriendlyException("Cannot find process code in compressed file.", "@ERROR_CALLEMEX_ENCRYPTION", ExceptionSource.ProcessCode) { Data = { [ExDataKey.File] = filePath } };

                using (CrcCalculatorStream st2 = mainZipEntry.OpenReader())
                {
                    // transfer to memory stream because zlib steam is forward only
                    Stream newStream = new MemoryStream();
                    st2.CopyTo(newStream);

                    // The flag is true for this in-memory copy; it stays usable after the archive
                    // and entry reader are disposed.
                    return (newStream, true);
                }
                }
            }
            else // normal mode
            {
                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing.
                return (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), false);
            }
        }
        #endregion

        private void WriteLog(string message)
        {
            // The message is the file name; nothing is logged without a logger.
            if (logger != null) logger.LogInfo(Messages.ModuleShortName, message);
        }
    }
}
