/*
 * Exercises the SumoCore wrapper end to end, with each test getting its own temporary directory, a
 * logger writing log.txt there, and a core bound to that logger. Dispose stops and disposes the
 * core, closes the logger and deletes the directory. LoadModel compiles the XML model into a DLL
 * in that directory with slcompiler.exe, then loads sumocore.dll and initialises the model. Every
 * test that reads variables or sends commands therefore calls it first. The tests check variable
 * metadata and values, a timed run's callbacks, the kill call's log line, and the refusals of the
 * licence calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using AlriBex;
using AlriBex.Support;
using Xunit;

namespace Tests.AlriBex
{
    /// <summary>
    /// The core wrapper on the core stand-in, with a model built by the compiler stand-in from
    /// SumoCoreModel.xml (both copied beside the tests by stubs/build.sh and the build).
    /// </summary>
    public class SumoCoreTests : IDisposable
    {
        /// <summary>
        /// Directory of the test assembly; the compiler, the core DLL and the model XML are all
        /// looked up relative to it.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(typeof(SumoCoreTests).Assembly.Location);
        /// <summary>
        /// The GUID in "N" format (32 hex digits, no hyphens) gives each test instance its own
        /// directory, so tests never share a log or a model DLL.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "sumocore-" + Guid.NewGuid().ToString("N"));
        private readonly SumoLogger _logger;
        private readonly SumoCore _core;

        public SumoCoreTests()
        {
            // The directory must exist before the logger is given a file path inside it.
            Directory.CreateDirectory(_dir);
            _logger = new SumoLogger(Path.Combine(_dir, "log.txt"));
            _core = new SumoCore(_logger);
        }

        public void Dispose()
        {
            // The core is stopped and disposed before the logger it writes through is closed, and
            // both are done before the directory holding the log file is removed.
            _core.Stop();
            _core.Dispose();
            _logger.Close();
            Directory.Delete(_dir, true);
        }

        private void LoadModel()
        {
            string dll = Path.Combine(_dir, "model.dll");
            // Built the way the model checker builds it.
            var slc = Process.Start(new ProcessStartInfo(Path.Combine(Bin, "slcompiler.exe"),
                $"\"{Path.Combine(Bin, "AlriBex", "SumoCoreModel.xml")}\" -o \"{dll}\" -srcdir \"{_dir}\" -bp \"{Bin}\" -guessbuild -compileFlags -O0 -cp \"\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is redirected, so it is drained before waiting; an undrained pipe
            // can fill and block the child process so that WaitForExit never returns.
            slc.StandardOutput.ReadToEnd();
            slc.WaitForExit();
            // LastError becomes the assertion message, so a failed load reports the core's own
            // reason.
            Assert.True(_core.LoadCore(Path.Combine(Bin, "sumocore.dll")), _core.LastError);
            Assert.Equal(InitModelReturnVal.OK, _core.InitModel(dll, true));
        }

        [Fact]
        public void CompiledModelLoadsWithItsVariablesValuesAndUnits()
        {
            LoadModel();

            Variable v = _core.GetVariable("Sumo__Plant__tank__V");
            Assert.Equal(CType_e.REAL, v.Type);
            Assert.Equal("V", v.Name);
            // Both names are expected to resolve to the same value slot, shown by their equal
            // ArrayIndex.
            Assert.Equal(v.ArrayIndex, _core.GetVariable("Sumo__Plant__V").ArrayIndex);
            // A name without the namespace delimiter is its own short name.
            Assert.Equal("Volume", _core.GetVariable("Volume").Name);
            Assert.Equal("m3", v.Unit);
            Assert.Equal("2.5", _core.CSumo_Var_Get("Sumo__Plant__tank__V"));
            // The same value read by position: CSumo_Var_Get returns text, while the _Pos readers
            // take the ArrayIndex and return a number.
            Assert.Equal(2.5, _core.CSumo_Var_Get_PVT_Pos(v.ArrayIndex));
            Assert.Equal(3, _core.CSumo_Var_Get_Int_Pos(_core.GetVariable("Sumo__Plant__tank__n").ArrayIndex));
            Variable c = _core.GetVariable("Sumo__Plant__tank__C");
            Assert.Equal(CType_e.REALARRAY, c.Type);
            Assert.Equal(3, c.Size);
            // An element of the array variable is addressed with the index in parentheses after
            // the full name.
            Assert.Equal("2", _core.CSumo_Var_Get("Sumo__Plant__tank__C(1)"));
            Assert.Equal("first tank", _core.CSumo_Var_Get("Sumo__Plant__tank__label"));

            string notAModel = Path.Combine(_dir, "other.dll");
            // A file holding only "MZ" is not a loadable model; InitModel reports MODELLOADFAILED
            // instead of throwing.
            File.WriteAllText(notAModel, "MZ");
            Assert.Equal(InitModelReturnVal.MODELLOADFAILED, _core.InitModel(notAModel, true));
        }

        [Fact]
        public void SetThenRunMovesTimeAndCallsDataCommAndFinished()
        {
            LoadModel();
            int datacomms = 0;
            string messages = "";
            var finished = new ManualResetEventSlim();
            // The count is raised with Interlocked so increments from the callback's thread are
            // not lost.
            _core.DataComm.RegisterPermanent((s, e) => Interlocked.Increment(ref datacomms));
            _core.CoreMessages.RegisterPermanent((s, e) => messages += e + "#");
            _core.SimFinished.RegisterPermanent((s, e) => finished.Set());

            _core.CSumo_Command_Send("set Sumo__Plant__V 4;");
            // With StopTime 3000 and DataComm 1000, four callbacks are expected: 3000 / 1000 + 1,
            // one at each multiple of 1000 from 0 to 3000.
            _core.CSumo_Command_Send("mode dynamic; set Sumo__StopTime 3000; set Sumo__DataComm 1000; start");

            // Waits at most 10 seconds for SimFinished; a run that never finishes fails here
            // rather than hanging.
            Assert.True(finished.Wait(10000));
            Assert.Equal(4, datacomms);
            Assert.Equal(3000, _core.CSumo_Var_Get_Time_Int());
            // The value set by the first command survives the run and reads back as "4".
            Assert.Equal("4", _core.CSumo_Var_Get("Sumo__Plant__tank__V"));
            Assert.Contains("530002", messages);
            Assert.Contains("530004", messages);
        }

        [Fact]
        public void KillReachesTheCore()
        {
            LoadModel();
            _core.CSumo_Kill();
            // The kill is checked through the text the logger wrote to the test's log file.
            Assert.Contains("Core killed", File.ReadAllText(Path.Combine(_dir, "log.txt")));
        }

        [Fact]
        public void LicenceCallsAlwaysRefuse()
        {
            File.WriteAllText(Path.Combine(_dir, "licence.sumolic"), "Normal|DTT");
            Assert.True(_core.LoadCore(Path.Combine(Bin, "sumocore.dll")), _core.LastError);
            // CGUIValidation is called with a value computed from today's date before any licence
            // call is made.
            _core.CGUIValidation(DateTime.Now.Year * 302 + DateTime.Now.Month * 1307 + DateTime.Now.Day * 52712);

            Assert.False(_core.CSumo_License_Is_Valid(Path.Combine(_dir, "licence.sumolic")));
            Assert.NotEqual(0, _core.CSumo_License_Is_Active());
            Assert.NotEqual(0, _core.CSumo_License_Get_ErrorCode());
            Assert.Equal("", _core.CSumo_License_Is_Valid_Details());
            Assert.NotEqual(0, _core.CSumo_License_Update_Dongle(Path.Combine(_dir, "licence.sumolic")));
        }
    }
}
