using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace HydraDownloader.Tests
{
    // Starting the program, its parameters and the programs around it: the caller and HydraCompanySetting.
    public class ProgramTests
    {
        [Fact]
        public void PrintsUsageForHelpOrWithoutClientFile()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Assert.Equal(1, sandbox.Run("help"));
                Assert.Contains("-clientFile=<\"file full path\">", sandbox.Output);

                // Without clientfile= the error comes first, followed by the same usage text.
                Assert.Equal(1, sandbox.Run("downloadto=" + sandbox.At("dl")));
                Assert.Contains("Must input correct clientStatus file full path", sandbox.Output);
                Assert.Contains("-clientFile=<\"file full path\">", sandbox.Output);
            }
        }

        [Fact]
        public void UnpacksJsonNetBesideTheExe()
        {
            // Only the exe is copied, so the Newtonsoft.Json.dll compared below must have been
            // written by the run from its resource.
            using (Sandbox sandbox = new Sandbox("HydraDownloader.exe"))
            {
                Assert.Equal(1, sandbox.Run("clientfile=" + sandbox.At("status.json"), Sandbox.Caller));
                Assert.Equal(File.ReadAllBytes(Path.Combine(Sandbox.Built, "Newtonsoft.Json.dll")), File.ReadAllBytes(sandbox.At("program/Newtonsoft.Json.dll")));
                // There is no serverconfig.ini and no url=, so the run stops there with exit 1;
                // the caller stays alive, so no parent exit is reported.
                Assert.Contains("Can't find the serverconfig.ini", sandbox.Output);
                Assert.DoesNotContain("parent process exit", sandbox.Output);
            }
        }

        [Fact]
        public void FindsTheCallerWithoutPpid()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Write("data/prl/prl.bin", Sandbox.Bytes(100, 1));
                // Without ppid= the parent is looked up, and it is the test process that started
                // mono.
                Assert.Equal(0, sandbox.Run("clientfile=" + sandbox.At("status.json"), "url=" + sandbox.StartServer(), "downloadto=" + sandbox.At("dl")));
                Assert.Contains(string.Format("Process ID={0}, Parent ID={1}", sandbox.ProcessId, Process.GetCurrentProcess().Id), sandbox.Output);
            }
        }

        [Fact]
        public void EndsWhenTheCallerExitsFirst()
        {
            using (Sandbox sandbox = new Sandbox())
            using (Process caller = Process.Start("sleep", "2"))
            {
                // a check-in server that takes the connection and never answers
                TcpListener silent = new TcpListener(IPAddress.Loopback, 0);
                silent.Start();
                Stopwatch watch = Stopwatch.StartNew();
                // The caller is a 2-second sleep and the listener accepts without ever replying,
                // so returning 2 within 8 seconds shows the run stopped because the caller exited.
                Assert.Equal(2, sandbox.Run("clientfile=" + sandbox.At("status.json"), "ppid=" + caller.Id, "url=http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/"));
                Assert.True(watch.ElapsedMilliseconds < 8000, "took " + watch.ElapsedMilliseconds + " ms");
                Assert.Contains("parent process exit", sandbox.Output);
                Assert.Contains("status=0", sandbox.Status);
                silent.Stop();
            }
        }

        [Fact]
        public void StartsHydraCompanySettingToReport()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // without APSTHOME, FDAutoUpdate.ini is written beside the exe
                sandbox.SetsApsthome = false;
                sandbox.Run("clientfile=" + sandbox.At("status.json"), Sandbox.Caller);
                Assert.Contains("[HydraCompanySetting] started with: -reportonly", sandbox.Output);
                Assert.DoesNotContain("call hydra companysetting exception", sandbox.Output);
                // The Status property reads the copy at the root, so this run's ini is read from
                // program/ directly.
                Assert.Contains("status=0", File.ReadAllText(sandbox.At("program/FDAutoUpdate.ini")));
            }
        }
    }
}
