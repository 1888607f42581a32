using System;
using System.IO;
using System.Diagnostics;

namespace HydraDownloader
{
    /// <summary>
    /// This is a global variable storage for cross Class parameter pass NOTE:
    /// </summary>
    static partial class Globalization
    {
        /// <summary>
        /// static string CurrentDirectoy
        /// get;set
        /// USAGE:
        /// set: Globalization.Env_Current_Directory = value;
        /// get: String.Format("{0}\\DownloadTemp", Globalization.Env_Current_Directory);
        /// </summary>
        private static string CurrentDirectoy;

        /// <summary>
        /// static string CurrentDownloadDirectoy
        /// get;
        /// set
        /// USAGE:
        /// set: Globalization.CurrentDownloadDirectoy = value;
        /// get: Globalization.CurrentDownloadDirectoy
        /// </summary>
        private static string _CurrentDownloadDirectoy;

        /// <summary>
        /// static string logLocation
        /// get;
        /// set
        /// USAGE:
        /// set: Globalization.LogLocation = value;
        /// get: Globalization.LogLocation
        /// </summary>
        private static string _logLocation;

        /// <summary>
        /// static string SyncStatus
        /// get;
        /// set;
        /// USAGE:
        /// set: Globalization.SyncStatusJson = value;
        /// get: Globalization.SyncStatusJson
        /// </summary>
        private static string _SyncStatus;

        /// <summary>
        /// static string serverSyncStatus
        /// get;
        /// set;
        /// USAGE:
        /// set: Globalization.serverSyncStatusJson = value;
        /// get: Globalization.serverSyncStatusJson
        /// </summary>
        private static string _serverSyncStatus;

        /// <summary>
        /// static string serverconfig
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _serverconfig;

        /// <summary>
        /// static string jsdllpath
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string JsondllPath;

        /// <summary>
        /// static string WebExceptionCatch
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _WebExceptionCatch;

        /// <summary>
        /// static string _InI_Section
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _InI_Section;

        /// <summary>
        /// static string _InI_CheckinServer
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _InI_CheckinServer;

        /// <summary>
        /// static string _InI_DownloadServer
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _InI_DownloadServer;

        /// <summary>
        /// static string _InI_DownloadFileSize
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _InI_DownloadFileSize;

        /// <summary>
        /// static string ClientStatus
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        private static string _ClientStatus;


        public static string[] supportedPackages = { "framework", "firmware", "driver", "phonedll", "prl", "phonetips" };


        /// <summary>
        /// static string failedRecord
        /// get;
        /// set;
        /// USAGE:
        /// record update time
        /// </summary>
        private static string _failedRecord;
        private static string _framework_version_Temp;

        /// <summary>
        /// static string Env_Current_Directory
        /// get;
        /// set
        /// USAGE:
        /// set: Globalization.Env_Current_Directory = value;
        /// get: String.Format("{0}\\DownloadTemp", Globalization.Env_Current_Directory);
        /// </summary>
        public static string Env_Current_Directory
        {
            get { return CurrentDirectoy; }
            set { CurrentDirectoy = value; }
        }

        /// <summary>
        /// static string CurrentDownloadDirectoy
        /// get;
        /// set
        /// USAGE:
        /// set: Globalization.CurrentDownloadDirectoy = value;
        /// get: Globalization.CurrentDownloadDirectoy
        /// </summary>
        public static string CurrentDownloadDirectoy
        {
            get { return _CurrentDownloadDirectoy; }
            set { _CurrentDownloadDirectoy = value; }
        }

        /// <summary>
        /// static string logLocation
        /// get;
        /// set
        /// USAGE:
        /// set: Globalization.LogLocation = value;
        /// get: Globalization.LogLocation
        /// </summary>
        public static string LogLocation
        {
            get { return _logLocation; }
            set { _logLocation = value; }
        }

        /// <summary>
        /// static string SyncStatus
        /// get;
        /// set;
        /// USAGE:
        /// set: Globalization.SyncStatusJson = value;
        /// get: Globalization.SyncStatusJson
        /// </summary>
        public static string SyncStatusJson
        {
            get { return _SyncStatus; }
            set { _SyncStatus = value; }
        }
        /// <summary>
        /// static string serverSyncStatus
        /// get;
        /// set;
        /// USAGE:
        /// set: Globalization.serverSyncStatusJson = value;
        /// get: Globalization.serverSyncStatusJson
        /// </summary>
        public static string serverSyncStatusJson
        {
            get { return _serverSyncStatus; }
            set { _serverSyncStatus = value; }
        }

        /// <summary>
        /// static string Serverconfig
        /// get;
        /// set;
        /// USAGE:
        /// set: na
        /// get: na
        /// </summary>
        public static string Serverconfig
        {
            get { return _serverconfig; }
            set { _serverconfig = value; }
        }

        /// <summary>
        /// static string WebExceptionCatch
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string WebExceptionCatch
        {
            get { return _WebExceptionCatch; }
            set { _WebExceptionCatch = value; }
        }
        /// <summary>
        /// static string InI_Section
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string InI_Section
        {
            get { return _InI_Section; }
            set { _InI_Section = value; }
        }
        /// <summary>
        /// static string InI_CheckinServer
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string InI_CheckinServer
        {
            get { return _InI_CheckinServer; }
            set { _InI_CheckinServer = value; }
        }
        /// <summary>
        /// static string InI_DownloadServer
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string InI_DownloadServer
        {
            get { return _InI_DownloadServer; }
            set { _InI_DownloadServer = value; }
        }
        /// <summary>
        /// static string InI_DownloadFileSize
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string InI_DownloadFileSize
        {
            get { return _InI_DownloadFileSize; }
            set { _InI_DownloadFileSize = value; }
        }
        /// <summary>
        /// static string failedRecord
        /// get;
        /// set;
        /// USAGE:
        /// record update time
        /// </summary>
        public static string failedRecord
        {
            get { return _failedRecord; }
            set { _failedRecord = value; }
        }
        /// <summary>
        /// static string ClientStatus
        /// get;
        /// set;
        /// USAGE:
        /// set: 
        /// get: 
        /// </summary>
        public static string ClientStatus
        {
            get { return _ClientStatus; }
            set { _ClientStatus = value; }
        }

        /// <summary>
        /// stores version for framework package since the update package requires the version information
        /// </summary>
        public static string frameworkVersionTemp
        {
            get { return _framework_version_Temp; }
            set { _framework_version_Temp = value; }
        }

        /// <summary>
        /// obtains temporary local filenames for dowloaded package list
        /// </summary>
        public static string getPkgTempFile(string pkg) 
        {
            return String.Format(Env_Current_Directory + "\\{0}_temp.txt", pkg);
        }

        public struct FileList
        {
            private bool _disabled;
            private string _readableid;
            private string _url;
            private string _checksum;
            private long _size;
            public bool disabled
            {
                get { return _disabled; }
                set { _disabled = value; }
            }
            public string readableid
            {
                get { return _readableid; }
                set { _readableid = value; }
            }
            public string url
            {
                get { return _url; }
                set { _url = value; }
            }
            public string checksum
            {
                get { return _checksum; }
                set { _checksum = value; }
            }
            public long size
            {
                get { return _size; }
                set { _size = value; }
            }
        };

        public struct DeleteList
        {
            private string _readableid;
            public string readableid
            {
                get { return _readableid; }
                set { _readableid = value; }
            }
        };

        //log settings
        public static TextWriterTraceListener logfile = null;
        public static Process parentProcess = null;

        //Update settings
        public static bool bHasUpdate = false;
        public static string url = String.Empty;
        public static string updateIni = Path.Combine(Environment.GetEnvironmentVariable("APSTHOME") ?? AppDomain.CurrentDomain.BaseDirectory, "FDAutoUpdate.ini");


        /// <summary>
        /// USAGE:
        /// set/get: the current path of the HydraDownloader.exe
        /// </summary>
        public static string currentPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Default settings
        /// </summary>
        static Globalization()
        {
            Env_Current_Directory = currentPath;
            CurrentDownloadDirectoy = Env_Current_Directory + "\\DownloadTemp";
            LogLocation = Env_Current_Directory + "\\HydraDownloader_" + DateTime.Now.ToString("yyyy-MM-dd hh-mm") + ".txt";
            SyncStatusJson = Env_Current_Directory + "\\SyncStatus.json";
            serverSyncStatusJson = Env_Current_Directory + "\\serverSyncStatus.json";
            Serverconfig = Env_Current_Directory + "\\serverconfig.ini";
            JsondllPath = Env_Current_Directory + "\\Newtonsoft.Json.dll";
            InI_Section = @"information";
            InI_CheckinServer = @"Checkin_Server";
            InI_DownloadServer = @"Download_Server";
            InI_DownloadFileSize = @"Download_File_Size";
            ClientStatus = Env_Current_Directory + "\\ClientStatus.json";
            failedRecord = Env_Current_Directory + "\\maintain_download.txt";
            frameworkVersionTemp = Env_Current_Directory + "\\version_temp.txt";
        }
    }
}
