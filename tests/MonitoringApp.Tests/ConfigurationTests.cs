/*
 * Tests the configuration loader and the program's start without one. A Configuration.txt whose
 * keys hold bracketed lists yields one config per list position, with defaults for blank entries.
 * Bad lines go to the dated error log instead of stopping the load. Running the built program with
 * no configuration must log the failure and exit.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using MonitoringApp.Code.App;
using MonitoringApp.Custom;
using Xunit;

namespace MonitoringApp.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void LoadsOneConfigPerColumnAndSkipsBadLines()
        {
            var root = Folders.NewRoot();
            File.WriteAllLines(Path.Combine(root, "Configuration.txt"), new[]
            {
                "MonitoringDirectoryType:['Immediate','Cycle']",
                "Path:['/in/a','/in/b']",
                "",
                "Filter '*.txt'",
                "Colour:['red','blue']",
                "BackupPath:['/bk/{Y}/{M}/{D}','/bk/b']",
                "BackupExpired:['','7']",
                "CycleMinutes:['','5']",
                "TargetPath:['/out/a','/out/b']",
            });
            // The file is only reachable by its bare name from root, so the working folder is
            // switched before ConfigLst is read.
            Directory.SetCurrentDirectory(root);
            // Loading runs once per process; start it afresh for this file.
            typeof(Configuration).GetField("isLoadFirst", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // With the list cleared and the flag reset, reading ConfigLst below loads from this
            // file instead of returning a list left by another test.
            Configuration.ConfigLst = null;

            var lst = Configuration.ConfigLst;

            // Entry i of every key builds config i, so two paths give two configs. A blank
            // BackupExpired becomes 30 and a blank CycleMinutes becomes 60, while '7' and '5' are
            // parsed as given.
            Assert.Equal(2, lst.Count);
            Assert.Equal(new[] { MonitoringDirectoryType.Immediate, MonitoringDirectoryType.Cycle }, new[] { lst[0].MDType, lst[1].MDType });
            Assert.Equal(new[] { "/in/a", "/in/b" }, new[] { lst[0].Path, lst[1].Path });
            Assert.Equal(new[] { "/bk/{Y}/{M}/{D}", "/bk/b" }, new[] { lst[0].BackupPath, lst[1].BackupPath });
            Assert.Equal(new[] { "/out/a", "/out/b" }, new[] { lst[0].TargetPath, lst[1].TargetPath });
            Assert.Equal(new[] { 30, 7 }, new[] { lst[0].BackupExpired, lst[1].BackupExpired });
            Assert.Equal(new[] { 60, 5 }, new[] { lst[0].CycleMinutes, lst[1].CycleMinutes });
            var log = Folders.ErrorLog(root);
            // The Filter line without brackets is logged and skipped, and the Colour line is named
            // in the log as well.
            Assert.Contains("Config Error:'[' OR ']' Not Exist.At Line 3.", log);
            Assert.Contains("Colour", log);
        }

        [Fact]
        public void ProgramWithoutConfigLogsAndEnds()
        {
            var root = Folders.NewRoot();
            // The program runs as a separate mono process, with an empty temporary folder as its
            // working folder, so no configuration file is found.
            var exe = Path.Combine(Path.GetDirectoryName(typeof(CreateMDDir).Assembly.Location), "MonitoringApp.exe");
            var start = new ProcessStartInfo("mono", "\"" + exe + "\"") { WorkingDirectory = root, UseShellExecute = false };

            using (var program = Process.Start(start))
            {
                // Waits up to 30 s. A process still running then is killed so the test cannot
                // hang, and the assertion reports it.
                var ended = program.WaitForExit(30000);
                if (!ended)
                {
                    program.Kill();
                }
                Assert.True(ended, "the program is still running");
            }
            var log = Folders.ErrorLog(root);
            Assert.Contains("can't find config file", log);
            Assert.Contains("Load Configuration Fail,Is NUll.", log);
        }
    }
}
