/*
 * Runs one update check as a command-line process: parses switches into Globalization, starts a
 * thread that watches the launching process, posts the client status to the check-in server and
 * downloads what the reply lists. The check-in URL comes from -url or, failing that, from the INI
 * file named by Globalization.Serverconfig. Every ending writes a status string to the updateIni
 * file, closes the log and calls Environment.Exit with its own code, so callers can read both.
 */
using System;
using System.Linq;
using System.Configuration.Install;
using System.Collections;//hashtable
using System.Diagnostics;//diagnostics for debugger & logger & trace
using System.Reflection;//used for get the version of the executable
using System.Threading;
using System.IO;
using System.Management;

namespace HydraDownloader
{
	partial class Program
	{
		/// <summary>
		/// InstallContext collects switches such as -log=path or /log=path into a case-insensitive
		/// Parameters dictionary; no switches at all, or -help, prints usage and returns false, so
		/// Main exits with FUNCTION_ERROR.
		/// </summary>
		static bool checkParameter(string[] args)
		{
			InstallContext parms = new InstallContext(null, args);

			if (parms.Parameters.ContainsKey("help") || parms.Parameters.Count == 0)
			{
				usage();
				return false;
			}

			//1:debug
			if (parms.Parameters.ContainsKey("debug"))
			{
				// Blocks on a key press so a debugger can be attached before anything else runs.
				Console.WriteLine("Wait for debugger, press any key to continue...");
				Console.ReadKey();
			}

			//2:log file
			if (parms.Parameters.ContainsKey("log"))
			{
				// "OutputDebugString" keeps only the default listener and "printf" adds console
				// tracing; any other value is treated as a log file path.
				string logfilepath = parms.Parameters["log"];

				// Remove the default tracelistener(OutputDebugString).
				if (0 == string.Compare("OutputDebugString", logfilepath, true))
				{
					// we use outputdebugstring by default. so, do nothing here.
				}
				// Console is a special log file,
				else if (0 == string.Compare("printf", logfilepath, true))
				{
					Trace.Listeners.Add(new ConsoleTraceListener());
				}
				else
				{
					try
					{
						//delete the logfile if the size of which is larger than 50MB 
						if (File.Exists(logfilepath))
						{
							FileInfo fi = new System.IO.FileInfo(logfilepath);
							long size = fi.Length;
							if (size > 52428800)
							{
								File.Delete(logfilepath);
							}
						}
						
						// The writer opens in append mode and is kept in Globalization.logfile so
						// logFileClose can flush and close it; if opening fails, the error is
						// dropped and logging goes on without a file.
						StreamWriter streamWriter = new StreamWriter(logfilepath, true);
						Globalization.logfile = new TextWriterTraceListener(streamWriter);
						Trace.Listeners.Add(Globalization.logfile);
					}
					catch (Exception)
					{

					}
				}
			

			}
            // clientFile is the only required switch; without it the run stops before any network
            // activity.
            if (parms.Parameters.ContainsKey("clientFile"))
            {
                Globalization.ClientStatus = parms.Parameters["clientFile"];
                
				LogRecord.LogRec(getVersionAndTime("Start"));

            }
            else
            {
                LogRecord.LogRec("Must input correct clientStatus file full path");
				usage();
				return false;
			}




			//4:parentProcess= process who launches this program, this process should has exited when program starts running
			int nppid;
			if (parms.Parameters.ContainsKey("ppid"))
			{
				// A non-numeric ppid makes int.Parse throw, and an id with no running process
				// makes GetProcessById throw; neither is caught here, so Main's catch reports the
				// failure.
				nppid = int.Parse(parms.Parameters["ppid"]);
				Globalization.parentProcess = Process.GetProcessById(nppid);
			}
			else
			{
				//get the id of parent id
				ObjectQuery query = new ObjectQuery(
				string.Format("Select ProcessId, ParentProcessId from Win32_Process Where ProcessId={0}",
						Process.GetCurrentProcess().Id));
				ManagementObjectSearcher search = new ManagementObjectSearcher(query);
				ManagementObjectCollection info = search.Get();

				foreach (ManagementObject mo in info)
				{
					LogRecord.LogRec(string.Format("Process ID={0}, Parent ID={1}", mo["ProcessId"], mo["ParentProcessId"]));
					nppid = int.Parse(mo["ParentProcessId"].ToString());
					Globalization.parentProcess = Process.GetProcessById(nppid);
				}
			}

			//5 downloadTo=file folder to store download file
			if (parms.Parameters.ContainsKey("downloadTo"))
			{
				Globalization.CurrentDownloadDirectoy = parms.Parameters["downloadTo"];
			}
			else
			{
				LogRecord.LogRec("HydraDownloader use default DownloadTemp folder");
			}

            //6 serverconfig=server config file path
            if (parms.Parameters.ContainsKey("serverconfig"))
            {
                Globalization.Serverconfig = parms.Parameters["serverconfig"];
            }
            else
            {		
                LogRecord.LogRec("HydraDownloader use default serverconfig.ini");
            }

			// A url switch takes precedence: Main uses it instead of reading the check-in server
			// from the INI file.
			if (parms.Parameters.ContainsKey("url"))
			{
				Globalization.url = parms.Parameters["url"];

			}
			return true;
		}

		/// <summary>
		/// Polls every 200 ms and, once the watched process exits, records a failed result and ends
		/// this whole process with code 2, even in the middle of a download.
		/// </summary>
		static void monitorParentProcess(Object obj)
		{
			//wait for parent process exit.
			try
			{
				Process parentProcess = (Process)obj;
				while (!parentProcess.HasExited)
				{
					Thread.Sleep(200);
				}
				writeResultINI(Globalization.DownLoadFail);
				logFileClose("parent process exit");
				System.Environment.Exit(2);
			}
			catch (Exception)
			{
				
			}
		}
		/// <summary>
		/// Parameters must be parsed before the watcher thread starts, since the thread receives
		/// Globalization.parentProcess. callhydraSetting runs after the download whether it failed
		/// or not.
		/// </summary>
		static void Main(string[] args)
		{
		
			bool bUpdateFailed = false;
			try
			{
				//This line is written for exception purpose 
				AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

				if (!checkParameter(args))
				{
					System.Environment.Exit(Globalization.FUNCTION_ERROR);
				}
				Process parentProcess = Globalization.parentProcess;

				Thread checkparentthread = new System.Threading.Thread(new ParameterizedThreadStart(monitorParentProcess));
				checkparentthread.Start(parentProcess);
                
                // ExtraDLL runs only when no file exists at JsondllPath, and always before
                // Download is first called.
                if (!File.Exists(Globalization.JsondllPath))
                {
                    ExtraDLL();
                }

				// Download returns true on failure, so bUpdateFailed takes its result directly.
				if (!string.IsNullOrEmpty(Globalization.url))
				{
					bUpdateFailed = Download(Globalization.url);
				}
                else
                {
                    if (File.Exists(Globalization.Serverconfig))
                    {
                        LogRecord.LogRec("Find the serverconfig.ini within " + Globalization.Serverconfig);

                        IniFile MyIni = new IniFile(Globalization.Serverconfig);
			
						string checkinServer = MyIni.IniReadValue(Globalization.InI_Section, Globalization.InI_CheckinServer);

                        bUpdateFailed = Download(checkinServer);

                    }
                    else
                    {
                        LogRecord.LogRec("Can't find the serverconfig.ini within " + Globalization.Serverconfig);
                        bUpdateFailed = true;
                    }
					
                }
                
                //call hydra company setting anyway, register or not.
                callhydraSetting();
				// Three outcomes. Failure writes DownLoadFail and exits with FUNCTION_ERROR.
				// Success with bHasUpdate writes "12" and exits with Update_Success. Success
				// without any update writes "100" and exits with Update_NoUpdate.
				if (bUpdateFailed)
				{

					writeResultINI(Globalization.DownLoadFail);
					logFileClose("End with download fail");
					System.Environment.Exit(Globalization.FUNCTION_ERROR);
				}
				else
				{
					if (Globalization.bHasUpdate)
					{
						writeResultINI("12");
						logFileClose("End with success");
						System.Environment.Exit(Globalization.Update_Success);
					}
					else
					{
						writeResultINI("100");
						logFileClose("End with No update");
						System.Environment.Exit(Globalization.Update_NoUpdate);
					}
				
				}


			}
			catch (Exception e)
			{
				// Exceptions thrown outside Download, for example by checkParameter, end here with
				// the failure status and exit code.
				writeResultINI(Globalization.DownLoadFail);

                LogRecord.LogRec(e.ToString());
				logFileClose("End with Exception");
				System.Environment.Exit(Globalization.FUNCTION_ERROR);
			}
			

		}
        /// <summary>
        /// Starts the settings executable from Globalization.currentPath, hidden, with -reportonly,
        /// and blocks until it exits; a missing file or a start failure is only logged.
        /// </summary>
        private static void callhydraSetting()
        {
            try
            {
                string settingExePath = Path.Combine(Globalization.currentPath, "HydraCompanySetting.exe");
                Process proc = new Process();
                proc.StartInfo.FileName = settingExePath;
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.Arguments = "-reportonly";
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                proc.Start();
                proc.WaitForExit();
            }
            catch (Exception e)
            {
                LogRecord.LogRec("call hydra companysetting exception "+e.ToString());
            }
            
        }
		/// <summary>
		/// Stores result as status under section config of the updateIni file; errors are logged,
		/// not thrown, so every exit path still reaches logFileClose.
		/// </summary>
		private static void writeResultINI(string result)
		{
			try
			{
				IniFile MyIni = new IniFile(Globalization.updateIni);
				MyIni.IniWriteValue("config", "status", result);
			}
			catch (Exception e)
			{

				LogRecord.LogRec(string.Format("write result  {0} fail {1}", result,e));
				
			}

		}
		/// <summary>
		/// Logs a closing line with time and version, then flushes and closes the file listener
		/// when -log named a file; it is called just before each exit.
		/// </summary>
		private static void logFileClose(string strTemp)
		{
			LogRecord.LogRec(getVersionAndTime(strTemp));
			LogRecord.LogRec("***********************************************************************************************\n");
			if (Globalization.logfile != null)
			{
				Globalization.logfile.Flush();
				Globalization.logfile.Close();
			}
		}



		/// <summary>
		/// Returns true when anything failed. The reply is saved to serverSyncStatusJson before
		/// parsing, because AnalysingJson reads it back from that file and DoingResultJson later
		/// moves that same file. The download folder is created if missing.
		/// </summary>
		private static bool Download(string checkinServer)
		{
		
			bool bDownloadFailed = false;
			try
			{
				
				if (!String.IsNullOrEmpty(checkinServer))
				{
					LogRecord.LogRec("Get download list from " + checkinServer);
					Checkin CheckIn = new Checkin();
					String SERVER_RESPONSE_JSON = CheckIn.CheckInExecution(checkinServer);
					if (String.IsNullOrEmpty(SERVER_RESPONSE_JSON))
					{
					
						LogRecord.LogRec("Server did not respond.");
						// Thrown so that the catch below turns an empty or failed check-in into a
						// failure result.
						throw new Exception("Server did not respond");

					}
				
					LogRecord.LogRec("Get server response successfully");
					//delete serverSyncStatus.json if already existed
					if (File.Exists(Globalization.serverSyncStatusJson))
					{
						File.Delete(Globalization.serverSyncStatusJson);
						LogRecord.LogRec("delete old serverSyncStatus.json");
					}
					//再create新文件
					using (StreamWriter outputFile = new StreamWriter(Globalization.serverSyncStatusJson))
					{

						outputFile.WriteLine(SERVER_RESPONSE_JSON);
						LogRecord.LogRec("save new serverSyncStatus.json");
					}
					AnalysingJson AnalyseJson = new AnalysingJson();
					Newtonsoft.Json.Linq.JObject Download_dictionary = AnalyseJson.ParseJson(Globalization.serverSyncStatusJson);
					if (!Directory.Exists(Globalization.CurrentDownloadDirectoy))
					{
						LogRecord.LogRec("directory is not exist"+ Globalization.CurrentDownloadDirectoy);
						Directory.CreateDirectory(Globalization.CurrentDownloadDirectoy);
					}
					DownloadHandler DownloadFile = new DownloadHandler();

					//if anything downloaded fail, return false
					bool bDownload_result = DownloadFile.download_all(Download_dictionary);
					if (!bDownload_result)
					{
						bDownloadFailed = true;

					}
					//else, do nothing and leave the as-is content in result files.
					if (!bDownloadFailed)
					{
						if (Globalization.bHasUpdate)
                        {
                            bool bJson = DownloadFile.DoingResultJson();
                            if (!bJson)
                            {
                                bDownloadFailed = true;
                            }
                            else
                            {
                                LogRecord.LogRec("All files are downloaded successfully");
                            }

						}
                        else
                        {
                            LogRecord.LogRec("There is no update");
                        }
					}
						
					
				}
				else
				{
						LogRecord.LogRec("Can't find checkin server");
						bDownloadFailed = true;
				}
			}
			catch (Exception e)
			{
				bDownloadFailed = true;
				LogRecord.LogRec("Exception happen when download function "+e.ToString());
			}
			return bDownloadFailed;
		}
		


		/// <summary>
		/// Formats as "&lt;str&gt; on yyyy/MM/dd  HH:mm:ss version is: &lt;assembly version&gt;",
		/// with two spaces between date and time.
		/// </summary>
		private static string getVersionAndTime(string str)
		{
			string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			return string.Format("{0} on {1} version is: {2}", str, DateTime.Now.ToString("yyyy/MM/dd  HH:mm:ss"), version);
		}
		/// <summary>
		/// Handles exceptions that escape any thread: records failure, closes the log and exits
		/// with 10000.
		/// </summary>
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                writeResultINI(Globalization.DownLoadFail);
                Trace.WriteLine("Unknown Exception happen\n");
            }
            catch (Exception)
            {
            }

            logFileClose("End with Unknown Exception");
            Environment.Exit(10000);
			
        }

		#region manuls
		/// <summary>
		/// Bracketed switches are optional, while checkParameter requires -clientFile.
		/// </summary>
		private static void usage()
		{
			Console.WriteLine("HydraDownloader.exe:");
			Console.WriteLine("-[debug]");
			Console.WriteLine("-[help], show help information");
			Console.WriteLine("-[log]=<\"file full path\">, re-direct log to the target.");
            Console.WriteLine("-clientFile=<\"file full path\">,clientStatus.json full path");
			Console.WriteLine("-[downloadTo]=<\"folder full path\">,specify downloadTemp folder");
			Console.WriteLine("-[ppid]=<processid>, caller process id");
			Console.WriteLine("-[serverconfig]=<\"file full path\">, the full path of config.ini");
			Console.WriteLine("-[url]=<check in server url>, check in server url");

		}
		#endregion
	}


}
