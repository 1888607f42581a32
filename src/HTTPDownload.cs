/*
 * Downloads a file over HTTP into a ".tmp" file beside the target and resumes an existing .tmp
 * with a Range request. It then verifies size and MD5 with checkFile before FileHandle.FileMove
 * renames the file into place. Both download methods share the mFileSize and mSizeRead fields of
 * the instance and report results as integer codes. 0 means success or an already valid local
 * file, small positive codes mark rejected input, a checksum mismatch or (in downloadFromHTTP) a
 * failed rename, an HTTP status code means the server answered with an error, and -1 covers other
 * failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net;
using System.Text;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace HydraDownloader
{
    class HTTPDownload
    {
        /// <summary>
        /// Expected size of the current download, taken from the caller rather than from the
        /// server.
        /// </summary>
        private long mFileSize;
        /// <summary>
        /// Bytes present in the .tmp file: its existing length when resuming, plus each chunk read.
        /// </summary>
        private long mSizeRead;
        
        

        public void Download_start(string serverAddr, string savePath, string path, long size, string checksum, bool isSecurHttp, string profileACCount, string profilePWD)
        {
        }

        /// <summary>
        /// Codes: 4 for a null, empty or "/" path, 1 for size 0, 2 for an empty checksum, and 3 for
        /// a checksum mismatch. -1 means a failed rename or a non-HTTP error, a WebException
        /// carrying a response gives its HTTP status code, and 0 means success.
        /// </summary>
        public int downloadProfileFromHTTP(string serverAddr, string local_FileName, string path, long size, string checksum, bool isSecurHttp, string profileACCount, string profilePWD)
        {
            if (path == null || path.Equals("/") || path.Equals(""))
            {
                return 4;
            }

            if (size == 0)
            {
                return 1;
            }

            if (checksum.Equals(""))
            {
                return 2;
            }
            Stream stream = null;
            FileStream writeFile = null;
            string url = serverAddr + path;

            try
            {
                //Create local directories.
                string local_DirectoryPath = Path.GetDirectoryName(local_FileName);
                if (!Directory.Exists(local_DirectoryPath))
                    Directory.CreateDirectory(local_DirectoryPath);

                //get remote image file size.
                mFileSize = size;

                // An existing target that already matches size and MD5 is kept and counts as
                // success without any network request. A target that fails the check stays in
                // place until FileMove replaces it later.
                if (File.Exists(local_FileName))
                {
                    if (checkFile(local_FileName, mFileSize, checksum))
                    {
                        return 0;
                    }

                    LogRecord.LogRec("Local file is incorrect with authentication, redownload");
                }

                LogRecord.LogRec(string.Format("downloadFromHTTP, Downloading {0} from HTTP, size={1}", path, mFileSize));

                if (url.ToLower().StartsWith("https")) {
                    // This sets the protocol for the whole process and every later request, not
                    // only this one.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }


                //start Download temp file.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                request.Method = "GET";

                // Resume example: a 1000-byte .tmp for a 5000-byte file sends Range: bytes=1000-
                // and appends whatever comes back.
                if (File.Exists(local_FileName + ".tmp"))
                {
                    mSizeRead = new FileInfo(local_FileName + ".tmp").Length;
                    request.AddRange(mSizeRead);
                    writeFile = new FileStream(local_FileName + ".tmp", System.IO.FileMode.Append);
                }
                else
                {
                    mSizeRead = 0;
                    writeFile = new FileStream(local_FileName + ".tmp", System.IO.FileMode.Create);
                }

                // A .tmp already at or beyond the expected size skips the request and goes
                // straight to checkFile, which deletes it if it does not match.
                if (mSizeRead < mFileSize)
                {
                    if (isSecurHttp)
                    {
                        string svcCredentials = profileACCount + ":" + profilePWD;
                        svcCredentials = Convert.ToBase64String(Encoding.Default.GetBytes(svcCredentials));
                        // The header carries "account:password" in Base64, as Basic authentication
                        // requires.
                        request.Headers["Authorization"] = "Basic " + svcCredentials;
                    }

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Any status other than 206 means the server sent the whole file from the
                    // start. The .tmp is therefore recreated empty and the count reset, so the
                    // full body is not appended after the old bytes.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        writeFile.Close();
                        writeFile = new FileStream(local_FileName + ".tmp", System.IO.FileMode.Create);
                        mSizeRead = 0;
                    }
                    using (stream = response.GetResponseStream())
                    {
                        int BufferSize = 2048;
                        byte[] buff = new byte[BufferSize];
                        // Reads 2048 bytes at a time until Read returns 0. Adding that final 0
                        // changes nothing, so mSizeRead ends equal to the bytes written.
                        int size2 = stream.Read(buff, 0, BufferSize);
                        mSizeRead += size2;

                        while (size2 > 0) 
                        {
                         
                            writeFile.Write(buff, 0, size2);
                            size2 = stream.Read(buff, 0, BufferSize);
                            mSizeRead += size2;
                        } 
                        stream.Close();
                    }
                }

                writeFile.Flush();
                writeFile.Close();
                // The .tmp is verified before renaming, so in this method the target name only
                // receives a file whose size and MD5 match.
                if (!checkFile(local_FileName + ".tmp", mFileSize, checksum))
                {
                    LogRecord.LogRec("<< File checksum failed!");
                    System.IO.File.Delete(local_FileName + ".tmp");
                    return 3;
                }


                LogRecord.LogRec("<< File checksum success.");

                FileHandle move_profile = new FileHandle();
                // FileMove replaces an existing target, such as one that failed checkFile above.
                if (!move_profile.FileMove(local_FileName + ".tmp", local_FileName))
                {
                    LogRecord.LogRec("<< rename download temp file fail");
                    return -1;
                }
                LogRecord.LogRec("<< Download Complete");


            }
            catch (System.Net.WebException web)
            {
                // On failure the partial .tmp is deleted, so the next call starts from zero. Only
                // a .tmp that survives, for example because this delete failed, is resumed.
                if (writeFile != null)
                {
                    writeFile.Close();
                }
                try
                {
                    System.IO.File.Delete(local_FileName + ".tmp");
                }
                catch (Exception e)
                {
                }
                LogRecord.LogRec(web.ToString());
                // A WebException with a response, such as a 404, returns that status code. A
                // connection failure has no response and returns -1.
                HttpWebResponse head = (HttpWebResponse)web.Response;
                if (head != null)
                {
                    return (int)head.StatusCode;
                }
                else
                {
                    return -1;
                }

            }
            catch (Exception ex1)
            {
                if (writeFile != null)
                {
                    writeFile.Close();
                }

                try
                {
                    System.IO.File.Delete(local_FileName + ".tmp");
                }
                catch (Exception e)
                {
                    
                }


                LogRecord.LogRec(ex1.ToString());
                return -1;
            }
            return 0;
        }


        //It is only aim to download full package for partner update
        public int downloadFromHTTP(string Direct_Download_Address, string local_FileName, long size, string checksum)
        {
            // Unlike downloadProfileFromHTTP, path and size are not checked, no credentials are
            // sent, and a failed rename returns 4 instead of -1.
            LogRecord.LogRec(">> downloadFromHTTP begin:" + Direct_Download_Address);
            if (checksum.Equals(""))
            {
                return 2;
            }
            FileStream writeFile = null;

            string url = Direct_Download_Address;

            try
            {
                //Create local directories.
                string local_DirectoryPath = Path.GetDirectoryName(local_FileName);
                if (!Directory.Exists(local_DirectoryPath))
                    Directory.CreateDirectory(local_DirectoryPath);

                //get remote image file size.
                mFileSize = size;

                if (File.Exists(local_FileName))
                {
                    if (checkFile(local_FileName, mFileSize, checksum))
                    {
                        LogRecord.LogRec("<< downloadFromHTTP end : No need to download because already downloaded\n");
                        return 0;
                    }

                    LogRecord.LogRec("<< downloadFromHTTP end :Local file is incorrect with authentication, redownload\n");
                }

                LogRecord.LogRec(string.Format("Downloading {0} from HTTP, size={1}", Direct_Download_Address, mFileSize));

                if (url.ToLower().StartsWith("https"))
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                }


                //start Download temp file.
                HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
                // Timeout is in milliseconds, so 600000 allows ten minutes for the response to
                // start. Reads from the response stream follow ReadWriteTimeout, which keeps its
                // default.
                request.Timeout = 600000;
                request.Method = "GET";

                string file_name = local_FileName + ".tmp";
                if (File.Exists(file_name))
                {
                    mSizeRead = new FileInfo(file_name).Length;
                    LogRecord.LogRec(string.Format("already downlad {0} size {1}", file_name, mSizeRead));
                    request.AddRange(mSizeRead);
                    writeFile = new FileStream(file_name, System.IO.FileMode.Append);
                }
                else
                {
                    mSizeRead = 0;
                    LogRecord.LogRec("will create " + file_name);
                    writeFile = new FileStream(file_name, System.IO.FileMode.Create);
                }

                // With size 0 no request is made, and an empty .tmp is checked against the MD5 of
                // zero bytes.
                if (mSizeRead < mFileSize)
                {
                    Stream stream;
                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                    // Same restart rule as in downloadProfileFromHTTP: a full 200 body replaces
                    // the partial file instead of being appended to it.
                    if (response.StatusCode != HttpStatusCode.PartialContent)
                    {
                        writeFile.Close();
                        writeFile = new FileStream(file_name, System.IO.FileMode.Create);
                        mSizeRead = 0;
                    }
                    using (stream = response.GetResponseStream())
                    {
                        int BufferSize = 2048;
                        byte[] buff = new byte[BufferSize];
                        int size2 = stream.Read(buff, 0, BufferSize);
                        mSizeRead += size2;

                        while (size2 > 0)
                        {

                            writeFile.Write(buff, 0, size2);
                            size2 = stream.Read(buff, 0, BufferSize);
                            mSizeRead += size2;
                        }
                        stream.Close();
                    }
                }

                writeFile.Flush();
                writeFile.Close();
                if (!checkFile(file_name, mFileSize, checksum))
                {
                    LogRecord.LogRec("<< downloadFromHTTP end : File checksum failed!\n");
                    System.IO.File.Delete(file_name);
                    return 3;
                }

                FileHandle move_profile = new FileHandle();
                bool move = move_profile.FileMove(file_name, local_FileName);
                if (!move)
                {
                    LogRecord.LogRec("<< downloadFromHTTP end :rename download temp file fail\n");
                    return 4;
                }
                LogRecord.LogRec("<< downloadFromHTTP Complete\n");

            }
            catch (System.Net.WebException web)
            {
                if (writeFile != null)
                {
                    writeFile.Close();
                }
                try
                {
                    System.IO.File.Delete(local_FileName + ".tmp");
                }
                catch (Exception e)
                {
                }
                LogRecord.LogRec(web.ToString());
                HttpWebResponse head = (HttpWebResponse)web.Response;
                if (head != null)
                {
                    return (int)head.StatusCode;
                }
                else
                {
                    return -1;
                }

            }
            catch (Exception ex1)
            {
                if (writeFile != null)
                {
                    writeFile.Close();
                }

                try
                {
                    System.IO.File.Delete(local_FileName + ".tmp");
                }
                catch (Exception e)
                {

                }


                LogRecord.LogRec(ex1.ToString());
                return -1;
            }
            return 0;
        }
        
        private bool checkFile(string filename, long fileSize, string checksum)
        {
            // Size is compared first, so the MD5 pass is skipped for files of the wrong length.
            long l = new FileInfo(filename).Length;
            if (l == fileSize)
            {
                using (FileStream fs = System.IO.File.OpenRead(filename))
                {
                    MD5 md5 = MD5.Create();
                    byte[] fileData = md5.ComputeHash(fs);
                    // BitConverter gives uppercase hex with dashes: bytes AB 01 become "AB-01",
                    // then "AB01". Equals is case-sensitive, so the expected checksum must be
                    // uppercase hex to match.
                    String hash = BitConverter.ToString(fileData).Replace("-", String.Empty);
                    if (hash.Equals(checksum))
                        return true;

                    LogRecord.LogRec("!!checkMD5 fail local=" + hash + ", server=" + checksum);
                }
            }
            else
            {
                LogRecord.LogRec(string.Format("!!calculate size is different.  localsize ={0}, serversize={1}", l, fileSize));
            }
            return false;
        }
    }
}
