/*
 * Shares constants and mutable static settings across the downloader: status strings for the
 * result file, function return codes and process exit codes, plus URLs and paths filled in at
 * startup.
 */
using System.Diagnostics;
using System;


namespace HydraDownloader
{
    static partial class Globalization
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
        
		/// <summary>
		/// Main exits with this code when the run succeeds without any update.
		/// </summary>
		public const int Update_NoUpdate = 100; 









		#endregion
		#region variable
		public static string CheckInURL = string.Empty;

        public static string syncAddrStr = "syncAddr";
		
		public static string CerPath = string.Empty;

		public static string CurrentVersion = string.Empty;
		#endregion


    }
}
