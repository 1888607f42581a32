/*
 * Walks the parsed server response section by section and downloads every listed file into the
 * download directory, reporting overall success as one bool. For each entry,
 * Pre_examination_downloadFile first checks that required fields are present. Then download_file
 * builds the local path and hands the transfer to the shared HTTPDownload instance. Any nonempty
 * filelist or deletelist sets Globalization.bHasUpdate, which the caller later uses to decide
 * whether DoingResultJson should move the saved server response into place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;


namespace HydraDownloader
{
	class DownloadHandler
	{
		/// <summary>
		/// One downloader and one file helper are created per handler and reused for every file it
		/// downloads.
		/// </summary>
		HTTPDownload DownloadImp = new HTTPDownload();
		FileHandle FileHandler = new FileHandle();
		
		/// <summary>
		/// Returns false when any entry fails its field check or its download, but keeps going
		/// through the remaining entries and sections; a null or empty dictionary returns true with
		/// nothing done.
		/// </summary>
		public bool download_all(JObject Download_dictionary)
		{
			bool bResult = true;
			
			try
			{
                int download_result = 0;

				if (Download_dictionary == null || Download_dictionary.Count <= 0)
				{
					return true;
				}

				LogRecord.LogRec("download_all, Starting download the file listed in the dictionary");

				// Each child of a JObject is a JProperty whose name is the section name, such as
				// "framework", "phonedll" or "driver", and whose value holds filelist and
				// deletelist.
				foreach (JToken item in Download_dictionary.Children())
				{
					JProperty Section_dictionary = item as JProperty;
					
					LogRecord.LogRec("download_all, Starting download the section with " + Section_dictionary.Name);

					// If a section value is not a JSON object, indexing it throws, and the outer
					// catch turns that into a false result with all later sections skipped.
					if (Section_dictionary.Value["filelist"] != null)
					{
						JArray SectionArray = (JArray)Section_dictionary.Value["filelist"];
						if (SectionArray != null && SectionArray.Count > 0)
						{
							LogRecord.LogRec("download_all, FileList has " + SectionArray.Count + " rows!");
                            
                            // Set before any download is tried, so a section with entries counts
                            // as an update even if its downloads fail; the caller only acts on
                            // this flag when every download succeeded.
                            Globalization.bHasUpdate = true;


							// The framework section is checked without readableid and disabled and
							// is never skipped as disabled.
							if (Section_dictionary.Name.Equals("framework"))
							{
								LogRecord.LogRec("download_all, Download framework part" + "\n");
								foreach (JObject jsonitem in SectionArray)
								{
									Globalization.FileList filelist = JsonConvert.DeserializeObject<Globalization.FileList>(jsonitem.ToString());
	
									//check server respond first
									String check_result = Pre_examination_downloadFile(filelist, true);


									if (string.IsNullOrEmpty(check_result))
									{

										Uri CheckUri = new Uri(filelist.url);
										// The local name keeps only the section and the URL's last
										// path segment: in section "framework", a URL path ending
										// in /files/core.zip gives framework\core.zip, and
										// download_file then prefixes the download directory.
										String destinationFile = (Section_dictionary.Name + "\\" + Path.GetFileName(CheckUri.LocalPath)).Replace("/", "\\");

										LogRecord.LogRec(
												"download_all, Starting download the file within  : "
												+ "checksum  " + filelist.checksum + ", url " + filelist.url
												+ ", the file " + destinationFile + ", size " + filelist.size);

										// Zero means success; any other code, including 65535 from
										// an exception in download_file, marks the whole run
										// failed.
										download_result = download_file(filelist.url, destinationFile, filelist.size, filelist.checksum);
										if (download_result != 0)
										{
											bResult = false;
											LogRecord.LogRec("download fail: " + filelist.url);

										}
									}
									else
									{
										bResult = false;
										LogRecord.LogRec("check server response field fail: " + filelist.url);
									}
								}
							}
							else
							{
								foreach (JToken jsonitem in SectionArray)
								{
									Globalization.FileList filelist = JsonConvert.DeserializeObject<Globalization.FileList>(jsonitem.ToString());
									//if packaged is disabled, no download
                                    if (Section_dictionary.Name.Equals("phonedll") || Section_dictionary.Name.Equals("driver"))
                                    {
                                        // Only the phonedll and driver sections honor the disabled
                                        // flag; entries of other sections download whether
                                        // disabled or not.
                                        if (filelist.disabled)
                                        {
                                            LogRecord.LogRec("The package is disable,we don't need to download " + filelist.readableid + "\n");
                                            continue;
                                        }
                                    }
									
									LogRecord.LogRec(
												"download_all, Starting download the file within "
												+ "disabled : " + filelist.disabled+ ", readableid : " + filelist.readableid + ", checksum "
												+ filelist.checksum + ", url " + filelist.url
												+ ", size " + filelist.size);

									//check server respond first
									String check_result = Pre_examination_downloadFile(filelist, false);


									// An empty message means no field was flagged; any text,
									// including the "Exam failed" returned on an exception, counts
									// as a failed entry.
									if (string.IsNullOrEmpty(check_result))
									{
									

										Uri CheckUri = new Uri(filelist.url);
										String destinationFile = (Section_dictionary.Name + "\\" + Path.GetFileName(CheckUri.LocalPath)).Replace("/", "\\");

										download_result = download_file(filelist.url, destinationFile, filelist.size, filelist.checksum);

										if (download_result != 0)
										{
											LogRecord.LogRec("download fail: " + filelist.readableid+ "\n");
											bResult = false;
											
										}
									}
									else
									{
										bResult = false;
										LogRecord.LogRec("check server response field fail: " + filelist.readableid + "\n");
									}
								}
							}

						}
						else
						{
							LogRecord.LogRec("download_all, Category.Value[\"filelist\"] is [].\n");
						}
					}
					else
					{
						LogRecord.LogRec("download_all, There is no update for " + Section_dictionary.Name);
					}

					LogRecord.LogRec("download_all, End download the section with " + Section_dictionary.Name + "\n");

					// The deletelist is only inspected, not processed here: a nonempty one sets
					// bHasUpdate even when the section had no files to download.
					if (Section_dictionary.Value["deletelist"] != null)
					{
						JArray DeleteArray = (JArray)Section_dictionary.Value["deletelist"];
						if (DeleteArray != null && DeleteArray.Count != 0)
						{
							Globalization.bHasUpdate = true;
							LogRecord.LogRec("There is delete item need to handle" + Section_dictionary.Name);
						}
					}
				}
			}
			catch (Exception e)
			{
				LogRecord.LogRec("download_all failed with " + e);
				bResult = false;
			}

			return bResult;
		}
		/// <summary>
		/// Turns a section-relative name into a full path under
		/// Globalization.CurrentDownloadDirectoy, creates its folders through make_path_exist, and
		/// returns whatever code downloadFromHTTP gives for the transfer with its expected size and
		/// checksum.
		/// </summary>
		private int download_file(string Server_download_address, string file, long size, string checksum)
		{
			try
			{
                string DestinationFilePath = Globalization.CurrentDownloadDirectoy + "\\"+ file;
				
				FileHandler.make_path_exist(DestinationFilePath, true);
				
				int Final_result = DownloadImp.downloadFromHTTP(Server_download_address, DestinationFilePath, size, checksum);
			

				return Final_result;
			}
			catch (Exception e)
			{
				LogRecord.LogRec("download_file failed with " + e);
				// A nonzero sentinel, so the caller's != 0 test treats the exception as a failed
				// download.
				return 65535;
			}
		}


        /// <summary>
        /// Moves the saved server response at serverSyncStatusJson onto the SyncStatusJson path.
        /// Program.Download calls this only after all downloads succeeded with an update present,
        /// so the new status takes effect only on a complete run.
        /// </summary>
        public Boolean DoingResultJson()
        {
            bool bResult = true;
            try
            {
                bool moveStatus = FileHandler.FileMove(Globalization.serverSyncStatusJson, Globalization.SyncStatusJson);
                if (!moveStatus)
                {
                    LogRecord.LogRec(String.Format("rename fail:{0} to {1}", Globalization.serverSyncStatusJson, Globalization.SyncStatusJson));
                    bResult = false;
                }
                
            }
            catch (Exception e)
            {
                bResult = false;
                LogRecord.LogRec("DoingResultJson failed with " + e);
            }
            return bResult;
        }
		




		/// <summary>
		/// Builds a message from the array returned by the matching field checker, appending one
		/// phrase for each nonzero entry, chosen by its index; an empty string means no field was
		/// flagged.
		/// </summary>
		private String Pre_examination_downloadFile(Globalization.FileList List, Boolean isFramework)
		{
			try
			{
				String result = String.Empty;

				int[] check_result = null;

				if (isFramework)
				{

					// If the checker itself failed it returns null, so reading Length throws and
					// the catch below returns "Exam failed".
					check_result = Check_framework_field(List);

					for (int i = 0; i < check_result.Length; i++)
					{
						if (check_result[i] != 0)
						{
							switch (i)
							{
								case 0:
									result = result + " No file found in response from server, ";
									break;
								
								case 1:
									result = result + " No checksum found in response from server, ";
									break;

                                case 2:
                                    result = result + " No url found in response from server, ";
                                    break;

                                case 3:
                                    result = result + " No size found in response from server, ";
                                    break;

								default:
									result = result+ " something is wrong that cause the field is incorrect";
									break;
							}
						}
					}

				}
				else
				{
					check_result = Check_pacakage_field(List);

					for (int i = 0; i < check_result.Length; i++)
					{
						if (check_result[i] != 0)
						{
							switch (i)
							{
								case 0:
									result = result + " No checksum found in response from server, ";
									break;

								case 1:
									result = result + " No readableid found in response from server, ";
									break;

								case 2:
									result = result + " No url found in response from server, ";
									break;

								case 3:
									result = result + " No size found in response from server, ";
									break;

                                case 4:
                                    result = result + " No disabled found in response from server, ";
                                    break;

								default:
									result = result+ " something is wrong that cause the field is incorrect";
									break;
							}
						}
					}

				}

				return result;
			}
			catch (Exception e)
			{
			
				LogRecord.LogRec("Pre_examination_downloadFile failed with " + e);
				return "Exam failed";
                    
			}
		}
	
		/// <summary>
		/// Flags missing fields as 1 and present ones as 0, in the order checksum, url, size;
		/// returns null if anything throws.
		/// </summary>
		private int[] Check_framework_field(Globalization.FileList List)
		{
			try
			{
				
				int[] result = new int[3];
				
				if (string.IsNullOrEmpty(List.checksum))
				{
					result[0] = 1;
				}
				else
				{
					result[0] = 0;
				}

				if (string.IsNullOrEmpty(List.url))
				{
					result[1] = 1;
				}
				else
				{
					result[1] = 0;
				}

				if (string.IsNullOrEmpty(List.size.ToString()))
				{
					result[2] = 1;
				}
				else
				{
					result[2] = 0;
				}
				return result;
			}
			catch (Exception e)
			{
				LogRecord.LogRec("Check_framework_field failed with " + e);

				return null;
			}

		}
		/// <summary>
		/// Same scheme as Check_framework_field, with five flags in the order checksum, readableid,
		/// url, size, disabled.
		/// </summary>
		private int[] Check_pacakage_field(Globalization.FileList List)
		{
			try
			{
			
				int[] result = new int[5];

				if (string.IsNullOrEmpty(List.checksum))
				{
					result[0] = 1;
				}
				else
				{
					result[0] = 0;
				}

				if (string.IsNullOrEmpty(List.readableid))
				{
					result[1] = 1;
				}
				else
				{
					result[1] = 0;
				}

				if (string.IsNullOrEmpty(List.url))
				{
					result[2] = 1;
				}
				else
				{
					result[2] = 0;
				}

				if (string.IsNullOrEmpty(List.size.ToString()))
				{
					result[3] = 1;
				}
				else
				{
					result[3] = 0;
				}

				if (string.IsNullOrEmpty(List.disabled.ToString()))
				{
					result[4] = 1;
				}
				else
				{
					result[4] = 0;
				}
                
                return result;
			}
			catch (Exception e)
			{
				LogRecord.LogRec("Check_the_field failed with " + e);
				return null;
			}
		}
	}
}
