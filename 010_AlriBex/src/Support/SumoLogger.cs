/*
 * Writes timestamped, levelled, categorised lines to one log file opened in the constructor. Every
 * level method funnels into Log, which writes and flushes each line inside _lock.Protect.
 * Construction either succeeds with an open writer or throws IOException. Close or Dispose ends
 * writing, and Log does nothing once the writer is null.
 */
using SumoConstants;
using AlriBex.Support;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AlriBex.Support
{
    public class SumoLogger : IDisposable
    {
        private StreamWriter _writer;
        private string _filePath;
        public string FilePath { get { return _filePath; } }

        /// <summary>
        /// Log does its write and flush inside this object's Protect call.
        /// </summary>
        private readonly Lock _lock = new Lock();

        public SumoLogger(string filePath)
        {
            try
            {
                _filePath = filePath;
                // FileMode.Create truncates any existing file at the path. FileShare.Read lets
                // other processes read the log while it is open.
                FileStream file = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                _writer = new StreamWriter(file);
            }
            catch (Exception e)
            {
                _writer = null;
                // Rethrown as IOException naming the path, with the original exception kept as the
                // inner exception.
                throw new IOException(String.Format("Unable to open logging in file '{0}'", filePath), e);
            }
        }

        /// <summary>
        /// Every exception from closing is swallowed, including the one thrown when _writer is
        /// null.
        /// </summary>
        public void Close()
        {
            try
            {
                _writer.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With the Conditional attribute, calls are removed, arguments included, from builds
        /// without the DEBUG symbol.
        /// </summary>
        [Conditional("DEBUG")]
        public void LogTrace(string category, string logMessage)
        {
            Log(LogLevel.TRACE, category.ToString(), logMessage);
        }

        public void LogDebug(string category, string logMessage)
        {
            Log(LogLevel.DEBUG, category.ToString(), logMessage);
        }

        public void LogInfo(string category, string logMessage)
        {
            Log(LogLevel.INFO, category.ToString(), logMessage);
        }

        public void LogError(string category, string logMessage)
        {
            Log(LogLevel.ERROR, category.ToString(), logMessage);
        }

        public void LogFatal(string category, string logMessage)
        {
            Log(LogLevel.FATAL, category.ToString(), logMessage);
        }
     
        /// <summary>
        /// Writes two entries: the exception type and message at FATAL, then the stack trace at
        /// ERROR. For an exception that was never thrown, StackTrace is null and only the header is
        /// written.
        /// </summary>
        public void LogException(System.Exception ex)
        {            
            Log(LogLevel.FATAL, Logging.ExceptionCategory, ex.GetType().ToString() + ": " + ex.Message);            
            Log(LogLevel.ERROR, Logging.ExceptionCategory, "Stack trace: \n" + ex.StackTrace);
        }

        public void Log(LogLevel level, string category, string logMessage)
        {
            // When no writer exists, the message is dropped without any error.
            if (_writer != null)
            {
                _lock.Protect(() =>
                {
                    // The level is left-aligned in 8 characters and the category in 18, so the
                    // columns line up, for example "[INFO    ] [SETUP             ] text".
                    _writer.WriteLine("{0} [{1,-8}] [{2,-18}] {3}", DateTime.Now.ToString(Logging.LogTimeStampFormat), level.ToString(), category, logMessage);
                    // Flushing every line keeps the file current for readers sharing it and if the
                    // process ends abruptly.
                    _writer.Flush();
                });
            }
        }

        /// <summary>
        /// Logs a banner at INFO under the SETUP category, followed by a line with the given
        /// version and build strings.
        /// </summary>
        public void PrintWelcome(string regversion, string build)
        {
            LogInfo(Logging.SetupCategory, "");
            LogInfo(Logging.SetupCategory, "---------------------------------------------------------------------");
            LogInfo(Logging.SetupCategory, "-              _________  ___    ___  _____________  _________      -");
            LogInfo(Logging.SetupCategory, "-             /  ___   / /  /   /  / /  __   __   / /  ___   /      -");
            LogInfo(Logging.SetupCategory, "-            /  /  /__/ /  /   /  / /  / /  / /  / /  /  /  /       -");
            LogInfo(Logging.SetupCategory, "-           /  /_____  /  /   /  / /  / /__/ /  / /  /  /  /        -");
            LogInfo(Logging.SetupCategory, "-          /_____   / /  /   /  / /  /      /  / /  /  /  /         -");
            LogInfo(Logging.SetupCategory, "-         ___   /  / /  /   /  / /  /      /  / /  /  /  /          -");
            LogInfo(Logging.SetupCategory, "-        /  /__/  / /  /___/  / /  /      /  / /  /__/  /           -");
            LogInfo(Logging.SetupCategory, "-       /________/ /_________/ /__/      /__/ /________/            -");
            LogInfo(Logging.SetupCategory, "-                                                                   -");
            LogInfo(Logging.SetupCategory, "-                                            Zenlania © 2022        -");
            LogInfo(Logging.SetupCategory, "---------------------------------------------------------------------");
            LogInfo(Logging.SetupCategory, "");
            LogInfo(Logging.SetupCategory, "Version: " + regversion + "  " + build);
        }

        /// <summary>
        /// _disposedValue makes repeated calls harmless, and the writer is disposed only on the
        /// explicit Dispose path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Disposing the StreamWriter also closes the FileStream it was created over.
                    _writer.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region IDisposable Support
        private bool _disposedValue = false; // To detect redundant calls
        #endregion
    }
}
