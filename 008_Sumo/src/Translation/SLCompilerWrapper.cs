/*
 * Wraps the external SL compiler. The abstract base holds validated paths and settings, and
 * SLCompilerExeWrapper runs slcompiler.exe from the build path with those values as arguments. The
 * setters throw ArgumentException on missing paths or bad values, so the input, output, build and
 * source paths must be set before SLCompile. SLCompile blocks under a lock until the process exits
 * while output lines arrive on other threads to drive progress and error messages. Abort, called
 * from another thread, kills the process and makes SLCompile return Aborted.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Utl;
using AlriBex.Support;
using Sumo.Support.Conversion;
using Sumo.Support.DataManipulation;
using Sumo.Support.EventArguments;
using Sumo.Support.Logging;
using Sumo.Translation.Interfaces;
using System.Text;
using System.Collections.Concurrent;

namespace Sumo.Translation
{
    abstract class SLCompilerAbstractWrapper
    {
        protected string _inFile, _outFile;
        protected int _linesSplit;
        protected string _buildPath;
        protected string _srcPath;

        public abstract CompilationResult SLCompile();
        public abstract void Abort();

        public abstract bool Init();

        public string LastError { get; set; }

        public void SetInputFile(string path)
        {
            // The input must exist before its short name is taken, and the stored form is what
            // goes into the compiler's command line.
            if (!SumoFileHandler.Exists(path)) throw new ArgumentException("SLCompiler input file does not exist: " + path);
            _inFile = NativeMethods.GetShortName(path);
        }

        public void SetOutputFile(string path)
        {
            if (String.IsNullOrEmpty(path)) throw new ArgumentException("SLCompiler empty output file setting");
            _outFile = Path.Combine(NativeMethods.GetShortName(Path.GetDirectoryName(path)), Path.GetFileName(path)); //we need the directory to exist, but file in full format
        }

        public void SetLinesSplit(int linesSplit)
        {
            // Zero is accepted, and it is the default that the model builder reads.
            if (linesSplit < 0) throw new ArgumentException("SLCompiler line split is invalid: " + linesSplit);
            _linesSplit = linesSplit;
        }

        public void SetBuildPath(string path)
        {
            if (!Directory.Exists(path)) throw new ArgumentException("SLCompiler build path does not exist: " + path);
            _buildPath = NativeMethods.GetShortName(path);
        }

        public void SetSourcePath(string path)
        {
            if (!Directory.Exists(path)) throw new ArgumentException("SLCompiler source path does not exist: " + path);
            _srcPath = NativeMethods.GetShortName(path);
        }

        /// <summary>
        /// True only while SLCompile is running the process; Abort acts only when it is set.
        /// </summary>
        public bool Running { get; protected set; }
    }

    // provides a wrapper around the slcompiler executable
    class SLCompilerExeWrapper : SLCompilerAbstractWrapper
    {
        private IntPtr pDll = IntPtr.Zero;
        private Process _proc;

        /// <summary>
        /// _totalTasks comes from the compiler's task-count line and _tasksFinished counts Task
        /// lines. Both feed the progress percentage, and both are reset at each SLCompile.
        /// </summary>
        private int _totalTasks, _tasksFinished;

        /// <summary>
        /// Set by Abort and cleared at each SLCompile; it turns the result into Aborted and blocks
        /// a second kill.
        /// </summary>
        private bool _aborting;
        UTF8Encoding _encoding = new UTF8Encoding();
        private Lock _lock = new Lock();

        public SLCompilerExeWrapper()
        {
            Running = false;
        }


        public override bool Init()
        {
            return true;
        }

        public override CompilationResult SLCompile()
        {
            GSE.Logger.LogDebug("ENGINE", "Requesting SLCompile lock");
            // The whole run happens under _lock, so concurrent SLCompile calls wait. Abort takes
            // no lock, so it can act while SLCompile waits for the process.
            return _lock.Protect<CompilationResult>(() =>
            {
                _aborting = false;
                _totalTasks = 0;
                _tasksFinished = 0;
                GSE.Logger.LogDebug("ENGINE", "Begin SLCompile");

                // The process-wide current directory is switched to the build path and restored in
                // finally, even when the process fails to start.
                string currentDir = Directory.GetCurrentDirectory();

                Running = true;

                INIManager ini = GSE.Settings.INI;
              
                try
                {
                    Directory.SetCurrentDirectory(_buildPath);

                    _proc = new Process();

                    // Each path and INI value is quoted so that spaces survive; empty INI settings
                    // become empty quoted arguments.
                    _proc.StartInfo.Arguments = String.Format(
                        "\"{0}\" -o \"{1}\" -srcdir \"{2}\" -bp \"{3}\" -lines {4} -guessbuild -compileFlags \"{5}\" -cp \"{6}\"",
                            _inFile, _outFile, _srcPath, _buildPath, _linesSplit,
                            ini.GetString("SLCompiler_CompilerFlags", ""), ini.GetString("CustomDLL_Folder", ""));
                    _proc.StartInfo.UseShellExecute = false;
                    _proc.StartInfo.FileName = Path.Combine(_buildPath, "slcompiler.exe");
                    _proc.StartInfo.RedirectStandardInput = true;
                    _proc.StartInfo.RedirectStandardOutput = true;
                    _proc.StartInfo.RedirectStandardError = true;
                    _proc.StartInfo.CreateNoWindow = true;
                    // Add the build path to system path
                    _proc.StartInfo.EnvironmentVariables["PATH"] = _buildPath + ";" + _proc.StartInfo.EnvironmentVariables["PATH"];

                    // Standard output and standard error both go to one handler. The asynchronous
                    // reads must begin after Start and before WaitForExit, which blocks this
                    // thread until the process ends.
                    _proc.OutputDataReceived += _proc_OutputDataReceived;
                    _proc.ErrorDataReceived += _proc_OutputDataReceived;

                    _proc.Start();
                    _proc.BeginOutputReadLine();
                    _proc.BeginErrorReadLine();
                    _proc.WaitForExit();
                }
                catch(Exception e)
                {
                    GSE.Logger.LogException(e);
                    // Failures to start or wait are logged and rethrown wrapped, with the original
                    // as the inner exception; the model builder reports them as a build error
                    // unless an abort is pending.
                    throw new Exception("Compilation error detected: " +  e.Message, e);
                }
                finally
                {
                    
                    Directory.SetCurrentDirectory(currentDir);
                    Running = false;
                }

                    // After exit, an abort takes precedence over a produced file. Otherwise
                    // success is judged only by whether the output file exists, not by the exit
                    // code.
                    if (_aborting) return CompilationResult.Aborted;

                    if (!AlriBex.Support.SumoFileHandler.Exists(_outFile))
                    {
                        return CompilationResult.Failed;
                    }
                    return CompilationResult.Succeed;
            });
        }

        private void _proc_OutputDataReceived(object sender, DataReceivedEventArgs e) 
        {            
            // The handler runs on a thread other than SLCompile's, so the invariant culture is set
            // here for parsing the task count.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            string data = e.Data;
            if (String.IsNullOrWhiteSpace(data)) return;
            if (data.StartsWith("Number of tasks: "))
            {
                try
                {
                    // Example: "Number of tasks: 100" gives 104. An unparsable count sets 0, which
                    // turns progress reporting off.
                    _totalTasks = Convert.ToInt32(data.Substring("Number of tasks: ".Length)) + 4; //+4 because I assume some jobs are not included in this count, so adding some to make bar full at end
                }
                catch
                {
                    _totalTasks = 0;

                }
            }
            else if (data.StartsWith("Task:"))
            {
                _tasksFinished++;
                if (_totalTasks > 0)
                {
                    // Progress runs from 40 to 100 percent with integer division; with 104 tasks,
                    // the 52nd Task line gives 40 + 52*60/104 = 70.
                    int progress = 40 + _tasksFinished * 60 / _totalTasks; 
                    TextBroadcaster.Broadcast(this, this, BroadCastType.Status, LanguageSupport.Instance().Translate("@TR_STATUS_SLCOMPILERPROGRESS", progress.ToString()));             
                }
            }
            else if (data.StartsWith("[Error]:"))
            {
                // Lines starting with [Error]: are broadcast as error messages as they arrive, and
                // every non-blank line is logged afterwards.
                TextBroadcaster.Broadcast(this, new SumoMessage(
                    SumoMessageCategory.ModelBuilding,
                    data, "-",
                    Sumo.Logic.Projects.BasicErrorTypes.Error));
                
            }
            GSE.Logger.LogInfo("SLCOMPILER", data);
        }
        public override void Abort()
        {
            // Only the first Abort during a run acts; a call made when no compile is running does
            // nothing.
            if (Running && !_aborting)
            {
                _aborting = true;
                if (_proc != null && !_proc.HasExited)
                {
                    try
                    {
                        // _proc is cleared before Kill by way of a local copy. A kill failure is
                        // only logged, and the run still ends as Aborted once the process exits.
                        Process temp = _proc;
                        _proc = null;
                        temp.Kill();
                    }
                    catch (Exception e)
                    {
                        GSE.Logger.LogError("SLCOMPILER", "failed to kill SlCompiler");
                        GSE.Logger.LogException(e);
                    }
                }
            }
        }
    }
}
