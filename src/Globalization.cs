using System.Diagnostics;
using System;


namespace HydraDownloader
{
    class Globalization
	{
		#region const value
		//server is busy
		public const string ServerBusy = "100";
		//download success
		public const string DownLoadSuccess = "11";
		//no update
		public const string DownLoadNoUpdate = "12";
		//time out
		public const string DownLoadTimeOut = "10";

		public const string DownLoadFail = "0";

		//const for return value
		public const int FUNCTION_SUCCESS = 0;

		public const int FUNCTION_ERROR = 1;

		public const int Update_Success = 0;
        
		public const int Update_NoUpdate = 100; 

		public static string serverSyncStatusJson = string.Empty;


		public static string CurrentDownloadDirectoy =Globalization.currentPath + "\\DownloadTemp";

		//define the config.ini section
		public static string InI_Section = "Serverconfig";

        //define the config.ini key
        public static string InI_key1 = "CheckinURL";

        //define the config.ini FileLocation
        public static string InI_key2 = "filelocation";

		public static string InI_key3 = "progressJson";









		#endregion
		#region variable
		public static string CheckInURL = string.Empty;

        public static string syncAddrStr = "syncAddr";
		
		public static string CerPath = string.Empty;

		public static string CurrentVersion = string.Empty;
		//current path
		public static string currentPath = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);

        //表示dll文件存放路径
        public static string JsondllPath = currentPath + "\\Newtonsoft.Json.dll";

		//config.ini file location
		public static string ClientStatus = string.Empty;

		//config.ini file location
		public static string Serverconfig = currentPath + "\\serverconfig.ini";

		//process id
		public static Process parentProcess = null;

        //send checkinurl
        public static string url = null;
        
		//log file for output trace, default bsfilter.log
		public static TextWriterTraceListener logfile = null;

		//server response file path
		public static string SyncStatusJson = currentPath + "\\serverSyncStatus.json";

		//sever message flag,false means don't has update , true means has update
		public static bool bHasUpdate = false;

		public static string LogLocation = currentPath + "\\Helper_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".log";

		public static string updateIni = currentPath + "\\updateProgress.ini";
		
		#endregion

		#region Structure

        public struct FileList
		{
			public string checksum { get; set; }
			public string readableid { get; set; }
			public string url { get; set; }
			public long size { get; set; }
            public Boolean disabled { get; set; }
		};
        #endregion

    }
}
