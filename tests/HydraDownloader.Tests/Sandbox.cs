using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using Xunit;

namespace HydraDownloader.Tests
{
    // A fresh lower-case folder with a copy of the built program in program/, APSTHOME at its root, and the
    // stand-in check-in server serving its data/ folder. Runs the program as the README does.
    class Sandbox : IDisposable
    {
        public static readonly string Built = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Names the test runner as the caller; it outlives every run, so the downloader sees its
        /// caller alive.
        /// </summary>
        public static readonly string Caller = "ppid=" + Process.GetCurrentProcess().Id;
        public readonly string Root = Path.Combine(Path.GetTempPath(), "hydra" + Path.GetRandomFileName().Replace(".", ""));
        public string Output;
        public int ProcessId;
        public bool SetsApsthome = true;
        private Process server;

        public Sandbox(params string[] programFiles)
        {
            Directory.CreateDirectory(At("program"));
            if (programFiles.Length == 0)
            {
                // The default set is what a full run needs; a test may pass a smaller set, such as
                // the exe alone.
                programFiles = new[] { "HydraDownloader.exe", "Newtonsoft.Json.dll", "libkernel32.so", "HydraCompanySetting.exe" };
            }
            foreach (string name in programFiles)
            {
                File.Copy(Path.Combine(Built, name), At("program/" + name));
            }
        }

        public string At(string relative)
        {
            return Path.Combine(Root, relative);
        }

        public string Status
        {
            // Only valid when APSTHOME pointed at Root; otherwise the program writes the ini in
            // program/.
            get { return File.ReadAllText(At("FDAutoUpdate.ini")); }
        }

        public byte[] Write(string relative, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(At(relative)));
            File.WriteAllBytes(At(relative), bytes);
            return bytes;
        }

        public static byte[] Bytes(int count, int seed)
        {
            byte[] bytes = new byte[count];
            // A fixed seed gives the same bytes for the same count on each call, and other seeds
            // give other content.
            new Random(seed).NextBytes(bytes);
            return bytes;
        }

        public static string MD5Hex(byte[] bytes)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(bytes)).Replace("-", string.Empty);
        }

        // A client status that lists, under section, each named file of data/<section> with its checksum.
        public void WriteClientStatus(string relative, string section, params string[] listed)
        {
            string[] items = Array.ConvertAll(listed, name =>
            {
                string file = At("data/" + section + "/" + name);
                // A name missing from data/ gets checksum "0", so the server puts it in
                // deletelist; with no names the filelist is empty and every file of the section is
                // offered.
                return string.Format("{{\"readableid\":\"{0}\",\"checksum\":\"{1}\"}}", name, File.Exists(file) ? MD5Hex(File.ReadAllBytes(file)) : "0");
            });
            string json = "{\"client\":{},\"sync\":{\"status\":{\"" + section + "\":{\"filelist\":[" + string.Join(",", items) + "],\"deletelist\":[]}}}}";
            File.WriteAllText(At(relative), json);
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // Starts the stand-in check-in server on data/ and returns its url.
        public string StartServer()
        {
            Directory.CreateDirectory(At("data"));
            int port = FreePort();
            ProcessStartInfo info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"{2}\"", Path.Combine(Built, "CheckinServer.exe"), port, At("data")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            ManualResetEventSlim ready = new ManualResetEventSlim();
            server = Process.Start(info);
            server.OutputDataReceived += (sender, e) => { if (e.Data != null && e.Data.Contains("listening")) ready.Set(); };
            server.BeginOutputReadLine();
            // The server prints "listening" only after its listener has started, so requests made
            // after this returns find it ready.
            Assert.True(ready.Wait(30000), "the check-in server did not start");
            return "http://127.0.0.1:" + port + "/";
        }

        // mono HydraDownloader.exe name=value ..., with MONO_IOMAP=all and APSTHOME; returns the exit code.
        public int Run(params string[] parameters)
        {
            // Parameters are joined unquoted, so a value containing a space would arrive as two
            // arguments.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + At("program/HydraDownloader.exe") + "\" " + string.Join(" ", parameters));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            info.WorkingDirectory = At("program");
            // MONO_IOMAP=all makes Mono map backslashes and letter case in file paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Removing the inherited value matters because DownloadRulesTests sets APSTHOME in the
            // test process itself.
            info.EnvironmentVariables.Remove("APSTHOME");
            if (SetsApsthome)
            {
                info.EnvironmentVariables["APSTHOME"] = Root;
            }
            using (Process process = Process.Start(info))
            {
                ProcessId = process.Id;
                // Both pipes are read while the child runs, so a full pipe cannot stall it; Output
                // holds stdout first, then stderr.
                var output = process.StandardOutput.ReadToEndAsync();
                var errors = process.StandardError.ReadToEndAsync();
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                }
                process.WaitForExit();
                Output = output.Result + errors.Result;
                return process.ExitCode;
            }
        }

        // Checks in with clientFile against the stand-in server started on data/, downloading to dl/.
        public int CheckIn(string clientFile)
        {
            return Run("clientfile=" + At(clientFile), "url=" + StartServer(), Caller, "downloadto=" + At("dl"));
        }

        public void Dispose()
        {
            if (server != null && !server.HasExited)
            {
                server.Kill();
            }
            Directory.Delete(Root, true);
        }
    }
}
