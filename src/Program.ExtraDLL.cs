/*
 * Writes the embedded Newtonsoft.Json bytes to Newtonsoft.Json.dll beside the running assembly,
 * and logs any exception rather than throwing it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace HydraDownloader
{
    partial class Program
    {
        public static void ExtraDLL()
        {
            try
            {
                //获取HydraDownloader.exe所在的目录
                string exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                //添加DLL文件夹
                exePath = Path.Combine(exePath, "Newtonsoft.Json.dll");

                byte[] array = Resource1.Newtonsoft_Json;

                // CreateNew throws when the file already exists, so an existing DLL is never
                // overwritten; the catch below logs that case.
                FileStream fs = new FileStream(exePath, FileMode.CreateNew);

                BinaryWriter bw = new BinaryWriter(fs);

                bw.Write(array, 0, array.Length);
                
                fs.Close();

                bw.Close();


            }
            catch (Exception e)
            {
               LogRecord.LogRec("ExtraDLL failed with " + e);
            }

        }

    }
}
