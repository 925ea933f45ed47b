using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using AlriBex.Support;
using System.Threading;

namespace AlriBex
{
    /// <summary>
    /// A class that wraps SLCompiler.exe, along with some additional functionalities, such as reading its output 
    /// and synchronizing the accesses to the compiler, etc
    /// </summary>
    internal class SlCompiler
    {
        /// <summary>
        /// For parsing SLCompiler progress
        /// </summary>
        public Event<float> ProgressChanged { get; private set; } = new Event<float>(true);
        /// <summary>
        /// For receiving compilation errors
        /// </summary>
        public Event<string> ErrorReceived { get; private set; } = new Event<string>(true);

        /// <summary>
        /// A lock object that prevents re-entrance
        /// </summary>
        private Lock _lock = new Lock();
        /// <summary>
        /// A reference to the SLCompiler.exe instance
        /// </summary>
        private Process _proc;
        /// <summary>
        /// Total number of tasks in SLCompiler
        /// </summary>
        private int _totalTasks = 0;
        /// <summary>
        /// Tasks finished so far in SLCompiler
        /// </summary>
        private int _tasksFinished = 0;
        /// <summary>
        /// Whether the compiler is being aborted
        /// </summary>
        private volatile bool _aborting = false;
        /// <summary>
        /// Whether the compiler is still running
        /// </summary>
        private volatile bool _running = false;
        /// <summary>
        /// Whether the compiler is still running
        /// </summary>
        public bool Running { get { return _running; } }
        /// <summary>
        /// Passed to the compiler as -lines; the setter raises any value below 200 to 200.
        /// </summary>
        private int _lineSplit = 1000;

        /// <summary>
        /// Number of lines per generated file passed to the compiler; never less than 200
        /// </summary>
        /// <value>The line split.</value>
        public int LineSplit
        {
            get { return _lineSplit; }
            set { _lineSplit = Math.Max(200, value); }
        }

        private SumoLogger _logger;

        public SlCompiler(SumoLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Run the SLCompiler.exe to compile the game mode XML
        /// </summary>
        /// <returns>The compilation result.</returns>
        /// <param name="installPath">Installation path.</param>
        /// <param name="xmlFromCallemex">Xml from callemex.</param>
        /// <param name="tmpDir">Tmp dir.</param>
        /// <param name="modelDll">Model dll.</param>
        /// <param name="compileFlags">Flags passed to the compiler.</param>
        public CompilationResult SLCompile(string installPath, string xmlFromCallemex, string tmpDir, string modelDll, string compileFlags = "-O0")
        {
            _logger.LogDebug("SLCOMPILER", "Requesting SLCompile lock");
            // Only one compilation runs at a time; a second caller waits for the lock. The
            // counters and the abort flag are reset inside the lock so that a run never sees state
            // from the previous one.
            return _lock.Protect<CompilationResult>(delegate
            {
                _aborting = false;
                _totalTasks = 0;
                _tasksFinished = 0;
                _logger.LogDebug("SLCOMPILER", "Begin SLCompile");
                // The working directory belongs to the whole process, so changing it also affects
                // other threads until the finally block restores it.
                string oldPath = Directory.GetCurrentDirectory();    // So that we can rollback the working directory change later
                DateTime oldDllTime = File.GetLastWriteTimeUtc(modelDll);    // So that an output file left from an earlier run is not taken as this run's output
                _running = true;
                try
                {
                    Directory.SetCurrentDirectory(installPath); // So that our caller doesn't have to bother about it
                    _proc = new Process();
                    _proc.StartInfo.Arguments = string.Format("\"{0}\" -o \"{1}\" -srcdir \"{2}\" -bp \"{3}\" -lines {4} -guessbuild -compileFlags \"{5}\"", xmlFromCallemex, modelDll, tmpDir, installPath, _lineSplit, compileFlags);
                    _proc.StartInfo.UseShellExecute = false;
                    _proc.StartInfo.FileName = Path.Combine(installPath, "slcompiler.exe");
                    _proc.StartInfo.RedirectStandardInput = true;
                    _proc.StartInfo.RedirectStandardOutput = true;
                    _proc.StartInfo.RedirectStandardError = true;
                    _proc.StartInfo.CreateNoWindow = true;
                    // The install directory is put first on PATH so that the compiler finds its
                    // own libraries before any others.
                    _proc.StartInfo.EnvironmentVariables["PATH"] = installPath + ";" + _proc.StartInfo.EnvironmentVariables["PATH"];
                    _proc.OutputDataReceived += new DataReceivedEventHandler(Proc_OutputDataReceived);
                    // Both streams go through one handler, so progress and error lines can arrive
                    // on either one.
                    _proc.ErrorDataReceived += new DataReceivedEventHandler(Proc_OutputDataReceived);
                    _proc.Start();
                    _proc.BeginOutputReadLine();
                    _proc.BeginErrorReadLine();
                    // Waiting for exit here also lets asynchronous output finish before the abort
                    // flag and output file are checked.
                    _proc.WaitForExit();
                }
                catch (Exception ex)
                {
                    _logger.LogException(ex);
                    throw new Exception("Compilation error detected: " + ex.Message, ex);
                }
                finally
                {
                    Directory.SetCurrentDirectory(oldPath);
                    _running = false;
                }

                // Abort comes first because a killed process may still have left an older output
                // file behind.
                if (_aborting)
                {
                    return CompilationResult.Aborted;
                }
                else if (!File.Exists(modelDll) || File.GetLastWriteTimeUtc(modelDll) == oldDllTime)  // No new output file means the compilation failed
                {
                    return CompilationResult.Failed;
                }
                return CompilationResult.Succeed;
            });
        }

        /// <summary>
        /// Process output from SLCompiler.exe - parse progress and check for any possible errors
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void Proc_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Parsing runs on a thread-pool thread; the invariant culture makes number conversion
            // independent of the user's locale.
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            string data = e.Data;
            if (string.IsNullOrWhiteSpace(data))
                return;

            if (data.StartsWith("Number of tasks: "))
            {
                try
                {
                    // The constant 17 is the length of the prefix. Four is added to the parsed
                    // count, so 10 reported tasks give a total of 14. A line that cannot be parsed
                    // turns progress off.
                    _totalTasks = Convert.ToInt32(data.Substring(17)) + 4;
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
                    // Progress is a percentage between 0 and 100; it is not reported while the
                    // total is unknown.
                    ProgressChanged.Invoke(this, _tasksFinished * 100.0f / _totalTasks);
                }
            }
            else if (data.StartsWith("[Error]:"))
            {
                ErrorReceived.Invoke(this, data);
            }

            _logger.LogInfo("SLCOMPILER", data);

        }

        /// <summary>
        /// Abort the one and only one runnning instance of SLCompiler.
        /// </summary>
        public void Abort()
        {
            // Only a running compile can be aborted; the flag is set before Kill so that SLCompile
            // returns Aborted.
            if (Running)
            {
                _aborting = true;
                if (_proc != null && !_proc.HasExited)
                {
                    _proc.Kill();
                }
            }
        }
    }
}
