// Stand-in for the check-in server, the maker's backend, which can't be had here.
// Started as: mono CheckinServer.exe <port> <data folder>; it listens on 127.0.0.1 only.
// Each folder in the data folder is a section (framework, driver, phonedll, ...), each file in it a package.
//   POST <base>update/      reads the posted client status and answers, for each section folder, the
//                           files the status does not list with the same checksum (filelist) and the
//                           readableids the status lists that the folder no longer has (deletelist).
//   GET  <base>files/<section>/<file>   serves the file, from the byte a "Range: bytes=N-" header names with 206.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CheckinServer
{
    class Program
    {
        static string dataFolder;

        static void Main(string[] args)
        {
            dataFolder = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("[CheckinServer] listening on http://127.0.0.1:{0}/ with {1}", args[0], dataFolder);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.WriteLine("[CheckinServer] " + e);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            Console.WriteLine("[CheckinServer] {0} {1} {2}", request.HttpMethod, path, request.Headers["Range"]);
            int files = path.IndexOf("/files/");
            if (request.HttpMethod == "POST" && path.EndsWith("/update/"))
            {
                string baseUrl = request.Url.GetLeftPart(UriPartial.Path);
                baseUrl = baseUrl.Substring(0, baseUrl.Length - "update/".Length);
                JObject status;
                using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                {
                    status = JObject.Parse(reader.ReadToEnd());
                }
                byte[] answer = Encoding.UTF8.GetBytes(Answer(status, baseUrl).ToString());
                response.ContentType = "application/json";
                response.ContentLength64 = answer.Length;
                response.OutputStream.Write(answer, 0, answer.Length);
            }
            else if (request.HttpMethod == "GET" && files >= 0)
            {
                string[] parts = path.Substring(files + "/files/".Length).Split('/');
                string file = parts.Length == 2 ? Path.Combine(dataFolder, Uri.UnescapeDataString(parts[0]), Uri.UnescapeDataString(parts[1])) : null;
                if (file == null || !File.Exists(file))
                {
                    response.StatusCode = 404;
                    return;
                }
                Serve(file, request.Headers["Range"], response);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        static JObject Answer(JObject status, string baseUrl)
        {
            JObject answer = new JObject();
            foreach (string sectionFolder in Directory.GetDirectories(dataFolder).OrderBy(d => d))
            {
                string section = Path.GetFileName(sectionFolder);
                JToken[] listed = (status.SelectToken("sync.status." + section + ".filelist") ?? new JArray()).ToArray();
                JArray filelist = new JArray();
                foreach (string file in Directory.GetFiles(sectionFolder).OrderBy(f => f))
                {
                    string name = Path.GetFileName(file);
                    string checksum = MD5Hex(file);
                    if (listed.Any(item => (string)item["readableid"] == name && (string)item["checksum"] == checksum))
                    {
                        continue;
                    }
                    filelist.Add(new JObject(
                        new JProperty("readableid", name),
                        new JProperty("url", baseUrl + "files/" + Uri.EscapeDataString(section) + "/" + Uri.EscapeDataString(name)),
                        new JProperty("checksum", checksum),
                        new JProperty("size", new FileInfo(file).Length),
                        new JProperty("disabled", false)));
                }
                JArray deletelist = new JArray(listed
                    .Select(item => (string)item["readableid"])
                    .Where(name => !string.IsNullOrEmpty(name) && !File.Exists(Path.Combine(sectionFolder, name))));
                answer.Add(section, new JObject(new JProperty("filelist", filelist), new JProperty("deletelist", deletelist)));
            }
            return answer;
        }

        static void Serve(string file, string range, HttpListenerResponse response)
        {
            using (FileStream stream = File.OpenRead(file))
            {
                long start = 0;
                if (range != null && range.StartsWith("bytes="))
                {
                    start = long.Parse(range.Substring("bytes=".Length).Split('-')[0]);
                    if (start >= stream.Length)
                    {
                        response.StatusCode = 416;
                        return;
                    }
                    response.StatusCode = 206;
                    response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", start, stream.Length - 1, stream.Length));
                }
                stream.Seek(start, SeekOrigin.Begin);
                response.ContentLength64 = stream.Length - start;
                stream.CopyTo(response.OutputStream);
            }
        }

        static string MD5Hex(string file)
        {
            using (FileStream stream = File.OpenRead(file))
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty);
            }
        }
    }
}
