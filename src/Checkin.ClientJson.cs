/*
 * Writes a fresh client status skeleton to the file named by Globalization.ClientStatus,
 * overwriting any earlier content. Under sync.status it creates one section for each of the six
 * names in Globalization.supportedPackages, and each section holds an empty filelist. The
 * framework section also gets an empty version string, and phonedll, driver, prl and phonetips
 * also get an empty deletelist. Failures are logged and swallowed, so callers cannot tell whether
 * the file was written.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using Microsoft.CSharp.RuntimeBinder;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace HydraDownloader
{
    partial class Checkin
    {
        private void Create_Client_Json()
        {
            try{
            // Resulting shape, abbreviated: {"client":{},
            // "sync":{"status":{"framework":{"version":"","filelist":[]},
            // "phonedll":{"filelist":[],"deletelist":[]}, ..., "firmware":{"filelist":[]}}}}.
            JObject clients = new JObject(
                                new JProperty("client", new JObject()),
                                new JProperty("sync",
                                    new JObject(
                                        new JProperty("status",
                                            new JObject(
                                                new JProperty("framework", new JObject(
                                                    new JProperty("version", ""),
                                                            new JProperty("filelist", new JArray())
                                                            )),
                                                new JProperty("phonedll", new JObject(
                                                    new JProperty("filelist", new JArray()),
                                                    new JProperty("deletelist", new JArray()))),
                                                new JProperty("driver", new JObject(
                                                    new JProperty("filelist", new JArray()),
                                                    new JProperty("deletelist", new JArray()))),
                                                new JProperty("prl", new JObject(
                                                    new JProperty("filelist", new JArray()),
                                                    new JProperty("deletelist", new JArray()))),
                                                new JProperty("phonetips", new JObject(
                                                    new JProperty("filelist", new JArray()),
                                                    new JProperty("deletelist", new JArray()))),
                                                new JProperty("firmware", new JObject(
                                                    new JProperty("filelist", new JArray()))
                                                    ))))));

            // Passing false truncates the file instead of appending, so a second call leaves one
            // JSON object rather than two concatenated ones.
            using (StreamWriter file = new StreamWriter(Globalization.ClientStatus, false))
            {
                file.WriteLine(clients.ToString());
                file.Close();
            }
            }catch(Exception e)
            {
                LogRecord.LogRec("Create_Client_Json failed with " + e);
            }
        }
    }
}
