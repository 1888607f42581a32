/*
 * Wraps file and directory moves and copies with logging, and turns exceptions from the file
 * operations into a logged false result. Moves and copies first run the operation, then decide
 * success by checking which of source and destination exist afterwards. DirectoryExist creates
 * each missing ancestor folder of a path. make_path_exist decides whether the last path segment is
 * a folder or a file name before it calls DirectoryExist. GetFileVersion packs a file's four
 * version parts into one long, so versions can be compared as numbers.
 */
using System;
using System.IO;
using System.Runtime;
using System.Security.Principal;
using System.Net.Security;
using System.Diagnostics;

namespace HydraDownloader
{
    class FileHandle
    {
        public bool FileMove(string SourcePath, string DestinationPath,string new_filename)
        {

            string oldfilepath = SourcePath;
            // Trailing slashes of either kind are stripped and one backslash is added, so
            // "C:\pkg\" and "C:\pkg" both give "C:\pkg\" before the file name is appended.
            string newfilepath = DestinationPath.TrimEnd('\\', '/') + "\\";
            string newfilename = new_filename;
            // Passing false makes the whole destination path a folder to create. The return value
            // is not checked, so a failure here only shows up later as a failed move.
            make_path_exist(DestinationPath, false);
            bool success_or_not = false;
            LogRecord.LogRec(@"In FileHandle.FileMove(), source file is : " + oldfilepath);
            LogRecord.LogRec("In FileHandle.FileMove(), destination file is : " + newfilepath + newfilename);
            try
            {
                // A missing source is only logged. The Move or Replace below then throws, and the
                // catch returns false.
                if (!File.Exists(oldfilepath))
                    LogRecord.LogRec("In FileHandle.FileMove(), there's no source file.");
                LogRecord.LogRec("In FileHandle.FileMove(), " + oldfilepath + " is now preparing to move to " + newfilepath + newfilename);
                // File.Move does not overwrite an existing file, so an existing destination goes
                // through File.Replace instead. Replace swaps in the source and keeps no backup,
                // because the third argument is null.
                if (File.Exists(newfilepath + newfilename))//replace the dest file if exits
                {
                    LogRecord.LogRec("In FileHandle.FileMove(), Replace destination file with the source file.");
                    System.IO.File.Replace(oldfilepath, newfilepath + newfilename, null);
                }
                else
                    System.IO.File.Move(oldfilepath, newfilepath + newfilename);

                // Success is judged from the file system after the call: only "source gone,
                // destination present" counts as moved. The single & evaluates both Exists checks
                // in every branch.
                if (File.Exists(oldfilepath) & File.Exists(newfilepath + newfilename))
                {
                    LogRecord.LogRec("In FileHandle.FileMove(), the oringinal file :" + oldfilepath + " still exist, but destination: " + newfilepath + newfilename + " has the file, file moved unexpectly ");
                    success_or_not = false;
                }
                else if (File.Exists(oldfilepath) & !File.Exists(newfilepath + newfilename))
                {
                    LogRecord.LogRec("In FileHandle.FileMove(), the oringinal file :" + oldfilepath + " is still exist, no destination file found in " + newfilepath + newfilename + " file moved failed ");
                    success_or_not = false;
                }
                else if (!File.Exists(oldfilepath) & !File.Exists(newfilepath + newfilename))
                {
                    LogRecord.LogRec("In FileHandle.FileMove(), the oringinal file :" + oldfilepath + " and destination file " + newfilepath + newfilename + "  both are not exist, file moved failed ");
                    success_or_not = false;
                }
                else
                {
                    LogRecord.LogRec(@"In FileHandle.FileMove(), the oringinal file :" + oldfilepath + " is no exist and do have destination file, file moved succeed ");
                    success_or_not = true;
                }
            }
            catch (Exception e)
            {
                LogRecord.LogRec("The process failed with error:" + e.ToString());
                success_or_not = false;
                return success_or_not;
            }
            return success_or_not;
        }

        /// <summary>
        /// Uses the same replace-or-move and after-the-fact check as the three-argument overload.
        /// Here DestinationPath is the full target file path, and only exceptions are logged.
        /// </summary>
        public bool FileMove(string SourcePath, string DestinationPath)
        {

            string oldfilepath = SourcePath;
            string newfilepath = DestinationPath;
            // With true, DirectoryExist creates every folder above the last segment and leaves the
            // file name itself uncreated. For example, "D:\a\b\x.bin" creates D:\a and D:\a\b.
            make_path_exist(newfilepath, true);
            bool success_or_not = false;
            try
            {
                if (File.Exists(newfilepath))//replace the dest file if exits
                {
                    System.IO.File.Replace(oldfilepath, newfilepath, null);
                }
                else
                    System.IO.File.Move(oldfilepath, newfilepath);

                if (File.Exists(oldfilepath) & File.Exists(newfilepath))
                {
                    success_or_not = false;
                }
                else if (File.Exists(oldfilepath) & !File.Exists(newfilepath))
                {
                    success_or_not = false;
                }
                else if (!File.Exists(oldfilepath) & !File.Exists(newfilepath))
                {
                    success_or_not = false;
                }
                else
                {
                    success_or_not = true;
                }
            }
            catch (Exception e)
            {
                LogRecord.LogRec("fileMove exception error:" + e.ToString());
                success_or_not = false;
                return success_or_not;
            }
            return success_or_not;
        }

        public bool FileCopy(string SourcePath, string DestinationPath)
        {
            string oldfilepath = SourcePath;
            string newfilepath = DestinationPath;
            string path2_forExistChecking;
            int checking_point = newfilepath.LastIndexOf(@"\");
            // Math.Max keeps Substring valid when the path has no backslash (LastIndexOf gives -1)
            // and yields an empty string. The result is only logged and no folder is created here,
            // so a missing destination folder makes the copy throw and return false.
            path2_forExistChecking = newfilepath.Substring(0, Math.Max(checking_point, 0));
            LogRecord.LogRec("In FileHandle.FileCopy(), path2 dirctory is : " + path2_forExistChecking);

            bool success_or_not = false;
            LogRecord.LogRec("In FileHandle.FileCopy(), source file is : " + oldfilepath);
            LogRecord.LogRec("In FileHandle.FileCopy(), destination file is : " + newfilepath);
            try
            {
                if (!File.Exists(oldfilepath))
                    LogRecord.LogRec("In FileHandle.FileCopy(), there's no source file.");
                LogRecord.LogRec(oldfilepath + " is now preparing to copy to " + newfilepath);
                // Passing true overwrites an existing destination instead of throwing.
                System.IO.File.Copy(oldfilepath, newfilepath, true);
                LogRecord.LogRec(oldfilepath + " has been copy to " + newfilepath);
                // Both files existing is the normal success. The final branch, destination only,
                // is also reported as success.
                if (File.Exists(oldfilepath) & File.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.FileCopy(), the oringinal file :" + oldfilepath + " still exist,  destination: " + newfilepath + " has the file, file copy successfully ");
                    success_or_not = true;
                }
                else if (File.Exists(oldfilepath) & !File.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.FileCopy(),, the oringinal file :" + oldfilepath + " exist, no destination file found in " + newfilepath + " file copy failed ");
                    success_or_not = false;
                }
                else if (!File.Exists(oldfilepath) & !File.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.FileCopy(), the oringinal file :" + oldfilepath + " and destination file both are no exist, file copy failed ");
                    success_or_not = false;
                }
                else
                {
                    LogRecord.LogRec("In FileHandle.FileCopy(), the oringinal file :" + oldfilepath + " are not exist but destination file both are exist, file copy seems like file move method ");
                    success_or_not = true;
                }
            }
            catch (Exception e)
            {
                LogRecord.LogRec("The process failed with error:" + e.ToString());
                success_or_not = false;
                return success_or_not;
            }
            return success_or_not;
        }


        public void DirectoryExist(string destination_file)
        {
            try
            {
                destination_file = destination_file.Replace("/", "\\");
                // Example: "C:/A/B/f.txt" becomes "C:\A\B\f.txt" and splits into C:, A, B and
                // f.txt. The loop creates C:\A and C:\A\B, and f.txt is appended only after the
                // last check, so it is never created. A trailing backslash adds an empty last
                // segment, which is how a folder path gets its own last folder created.
                string[] file_seperate = destination_file.Split('\\');
                string check_Directory = null;
                int total_path_lenth = file_seperate.Length;
                // This section is to check the full partner and file path is existed or not. 
                // The following one is ensure correct C:\UpdatePackages\AdapterProfile\ .
                check_Directory = file_seperate[0];
                // check directory and create it. Don't change for ( int i=1 ; i < total_path_lenth ; i++ )
                for (int i = 1; i <= total_path_lenth - 1; i++)
                {
                    if (!Directory.Exists(check_Directory))
                    {
                        LogRecord.LogRec(@"In FileHandle.DirectoryExist() create directory :" + check_Directory);
                        System.IO.Directory.CreateDirectory(check_Directory);
                    }
                    check_Directory = check_Directory + @"\" + file_seperate[i];
                }
            }
            catch (Exception e)
            {
                // A null path or a CreateDirectory failure is logged here and not reported to the
                // caller.
                LogRecord.LogRec("In FileHandle.DirectoryExist(), failed with " + e);
            }
        }

        public bool DirectoryMove(string SourcePath, string DestinationPath)
        {

            string oldfilepath = SourcePath;
            string newfilepath = DestinationPath;
            bool success_or_not = false;
            LogRecord.LogRec("In FileHandle.DirectoryMove(), source file is : " + oldfilepath);
            LogRecord.LogRec("In FileHandle.DirectoryMove(), destination file is : " + newfilepath);
            try
            {
                // A missing source returns false before anything is touched, so the destination is
                // deleted only when there is something to replace it.
                if (!System.IO.Directory.Exists(oldfilepath))
                {
                    LogRecord.LogRec("In FileHandle.DirectoryMove(), there's no source file.");
                    return false;
                }

                if (System.IO.Directory.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.DirectoryMove(), destination folder is exist, delete it before moving.");
                    // Directory.Move fails when the destination exists, so the existing folder and
                    // all its contents are deleted first. If the Move then fails, that old content
                    // is already gone.
                    System.IO.Directory.Delete(newfilepath, true);
                }

                LogRecord.LogRec("In FileHandle.DirectoryMove(), " + oldfilepath + " is now preparing to move to " + newfilepath);
                System.IO.Directory.Move(oldfilepath, newfilepath);
                LogRecord.LogRec("In FileHandle.DirectoryMove(), " + oldfilepath + " has been move to " + newfilepath);
                // Unlike FileMove, both directories existing afterwards still counts as success.
                if (System.IO.Directory.Exists(oldfilepath) & System.IO.Directory.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.DirectoryMove(), the oringinal directory :" + oldfilepath + " still exist,  destination: " + newfilepath + " has the directory, directory copy unexpectly ");
                    success_or_not = true;
                }
                else if (System.IO.Directory.Exists(oldfilepath) & !System.IO.Directory.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.DirectoryMove(), the oringinal directory :" + oldfilepath + " exist, no destination directory found in " + newfilepath + " file copy failed ");
                    success_or_not = false;
                }
                else if (!System.IO.Directory.Exists(oldfilepath) & !System.IO.Directory.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.DirectoryMove(), the oringinal directory :" + oldfilepath + " and destination directory both are no exist, file moved failed ");
                    success_or_not = false;
                }
                else if (!System.IO.Directory.Exists(oldfilepath) & System.IO.Directory.Exists(newfilepath))
                {
                    LogRecord.LogRec("In FileHandle.DirectoryMove(), the oringinal directory :" + oldfilepath + " are not exist and the destination directory are exist, directory moved successful ");
                    success_or_not = true;
                }
                else
                {
                    LogRecord.LogRec(@"In FileHandle.DirectoryMove(), unexpected situation happened ");
                    success_or_not = false;
                }
            }
            catch (Exception e)
            {
                LogRecord.LogRec("In FileHandle.DirectoryMove():" + e.ToString());
                success_or_not = false;
                return success_or_not;
            }
            return success_or_not;
        }

        public bool make_path_exist(string source_path, bool end_with_file)
        {
            try
            {
                // Returns true when the path was not an existing directory and DirectoryExist was
                // called. Returns false when it already existed or an exception was caught. True
                // does not confirm that creation worked, since DirectoryExist swallows its own
                // errors.
                if (end_with_file)
                {//if the source path end with file, we should not create a folder try to avoid this file name
                    if (!System.IO.Directory.Exists(source_path))
                    {

                        DirectoryExist(source_path);
                        return true;
                    }
                    else
                        return false;
                }
                else
                {//if the source path end with folder, then should check then have \ at the end
                    if (!System.IO.Directory.Exists(source_path))
                    {

                        // The added backslash gives DirectoryExist an empty final segment, so the
                        // last real folder is created too. For example, "D:\pkg" splits into D:,
                        // pkg and "", and D:\pkg is created.
                        DirectoryExist(source_path + "\\");
                        return true;
                    }
                    else
                        return false;
                }
            }
            catch (Exception e)
            {
                LogRecord.LogRec("In make_path_exist, function failed with " + e);
                return false;

            }

        }

        public long GetFileVersion(string InputFile)
        {
            LogRecord.LogRec("In GetFileVersion, get version " + InputFile);
            try
            {
                FileVersionInfo InfoResult = FileVersionInfo.GetVersionInfo(InputFile);
                string FileVersion = InfoResult.FileVersion;
                //each part of a file version is 16 bits: keep them in order, one above the other
                long x = ((long)InfoResult.FileMajorPart << 48) | ((long)InfoResult.FileMinorPart << 32) | ((long)InfoResult.FileBuildPart << 16) | InfoResult.FilePrivatePart;
                // A file without a version resource has a null or empty FileVersion, and 0 is
                // returned. A missing file throws and also gives 0, so callers cannot tell the two
                // cases apart.
                if (!string.IsNullOrEmpty(FileVersion))
                {
                    LogRecord.LogRec("In GetFileVersion, get version successfully, version is "+ x);
                    return x;
                }
                else
                {
                    LogRecord.LogRec("In GetFileVersion, get version failed with  " + FileVersion);
                    return 0;
                }
            }
            catch (Exception e)
            {
                LogRecord.LogRec("In GetFileVersion, function failed with " + e);
                return 0;
            } 
        }
    }
}
