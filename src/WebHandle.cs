/*
 * Wraps WebRequest calls that send data to a server and read its reply as text. The two-argument
 * constructor stores a file path and server URI, used only by start and start_get; the other
 * methods take their URL per call. Check-in uses WebRequestStartPostFile, which posts a file's raw
 * bytes to the "update/" endpoint resolved against the given URL.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace HydraDownloader
{
	class WebHandle
	{
		/// <summary>
		/// Set only by the two-argument constructor; with the parameterless one they stay empty,
		/// and start and start_get then fail and return their error string.
		/// </summary>
		private string FilePath = string.Empty;

		private string URI = string.Empty;

		public WebHandle(string FilePathValue,string Server_URI)
		{
			FilePath = FilePathValue;
			URI = Server_URI;
		}
        
		public WebHandle()
		{	
		}
		 
		/// <summary>
		/// Posts a small JSON body built from FilePath minus its first two characters: FilePath
		/// "./tool" yields {"pkgname":"tool","operatorid":"1"}, and JsonConvert.ToString adds the
		/// quotes and escapes. An empty reply or any exception, including a FilePath shorter than
		/// two characters, returns the "Not_TaslID_Found" string rather than null.
		/// </summary>
		public string start()
		{
			try
			{
	
				string sResponsefromServer = string.Empty;
                string postDataWithJson = string.Empty;
                string pkgname = string.Empty;
                string operatorid = string.Empty;
				
				
				LogRecord.LogRec("In task_id_get:task_id_get, URI is " + URI);

                WebRequest request = WebRequest.Create(URI);

				//timeout 10s
				request.Timeout = 10000;

				request.Method = "POST";

                string packageName = FilePath.Remove(0, 2);
                pkgname = "\"pkgname\":" + JsonConvert.ToString(packageName);
				operatorid = "\"operatorid\":\"1\"";
				
				
				postDataWithJson = "{" + pkgname + "," + operatorid + "}";

				LogRecord.LogRec("In task_id_get:task_id_get, post data is " + postDataWithJson);

				
				// Create POST data and convert it to a byte array.
				byte[] byteArray = Encoding.UTF8.GetBytes(postDataWithJson);

				// Set the content length of the string being posted.
				request.ContentLength = byteArray.Length;

				LogRecord.LogRec("In task_id_get:task_id_get, starting send the data.");

				using (Stream dataStream = request.GetRequestStream())
				{
					// Write the data to the request stream.
					dataStream.Write(byteArray, 0, byteArray.Length);
					// Close the Stream object.
					dataStream.Close();
				}

				LogRecord.LogRec("In task_id_get:task_id_get, post stream is done");

				LogRecord.LogRec("In task_id_get:task_id_get, starting get response from web.");

				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
				{
					sResponsefromServer = sr.ReadToEnd();

					sr.Close();
				}

				LogRecord.LogRec("In task_id_get:task_id_get, response is " + sResponsefromServer);

				if (String.IsNullOrEmpty(sResponsefromServer))
				{
					LogRecord.LogRec("In task_id_get:task_id_get, Task_ID is null or empty,return Not_TaslID_Found");
					return "Not_TaslID_Found";
				}
				else
				{
					LogRecord.LogRec("In task_id_get:task_id_get, Task_ID is "+ sResponsefromServer+", return it");
					return sResponsefromServer;
				}

			}
			catch (Exception e)
			{
				LogRecord.LogRec(e.ToString());
				return "Not_TaslID_Found";
			}
		}
	    
		/// <summary>
		/// Sends a GET to URI + FilePath + "/status/" and reads the body in 8 KB chunks decoded as
		/// ASCII, so bytes above 127 come back as '?'; errors return the same "Not_TaslID_Found"
		/// string as start.
		/// </summary>
		public string start_get()
		{
			try
			{
            
				  HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URI + FilePath + "/status/");

				  using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				  {

					  string sResponsefromServer = String.Empty;

					  // Get to the stream.
					  Stream respStream = response.GetResponseStream();
					  // Create a byte array to hold the downloaded bytes, 8K.
					  byte[] RecvBytes = new Byte[8192];
					  string strTest = null;
            
					  Int32 Len = 0;

					  do
					  {
						  // Read from response stream directly.
						  Len = respStream.Read(RecvBytes, 0, RecvBytes.Length);
					  
						  if (Len != 0)
						  {
						  // Convert the byte array to a string of text.
						  strTest = Encoding.ASCII.GetString(RecvBytes, 0, Len);

						  // Append the string to the end of the receiving queue.
						  sResponsefromServer = sResponsefromServer + strTest;
					 
						  }
					  } while (Len > 0);

					  return sResponsefromServer;
				  }
			}
			catch (Exception e)
			{
				LogRecord.LogRec(e.ToString());
				return "Not_TaslID_Found";
			}
		}


		#region HDL project
		/// <summary>
		/// Posts postdata as UTF-8 with a 10 second timeout and returns the body, or null when it
		/// is empty; nothing is caught here, so network and HTTP errors reach the caller.
		/// </summary>
		public string WebRequestStartPostString(string url, string postdata)
		{
			
        WebRequest request = WebRequest.Create(url);

				//timeout 10s
				request.Timeout = 10000;

				request.Method = "POST";
            
				// Create POST data and convert it to a byte array.
				byte[] byteArray = Encoding.UTF8.GetBytes(postdata);

				// Set the content length of the string being posted.
				request.ContentLength = byteArray.Length;

				LogRecord.LogRec("In getLoginInfo, starting send the data.");

				using (Stream dataStream = request.GetRequestStream())
				{
					// Write the data to the request stream.
					dataStream.Write(byteArray, 0, byteArray.Length);
					// Close the Stream object.
					dataStream.Close();
				}
				LogRecord.LogRec("In getLoginInfo, starting get response from web.");

				string response_data = string.Empty;
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				using (StreamReader sr = new StreamReader(response.GetResponseStream()))
				{
					response_data = sr.ReadToEnd();
					sr.Close();
				}

				 LogRecord.LogRec("In WebRequestStartPost, response is " + response_data);

				if (String.IsNullOrEmpty(response_data))
				{
					LogRecord.LogRec("In WebRequestStartPost, Task_ID is null or empty,return Not_TaslID_Found");
					return null;
				}
				else
				{
					LogRecord.LogRec("In WebRequestStartPost, Task_ID is " + response_data);
					return response_data;
				}
			
		}
		/// <summary>
		/// Posts the whole file as the request body and returns the reply text, or null for an
		/// empty reply; exceptions are not caught here but in CheckInExecution.
		/// </summary>
		public string WebRequestStartPostFile(string url, string filePath)
		{
            //for https, set the security protocol
            if (url.ToLower().StartsWith("https"))
            {
                // This setting is process-wide and stays in effect for every later request made
                // through ServicePointManager.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
               
            }

            // Relative resolution depends on a trailing slash: a base path of /svc/ becomes
            // /svc/update/, while /svc becomes /update/.
            Uri checkinURL = new Uri(new Uri(url), "update/");
            LogRecord.LogRec("WebRequestStartPostFile, starting to post the file with url " + checkinURL + " and filepath " + filePath);
			// Sends the body at once instead of waiting for a 100-Continue reply; this is also a
			// process-wide setting.
			ServicePointManager.Expect100Continue = false;
			
			
			WebRequest request = WebRequest.Create(checkinURL);
			LogRecord.LogRec("check in server is: " + checkinURL);

            //timeout 10s
            request.Timeout = 10000;

            request.Method = "POST";

            // Create POST data and convert it to a byte array.
            byte[] byteArray = File.ReadAllBytes(filePath);

            // Set the content length of the string being posted.
            request.ContentLength = byteArray.Length;

            using (Stream dataStream = request.GetRequestStream())
            {
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);

                // Close the Stream object.
                dataStream.Close();

                // Logs the entire posted file, decoded with the system default encoding.
                LogRecord.LogRec(
                    string.Format("In WebRequestStartPostFile, starting send the data: {0}\n", Encoding.Default.GetString(byteArray)));
            }

            LogRecord.LogRec("In WebRequestStartPostFile, starting get response from web.\n");

            string response_data = string.Empty;

            // GetResponse throws WebException for HTTP error statuses, so only successful replies
            // reach the read below.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    response_data = sr.ReadToEnd();
                    sr.Close();
                }



            LogRecord.LogRec("In WebRequestStartPostFile, response is : "+ Environment.NewLine + response_data);

            if (String.IsNullOrEmpty(response_data))
            {
                LogRecord.LogRec("In WebRequestStartPost, Task_ID is null or empty,return Not_TaslID_Found");
                return null;
            }
            else
                return response_data;
           
		}
        /// <summary>
        /// Reads a GET reply as UTF-8; unlike the post methods, an empty body comes back as an
        /// empty string, while any exception yields null.
        /// </summary>
        public string WebRequestStartGet(string url)
        {
				try
				{
					string result = string.Empty;
					WebRequest request = WebRequest.Create(url);
					request.Timeout = 10000;
					request.Method = "GET";
					using (WebResponse response = request.GetResponse())
					{
						using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
						{
							result = reader.ReadToEnd();
						}
					}
					return result;
				}
				catch (Exception e)
				{
					LogRecord.LogRec("WebRequestStartGet failed with " + e);
					return null;
				}
			
            
        }
		#endregion
	}
}
