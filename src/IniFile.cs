/*
 * Wraps the kernel32 private profile functions to read and write single key values in one INI
 * file. The path is fixed at construction and passed to the API on every call, so no handle is
 * held between calls.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace HydraDownloader
{
    public class IniFile
    {
        public string path;
        
        //声明API函数
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        
        /// <summary>
        /// 类的构造函数，传递INI文件的路径和文件名
        /// </summary>
        /// <param name="INIPath">文件路径</param>
        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// 写INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // For this API, a null Value removes the key and a null Key removes the whole section.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }

        /// <summary>
        /// 读取INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="Key">键</param>
        public string IniReadValue(string Section, string Key)
        {
            LogRecord.LogRec(string.Format("In IniReadValue, read ini file stating, Section is {0}, key is {1}", Section, Key));
			StringBuilder temp = new StringBuilder(255);
            // A missing section or key yields the empty default; values longer than 254 characters
            // come back cut to fit the 255-character buffer with its terminating null.
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            LogRecord.LogRec("In IniReadValue, the value is " + temp.ToString());
            return temp.ToString();
        }
    }
}
