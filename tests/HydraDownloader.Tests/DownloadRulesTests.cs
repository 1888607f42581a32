/*
 * Calls DownloadHandler inside the test process with hand-written answers instead of running the
 * exe. The handler reads static Globalization fields and the APSTHOME variable. These stay set for
 * later tests in the same process, so each test first sets the ones it needs.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Xunit;

namespace HydraDownloader.Tests
{
    // Answers the stand-in server never gives, and an answer that cannot be moved, handed to DownloadHandler in-process.
    public class DownloadRulesTests
    {
        static bool DownloadAll(Sandbox sandbox, string answer)
        {
            Environment.SetEnvironmentVariable("APSTHOME", sandbox.Root);
            Globalization.CurrentDownloadDirectoy = sandbox.At("dl");
            // Reset so that an update flagged by an earlier call cannot satisfy the check in
            // SkipsADisabledPhonedllOrDriver.
            Globalization.bHasUpdate = false;
            return new DownloadHandler().download_all(JObject.Parse(answer));
        }

        [Fact]
        public void RefusesAnEntryWithoutChecksumUrlOrReadableid()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string checksum = Sandbox.MD5Hex(sandbox.Write("data/phonedll/a.dll", Sandbox.Bytes(1000, 1)));
                string url = sandbox.StartServer() + "files/phonedll/a.dll";
                // Json.NET accepts these single quotes. The first entry lacks checksum and
                // readableid, the second lacks url and readableid, and the third lacks only
                // readableid.
                string[] answers =
                {
                    "{'framework':{'filelist':[{'url':'" + url + "','size':1000}]}}",
                    "{'framework':{'filelist':[{'checksum':'" + checksum + "','size':1000}]}}",
                    "{'phonedll':{'filelist':[{'url':'" + url + "','checksum':'" + checksum + "','size':1000}]}}",
                };
                foreach (string answer in answers)
                {
                    // The answer text is the failure message, so it names the answer that was
                    // accepted.
                    Assert.False(DownloadAll(sandbox, answer), answer);
                }
                // No dl folder may be created for any refused entry.
                Assert.Empty(Directory.GetFileSystemEntries(sandbox.Root, "dl*"));
            }
        }

        [Fact]
        public void SkipsADisabledPhonedllOrDriver()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string checksum = Sandbox.MD5Hex(sandbox.Write("data/phonedll/a.dll", Sandbox.Bytes(1000, 1)));
                string entry = "{'readableid':'a.dll','url':'" + sandbox.StartServer() + "files/phonedll/a.dll','checksum':'" + checksum + "','size':1000,'disabled':true}";

                // Both entries are disabled, so download_all succeeds and flags an update without
                // fetching anything.
                Assert.True(DownloadAll(sandbox, "{'phonedll':{'filelist':[" + entry + "]},'driver':{'filelist':[" + entry + "]}}"));
                Assert.True(Globalization.bHasUpdate);
                Assert.Empty(Directory.GetFileSystemEntries(sandbox.Root, "dl*"));
            }
        }

        [Fact]
        public void KeepsSyncStatusWhenTheAnswerCannotBeMoved()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Globalization.serverSyncStatusJson = sandbox.At("serverSyncStatus.json");
                Globalization.SyncStatusJson = sandbox.At("SyncStatus.json");
                File.WriteAllText(Globalization.SyncStatusJson, "{}");

                // serverSyncStatus.json was never written, so the move fails and SyncStatus.json
                // must keep its content.
                Assert.False(new DownloadHandler().DoingResultJson());
                Assert.Equal("{}", File.ReadAllText(Globalization.SyncStatusJson));
            }
        }
    }
}
