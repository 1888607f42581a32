/*
 * Reads a UTF-8 JSON file into its root JObject, logging and returning null on any failure.
 */
using System;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HydraDownloader
{
    //This page is aimed to analyse the json file which server feedback
    class AnalysingJson
    {
        public JObject ParseJson(string FilePath)
        {
            try{
            LogRecord.LogRec("ParseJson, starting process " + FilePath);
            string json = File.ReadAllText(FilePath, Encoding.UTF8);

            // A top-level array fails this cast and lands in the catch; an empty file deserializes
            // to null, which is returned as is.
            return (JObject)JsonConvert.DeserializeObject(json);
            }catch (Exception e)
            {
                LogRecord.LogRec("JsonToDictionary failed with " + e);
                return null;
            }
        }
    }
}
