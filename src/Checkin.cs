/*
 * Posts the client status JSON file to the check-in server and hands back the reply text; if that
 * file is missing, Create_Client_Json is called first. An empty reply or any exception is logged
 * and yields null.
 */
using Microsoft.Win32;
using System;
using System.Management;



namespace HydraDownloader
{
	partial class Checkin
	{

		
		public string CheckInExecution(String URL)
		{
			string responedata = string.Empty;
			try
			{
				
				WebHandle wb = new WebHandle();
				LogRecord.LogRec("UpdateClient.exe version is: " + Globalization.CurrentVersion);
				LogRecord.LogRec("CheckInExecution, starting check in" +"\n");
				if (!System.IO.File.Exists(Globalization.ClientStatus))
				{
					LogRecord.LogRec("No Clientstatus.json found within " + Globalization.ClientStatus);
					Create_Client_Json();
				}

				// Any exception from the post, network errors included, lands in the catch below
				// and also yields null.
				responedata = wb.WebRequestStartPostFile(URL, Globalization.ClientStatus);
				if (string.IsNullOrEmpty(responedata))
				{
					LogRecord.LogRec("In CheckInExecution, Response.GetResponseStream()] is null ");
					LogRecord.LogRec("In CheckInExecution, check in encounter error,check in failed!");
					return null;
				}
					
			}
			catch (Exception e)
			{
				LogRecord.LogRec("In CheckInExecution, check in encounter exception" + e);
				return null;
			}
			return responedata;
		}
		


     


	}
}
