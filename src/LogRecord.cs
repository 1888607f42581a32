/*
 * Sends text messages to every Trace listener and to the console, swallowing any failure. The
 * Exception and no-argument overloads instead append to the file at LogAddress, which is read from
 * Globalization.LogLocation once, when the class is first used.
 */
using System.IO;
using System;

namespace HydraDownloader
{
    static class LogRecord
	{
		/// <summary>
		/// All of message will be written into log file
		/// </summary>
		/// <param name="message">message need print to log file</param>

		private static string LogAddress = Globalization.LogLocation;
		public static void LogRec(String message)
        {
            try
            {
                System.Diagnostics.Trace.WriteLine(string.Format("[HydraDownloader] {0}", message));
                System.Diagnostics.Trace.Flush();
                Console.WriteLine(string.Format("[HydraDownloader] {0}", message));

            }
            catch (Exception)
            {

            }
        }

		/// <summary>
		/// Unlike the string overload, a file error here is not caught.
		/// </summary>
		public static void LogRec(Exception e)
		{
			using (StreamWriter LogFileStream = new StreamWriter(LogAddress, true))
			{
				LogFileStream.WriteLine(string.Format("[HydraDownloader] {0}",e.ToString()));
			}
		}
		public static void LogRec()
		{
			using (StreamWriter LogFileStream = new StreamWriter(LogAddress, true))
			{
				LogFileStream.WriteLine(Environment.NewLine);
			}
		}

		
	}
}
