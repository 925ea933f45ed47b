using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using AlriBex.Support;
using Utl;
using XlRipper.Reader;

namespace ProcessCodeReader
{
    /// <summary>
    /// Reads the cells of a process code workbook through XlRipper, keeping a cell cache (XLC) per
    /// workbook content: the install cache is only read, the user cache is read and written.
    /// </summary>
    public static class XlIRApi
    {
        private const string CacheExt = ".xlc";

        /// <summary>
        /// Where a sheet's cells stand in <see cref="ProcessUnitCellCatalog.Cells"/>.
        /// </summary>
        public struct CatalogInfo
        {
            public int Start;
            public int Count;
        }

        public sealed class ProcessUnitCellCatalog
        {
            public static readonly ProcessUnitCellCatalog Empty = new ProcessUnitCellCatalog();

            public IError CatalogError { get; set; }

            public Dictionary<string, CatalogInfo> SheetCatalog { get; } = new Dictionary<string, CatalogInfo>();

            public List<SumoCell> Cells { get; } = new List<SumoCell>();
        }

        /// <summary>
        /// Returns Empty when the file name or both cache folders are missing, and a catalog with a
        /// CatalogError when the file is missing or cannot be read as a workbook.
        /// </summary>
        public static ProcessUnitCellCatalog ReadCacheCells(string fileName, string cacheDir, string installCacheDir, SumoLogger logger)
        {
            if (string.IsNullOrEmpty(fileName) || (string.IsNullOrEmpty(cacheDir) && string.IsNullOrEmpty(installCacheDir)))
            {
                return ProcessUnitCellCatalog.Empty;
            }

            var catalog = new ProcessUnitCellCatalog();

            if (!File.Exists(fileName))
            {
                catalog.CatalogError = new CallemexError { Code = CallemexError.FileNotFound, MessageArgs = new object[] { fileName } };
                return catalog;
            }

            try
            {
                var workbook = new Workbook();
                string cacheName = ContentKey(fileName) + CacheExt;
                string cached = new[] { installCacheDir, cacheDir }
                    .Where(d => !string.IsNullOrEmpty(d))
                    .Select(d => Path.Combine(d, cacheName))
                    .FirstOrDefault(File.Exists);

                if (cached != null)
                {
                    workbook.LoadXLC(cached);
                }
                else
                {
                    workbook.LoadExcel(fileName);

                    if (!string.IsNullOrEmpty(cacheDir))
                    {
                        Directory.CreateDirectory(cacheDir);
                        workbook.SaveXLC(Path.Combine(cacheDir, cacheName));
                    }
                }

                foreach (var sheet in workbook.Sheets)
                {
                    catalog.SheetCatalog[sheet.Key] = new CatalogInfo { Start = catalog.Cells.Count, Count = sheet.Value.Count };
                    catalog.Cells.AddRange(sheet.Value.Select(c => SumoCell.Create(c.Row, CellConversion.ExcelColumnFromNumber(c.Column), c.Value)));
                }
            }
            catch (Exception ex)
            {
                logger?.LogError(Messages.ModuleShortName, ex.Message);
                catalog.CatalogError = new CallemexError { Code = CallemexError.FileFormat, MessageArgs = new object[] { fileName } };
            }

            return catalog;
        }

        private static string ContentKey(string fileName)
        {
            using (var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
        }
    }
}
