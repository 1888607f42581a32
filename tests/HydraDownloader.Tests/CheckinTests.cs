using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace HydraDownloader.Tests
{
    // Check-in against the stand-in server and the download of what it answers, run as the README does.
    public class CheckinTests
    {
        [Fact]
        public void ChecksInAndDownloadsEverySection()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                byte[] framework = sandbox.Write("data/framework/fw.bin", Sandbox.Bytes(300000, 1));
                byte[] driver = sandbox.Write("data/driver/drv.cab", Sandbox.Bytes(5000, 2));
                // The client status lists only driver, with no files, so the server offers fw.bin
                // under framework and drv.cab under driver.
                sandbox.WriteClientStatus("status.json", "driver");

                Assert.Equal(0, sandbox.CheckIn("status.json"));
                Assert.Equal(framework, File.ReadAllBytes(sandbox.At("dl/framework/fw.bin")));
                Assert.Equal(driver, File.ReadAllBytes(sandbox.At("dl/driver/drv.cab")));
                // The answer should end up in program/SyncStatus.json beside the exe, with no
                // serverSyncStatus.json left behind, while the status line goes to
                // FDAutoUpdate.ini under APSTHOME.
                Assert.Contains("\"drv.cab\"", File.ReadAllText(sandbox.At("program/SyncStatus.json")));
                Assert.False(File.Exists(sandbox.At("program/serverSyncStatus.json")));
                Assert.Matches(new Regex(@"\[config\]\s*status=12"), sandbox.Status);
            }
        }

        [Fact]
        public void WritesAndPostsTheDefaultClientStatus()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // new.json does not exist and data/ has no section folders, so the program writes
                // a default status, posts it and gets an answer with no sections, hence 100.
                Assert.Equal(100, sandbox.CheckIn("new.json"));
                string written = File.ReadAllText(sandbox.At("new.json"));
                Assert.Contains("\"phonetips\"", written);
                // The posted text must equal the written file; carriage returns are dropped so the
                // check holds with either line ending.
                Assert.Contains("starting send the data: " + written.TrimEnd(), sandbox.Output.Replace("\r", ""));
            }
        }

        [Fact]
        public void ReportsNoUpdateWhenEveryFileIsListed()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Write("data/phonedll/a.dll", Sandbox.Bytes(1000, 1));
                sandbox.Write("data/phonedll/b.dll", Sandbox.Bytes(2000, 2));
                sandbox.WriteClientStatus("status.json", "phonedll", "a.dll", "b.dll");

                Assert.Equal(100, sandbox.CheckIn("status.json"));
                Assert.Contains("status=100", sandbox.Status);
                // GetFiles throws on a missing folder, so this also needs the program to have
                // created dl/ even with nothing to download.
                Assert.Empty(Directory.GetFiles(sandbox.At("dl"), "*", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void ReadsTheCheckinUrlFromServerconfig()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Write("data/prl/prl.bin", Sandbox.Bytes(100, 1));
                string url = sandbox.StartServer();
                // The same key under [other] holds a wrong value, so the output check below shows
                // that the key under [Information] was read, despite its lower case and the spaces
                // around '='.
                string config = "[other]\nCheckin_Server=wrong\n[Information]\ncheckin_server = " + url + "\n";
                string[] parameters = { "clientfile=" + sandbox.At("status.json"), Sandbox.Caller, "downloadto=" + sandbox.At("dl") };

                File.WriteAllText(sandbox.At("program/serverconfig.ini"), config);
                Assert.Equal(0, sandbox.Run(parameters));
                Assert.Contains("Get download list from " + url, sandbox.Output);

                File.Move(sandbox.At("program/serverconfig.ini"), sandbox.At("elsewhere.ini"));
                // Removing the download means the file's return below proves that the second run
                // reached the server through the serverconfig= path.
                File.Delete(sandbox.At("dl/prl/prl.bin"));
                Assert.Equal(0, sandbox.Run(parameters[0], parameters[1], parameters[2], "serverconfig=" + sandbox.At("elsewhere.ini")));
                Assert.True(File.Exists(sandbox.At("dl/prl/prl.bin")));

                Assert.Equal(1, sandbox.Run(parameters));
                Assert.Contains("Can't find the serverconfig.ini", sandbox.Output);
                Assert.Contains("status=0", sandbox.Status);
            }
        }

        [Fact]
        public void AppendsTheLogToAFileOrTheConsole()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                File.WriteAllText(sandbox.At("run.log"), "earlier run\n");
                sandbox.Run("clientfile=" + sandbox.At("status.json"), Sandbox.Caller, "log=" + sandbox.At("run.log"));
                string log = File.ReadAllText(sandbox.At("run.log"));
                Assert.StartsWith("earlier run\n", log);
                // No server or serverconfig.ini is set up, so the run fails, and the earlier log
                // text must stay ahead of the new lines.
                Assert.Contains("End with download fail", log);

                sandbox.Run("clientfile=" + sandbox.At("status.json"), Sandbox.Caller, "log=printf");
                // Output holds only this second run, and its console log shows the failure line
                // twice.
                Assert.Equal(2, Regex.Matches(sandbox.Output, "End with download fail").Count);
            }
        }

        [Fact]
        public void FetchesAWrongLocalFileAgainAndKeepsARightOne()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                byte[] wrong = sandbox.Write("data/driver/wrong.cab", Sandbox.Bytes(4000, 1));
                byte[] right = sandbox.Write("data/driver/right.cab", Sandbox.Bytes(4000, 2));
                // Neither file is listed in the client status, so both are offered; the local
                // wrong.cab has other bytes, and right.cab has the same ones.
                sandbox.Write("dl/driver/wrong.cab", Sandbox.Bytes(4000, 3));
                sandbox.Write("dl/driver/right.cab", right);

                Assert.Equal(0, sandbox.CheckIn("status.json"));
                Assert.Equal(wrong, File.ReadAllBytes(sandbox.At("dl/driver/wrong.cab")));
                Assert.Single(Regex.Matches(sandbox.Output, "Local file is incorrect with authentication, redownload"));
                Assert.Single(Regex.Matches(sandbox.Output, "No need to download because already downloaded"));
            }
        }

        [Fact]
        public void ResumesAPartialDownload()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                byte[] firmware = sandbox.Write("data/firmware/fw.img", Sandbox.Bytes(50000, 1));
                byte[] part = new byte[20000];
                System.Array.Copy(firmware, part, part.Length);
                // The .tmp holds the first 20000 of 50000 bytes, so the download should ask for
                // the rest from byte 20000, which the server answers with 206.
                sandbox.Write("dl/firmware/fw.img.tmp", part);

                Assert.Equal(0, sandbox.CheckIn("status.json"));
                Assert.Contains("size 20000", sandbox.Output);
                Assert.Equal(firmware, File.ReadAllBytes(sandbox.At("dl/firmware/fw.img")));
            }
        }

        [Fact]
        public void FailsOnAWrongSizeOrChecksumAndRemovesTheTmp()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Write("data/phonetips/md5.bin", Sandbox.Bytes(10000, 1));
                sandbox.Write("data/phonetips/size.bin", Sandbox.Bytes(10000, 2));
                // resumed with foreign bytes: the MD5 differs; longer than the file: the size differs
                sandbox.Write("dl/phonetips/md5.bin.tmp", Sandbox.Bytes(5000, 3));
                sandbox.Write("dl/phonetips/size.bin.tmp", Sandbox.Bytes(12000, 4));

                Assert.Equal(1, sandbox.CheckIn("status.json"));
                Assert.Contains("status=0", sandbox.Status);
                Assert.Contains("!!checkMD5 fail", sandbox.Output);
                Assert.Contains("!!calculate size is different", sandbox.Output);
                Assert.Empty(Directory.GetFiles(sandbox.At("dl/phonetips")));
            }
        }

        [Fact]
        public void CountsADeletelistAloneAsAnUpdate()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Directory.CreateDirectory(sandbox.At("data/driver"));
                // removed.cab is not in data/driver, so it is listed with checksum "0", and the
                // server returns it in deletelist with an empty filelist.
                sandbox.WriteClientStatus("status.json", "driver", "removed.cab");

                Assert.Equal(0, sandbox.CheckIn("status.json"));
                Assert.Contains("There is delete item need to handle", sandbox.Output);
                Assert.Contains("status=12", sandbox.Status);
            }
        }
    }
}
