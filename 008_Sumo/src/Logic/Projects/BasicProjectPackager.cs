/*
 * Packs a project's working folder into a zip archive, unpacks such archives back into a folder,
 * and pulls a preview image out of one. CreateArchive stores the source folder, target path, save
 * type and file set in fields inside _lock, then runs thread_CreateArchive either inline or on a
 * BackgroundWorker. The result is published through PackageStatus and the CreateArchiveFinished
 * event. File names that change when sanitized are stored under GUID names and listed in a
 * "namemapping.txt" entry, which ExtractArchive reads after extracting to restore the real names.
 * Extraction progress reaches the loading project through the lastentry and _projectevents fields.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.ComponentModel;
using System.Threading;
using System.Text;
using System.Windows.Forms;
using Sumo.Logic.Projects.V1;
using Sumo.Support.Conversion;
using Sumo.Support.EventArguments;
using AlriBex.Support;
using Loading = Sumo.Support.DataManipulation.Constants.Loading;

namespace Sumo.Logic.Projects
{
    /// <summary>
    ///     The BasicProjectPackager
    /// </summary>
    internal class BasicProjectPackager
    {
        /// <summary>
        /// Reads and writes both go through _lock.Protect, because the background packing thread
        /// sets this while callers read it.
        /// </summary>
        public PackageStatus PackageStatus
        {
            get { return _lock.Protect(() => _status); }
            set { _lock.Protect(() => _status = value); }
        }

        private Lock _lock = new Lock();
        private string _sourcePath;
        private string _archivePath;
        private SaveType _saveType;
        private HashSet<string> _files;
        /// <summary>
        /// Raised once per pass: with true after a successful save, or with false after three
        /// failed attempts, where a handler can set Retry on the args to start another pass.
        /// </summary>
        public Event<SaveEventArgs> CreateArchiveFinished = new Event<SaveEventArgs>(true);
        private PackageStatus _status = PackageStatus.Succeeded;

        private static string PASSWORD = "ARCHIVE_PASSWORD_PLACEHOLDER";

        public void CreateArchive(string sourcePath, string archivePath, SaveType savetype, HashSet<string> files, bool sameThread)
        {
            // The parameters are copied into fields because thread_CreateArchive reads them from
            // there instead of taking arguments. When sameThread is true, the whole packing runs
            // inside this Protect call.
            _lock.Protect(() =>
            {
                _files = files;
                _sourcePath = sourcePath;
                _archivePath = archivePath;
                _saveType = savetype;
                PackageStatus = PackageStatus.Packing;
                if (sameThread)
                {
                    thread_CreateArchive();
                    return;
                }

                // The worker runs thread_CreateArchive on a pool thread and CreateArchive returns
                // at once, so the outcome is only visible through PackageStatus and
                // CreateArchiveFinished.
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(bw_DoWork);
                bw.RunWorkerAsync();
            });
        }

        void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            thread_CreateArchive();
        }

        public void thread_CreateArchive()
        {
            // The name is set only when the thread has none, since assigning Name to an already
            // named thread throws.
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "ZIP Thread";
            }

            Boolean retry = true;
            // Maps each generated GUID name to the original file name. It is created once, outside
            // the retry loop.
            Dictionary<string, string> renames = new Dictionary<string, string>();

            while (retry)
            {
                retry = false;

                GSE.Logger.LogInfo("SAVE", "Saving Sumo file to " + _archivePath);
                // Up to three attempts per pass. Any exception is logged, followed by a 500 ms
                // pause and the next attempt, and a successful save returns from the method.
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                        {
                            zip.StatusMessageTextWriter = Console.Out;
                            // A threshold of -1 turns off DotNetZip's parallel deflate.
                            zip.ParallelDeflateThreshold = -1;

                            DirectoryInfo dir = new DirectoryInfo(_sourcePath);

                            try
                            {
                                foreach (FileInfo file in dir.GetFiles())
                                {
                                    String name = file.Name;
                                    String content = name;
                                    // A name is kept only if sanitizing its stem leaves it
                                    // unchanged. Otherwise the file is stored as "<guid><same
                                    // extension>" and the pair is recorded in renames.
                                    if (!content.Equals(SumoFileHandler.SanitizeFileName(Path.GetFileNameWithoutExtension(name)) + Path.GetExtension(name)))
                                    {
                                        string newname = Guid.NewGuid().ToString() + Path.GetExtension(name);
                                        renames.Add(newname, name);
                                        content = newname;
                                    }

                                    // The lowercased full path drives the extension filters below,
                                    // so they match regardless of case.
                                    string fullname = file.FullName.ToLowerInvariant();
                                    Console.WriteLine("Processing file: " + file.Name + " with userNaming: " + content);
                                    // Debug saves store every top-level file without filtering,
                                    // flat at the archive root.
                                    if (_saveType == SaveType.Debug)
                                    {
                                        zip.AddFile(file.FullName, "").FileName = content;
                                    }
                                    else
                                    {
                                        if (file.Name == "notes.rtf")
                                        {
                                            String rtf = File.ReadAllText(file.FullName);
                                            String attachmentpath = Path.Combine(_sourcePath, "Attachments");
                                            if (Directory.Exists(attachmentpath))
                                            {
                                                DirectoryInfo di = new DirectoryInfo(attachmentpath);
                                                foreach (FileInfo afile in di.GetFiles())
                                                {
                                                    String attname = afile.Name;
                                                    String atturl = "file:///Attachments/" + HttpUtility.UrlEncode(renames.ContainsKey(attname) ? renames[attname] : attname);
                                                    if (!rtf.Contains(atturl))
                                                    {
                                                        SumoFileHandler.Delete(afile.FullName);
                                                    }
                                                    else
                                                    {
                                                        if (!attname.Equals(SumoFileHandler.SanitizeFileName(Path.GetFileNameWithoutExtension(attname)) + Path.GetExtension(attname)))
                                                        {
                                                            string newname = Guid.NewGuid().ToString() + Path.GetExtension(attname);
                                                            renames.Add(newname, attname);
                                                            string newFilePath = Path.Combine(afile.DirectoryName, newname);
                                                            afile.MoveTo(newFilePath);
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        string shortname = Path.GetFileName(fullname).ToLowerInvariant();
                                        // With the NoRegistry command-line flag, each .rtf file is
                                        // added to _files, which is the set object the caller
                                        // passed in.
                                        if (shortname.EndsWith(".rtf") && GSE.CommandLineArguments.NoRegistry)
                                        {
                                            _files.Add(shortname);
                                        }
                                        // Outside Debug, a file is a candidate only if it is .xml,
                                        // .ss or named in _files. It is then skipped if it ends in
                                        // .obj, .gch, .cpp, .h, .scs, .model.sumo or .xml_old.
                                        if ((shortname.EndsWith(".xml")) || (shortname.EndsWith(".ss")) || (_files.Contains(shortname)))
                                        {
                                            if (!(fullname.EndsWith(".obj") || fullname.EndsWith(".gch") || fullname.EndsWith(".cpp") || fullname.EndsWith(".model.sumo") || fullname.EndsWith(".xml_old") || fullname.EndsWith(".h") || fullname.EndsWith(".scs")))
                                            {
                                                if (_saveType == SaveType.Normal)
                                                {
                                                    zip.AddFile(file.FullName, "").FileName = content;
                                                }
                                                else
                                                {
                                                    // Email and ForSupport saves take every candidate
                                                    // except .dll and .xml files. Every other non-Normal
                                                    // case adds only systemstate.xml.
                                                    if ((_saveType == SaveType.Email) || (_saveType == SaveType.ForSupport))
                                                    {
                                                        if (!(fullname.EndsWith(".dll") || fullname.EndsWith(".xml")))
                                                        {
                                                            zip.AddFile(file.FullName, "").FileName = content;
                                                            continue;
                                                        }
                                                    }
                                                    if (fullname.EndsWith("systemstate.xml"))
                                                    {
                                                        zip.AddFile(file.FullName, "").FileName = content;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Writes one "guid|original" line per rename, as UTF-8, into
                                // namemapping.txt, removing any entry of that name first.
                                if (renames.Count > 0)
                                {

                                    string s = "";
                                    foreach (KeyValuePair<string, string> rename in renames)
                                    {
                                        s += rename.Key + "|" + rename.Value + "\n";
                                    }
                                    byte[] bytes = Encoding.UTF8.GetBytes(s);
                                    Ionic.Zip.ZipEntry tempentry = zip["namemapping.txt"];
                                    if (tempentry != null)
                                    {
                                        zip.RemoveEntry(tempentry);
                                    }

                                    zip.AddEntry("namemapping.txt", bytes);
                                }

                            }
                            catch (System.Exception ex)
                            {
                                // The exception is rethrown so the outer catch counts it as a
                                // failed attempt.
                                GSE.Logger.LogException(ex);
                                throw;
                            }
                            String attachmentfolder = Path.Combine(_sourcePath, "Attachments");
                            if (Directory.Exists(attachmentfolder))
                            {
                                // The Attachments folder is added recursively under the same name,
                                // after any on-disk renaming done above.
                                zip.AddDirectory(attachmentfolder, "Attachments");
                            }
                            GSE.Logger.LogInfo("SAVE", "Start zip");
                            zip.ParallelDeflateThreshold = -1;
                            zip.Save(_archivePath);
                            GSE.Logger.LogInfo("SAVE", "Finished zip");
                            // The status is set before the event fires, so handlers already see
                            // Succeeded.
                            PackageStatus = PackageStatus.Succeeded;
                            CreateArchiveFinished.Invoke(this, new SaveEventArgs(true));
                            GSE.Logger.LogInfo("SAVE", "Returning from zip");
                            return;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        GSE.Logger.LogInfo("SAVE", "Exception during saving");
                        GSE.Logger.LogException(ex);
                        Thread.Sleep(500);
                        continue;
                    }
                }

                GSE.Logger.LogInfo("SAVE", "Save failed");
                PackageStatus = PackageStatus.Failed;
                var args = new SaveEventArgs(false);
                CreateArchiveFinished.Invoke(this, args);
                // When a handler sets Retry, the outer loop runs another pass of up to three
                // attempts.
                retry = args.Retry;
            }
        }

        /// <summary>
        /// Returns true only when extraction and renaming both complete. Any exception is logged
        /// and yields false, in which case the destination may already hold some extracted files.
        /// </summary>
        public bool ExtractArchive(string sourceArchive, string destinationPath, BasicProject projectevents)
        {
            try
            {
                bool success = false;
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(sourceArchive))
                {
                    zip.ParallelDeflateThreshold = -1;
                    zip.Password = PASSWORD;

                    // Resets the progress state shared with zip_ExtractProgress before extraction
                    // begins.
                    lastentry = 0;
                    _projectevents = projectevents;
                    zip.ExtractProgress += new EventHandler<Ionic.Zip.ExtractProgressEventArgs>(zip_ExtractProgress);

                    zip.ExtractAll(destinationPath);

                    // For each "guid|name" line, the first file with that GUID name found anywhere
                    // under destinationPath is moved back to its recorded name in the same
                    // directory. Lines that do not split into exactly two parts are skipped.
                    Ionic.Zip.ZipEntry entry = zip.Entries.FirstOrDefault(e => e.FileName == "namemapping.txt");
                    if (entry != null)
                    {
                        using (StreamReader reader = new StreamReader(entry.OpenReader()))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                String[] split = line.Split('|');
                                if (split.Length == 2)
                                {
                                    string fileName = split[0];
                                    string trueName = split[1];

                                    var file = Directory.GetFiles(destinationPath, fileName, SearchOption.AllDirectories).FirstOrDefault();
                                    if (file != null)
                                    {
                                        var newname = Path.Combine(Path.GetDirectoryName(file), trueName);
                                        // A recorded name that resolves outside destinationPath,
                                        // for example one containing "..\", is logged and skipped.
                                        if (!IsInsideFolder(newname, destinationPath))
                                        {
                                            GSE.Logger.LogError("PROJECT", "Ignoring name mapping outside of project folder: " + trueName);
                                            continue;
                                        }
                                        if (SumoFileHandler.Exists(file))
                                        {
                                            SumoFileHandler.Move(file, newname);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    success = true;
                }

                // In NoRegistry mode, notes*.rtf files lying beside the archive are copied into
                // the destination folder.
                if (GSE.CommandLineArguments.NoRegistry)
                {
                    DirectoryInfo di = new DirectoryInfo(Path.GetDirectoryName(sourceArchive));
                    foreach (FileInfo file in di.GetFiles("notes*.rtf"))
                    {
                        SumoFileHandler.Copy(file.FullName, Path.Combine(destinationPath, file.Name), false);
                    }
                }
                return success;
            }
            catch (Exception e)
            {
                GSE.Logger.LogException(e);
                return false;
            }
        }

        /// <summary>
        /// Compares full paths case-insensitively, giving the folder a trailing separator so that
        /// "C:\proj2\x" is not treated as inside "C:\proj". A null or empty folder means the
        /// current directory.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            string fullPath = Path.GetFullPath(path);
            string baseFolder = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return fullPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase);
        }

        private int lastentry;
        private BasicProject _projectevents;

        /// <summary>
        /// Reports only when the extracted count has grown. The progress value is EntriesExtracted
        /// * ExtractDataLength / EntriesTotal + ExtractDataStart in integer arithmetic; for
        /// example, 5 of 20 entries with a length of 40 gives ExtractDataStart + 10. Exceptions
        /// from the loading handler are swallowed.
        /// </summary>
        void zip_ExtractProgress(object sender, Ionic.Zip.ExtractProgressEventArgs e)
        {
            if (e.EntriesExtracted > lastentry)
            {
                try
                {
                    if (_projectevents != null)
                    {
                        _projectevents.Ev_LoadingEvent(null, e.EntriesExtracted * Loading.ExtractDataLength / e.EntriesTotal + Loading.ExtractDataStart);
                    }
                    lastentry = e.EntriesExtracted;
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Extracts only plant.png into a new random folder under the temp directory's "partial"
        /// subfolder, copies it into a Bitmap, then tries to delete that folder. Returns null when
        /// the entry is missing or any step fails.
        /// </summary>
        public static Image GetProjectImage(string sourceArchive)
        {
            try
            {
                string randomName = Path.GetRandomFileName();
                string tempPath = Path.Combine(GSE.Settings.TempDirectory, "partial", randomName);
                SumoFileHandler.CreateLocalDirectory(tempPath, false);
                string destFile = Path.Combine(tempPath, "plant.png");
                if (SumoFileHandler.Exists(destFile)) { SumoFileHandler.Delete(destFile); }
                GSE.Logger.LogDebug("GUI_OPERATION", "Getting image of " + sourceArchive + " to " + destFile);
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(sourceArchive))
                {
                    zip.ExtractSelectedEntries("plant.png", "", tempPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
                if (SumoFileHandler.Exists(destFile))
                {
                    FileStream stream = new FileStream(destFile, FileMode.Open);
                    Image img;
                    // The copy into a new Bitmap is needed because an image from Image.FromStream
                    // depends on its stream staying open, and the stream is closed next.
                    using (Image loaded = Image.FromStream(stream))
                    {
                        img = new Bitmap(loaded);
                    }
                    stream.Close();
                    try
                    {
                        SumoFileHandler.DeleteDirectory(tempPath, true);
                    }
                    catch (Exception){}
                    return img;
                }
            }
            catch (Exception e) { GSE.Logger.LogException(e); }
            return null;
        }
    }
}
