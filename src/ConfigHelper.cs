using System;
using System.Text;
using System.Runtime.InteropServices; //读取内存dll
using System.IO; //读取文件
using System.Xml; //加载 XML 文档文件

namespace SyvoRia
{
    public static class ConfigHelper
    {
        /// <summary>
        /// Nonzero return means the write succeeded; the wrappers below ignore it.
        /// </summary>
        [DllImport("kernel32")]   //返回0表示失败,非0为成功
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Returns the number of characters copied into retVal.
        /// </summary>
        [DllImport("kernel32")]  //返回取得字符串缓冲区的长度
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        /// <summary>
        /// BaseDirectory normally ends in a backslash, so cutting at the last one only drops that
        /// trailing separator.
        /// </summary>
        private static string path = AppDomain.CurrentDomain.BaseDirectory.Substring(0, AppDomain.CurrentDomain.BaseDirectory.LastIndexOf(Path.DirectorySeparatorChar));
        /// <summary>
        /// Goes one folder above the program folder, e.g. "C:\App\bin\" gives "C:\App\Config.ini".
        /// Every method in this class reads or writes this file unless given a path.
        /// </summary>
        public static string exeFileName = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar)) + Path.DirectorySeparatorChar + "Config.ini";//要读取的Ini文件全名


        #region 读取自身exe文件ini
        /// <summary>
        /// 读取exe的ini文件中的指定节点key的值
        /// </summary>
        /// <param name="key">要读取的key</param>
        /// <param name="zu">标题</param>
        /// <returns></returns>
        public static string GetAppSettings(string key, string zu)
        {
            // The parameters arrive as key then section, but the INI call takes section first, so
            // they are swapped here.
            return ProfileReadValue( zu,key, exeFileName);
        }
        #endregion

        #region 读写INI文件
        //* IniFileName :文件名
        //* Section :节点名
        //* Key :值标识
        //* Value :值
        #endregion



        /// <summary>
        /// 改写exe的ini文件
        /// </summary>
        /// <param name="zu">标题</param>
        /// <param name="newKey">新的key</param>
        /// <param name="newValue">新的值</param>
        public static void SetValue(string zu, string newKey, string newValue)
        {
            // Writes straight to the shared Config.ini. The Win32 call creates the section or key
            // if it is missing.
            ProfileWriteValue(zu, newKey, newValue, exeFileName);
        }

        #region 读取ini文件
        /// <summary>
        /// 写入INI文件
        /// </summary>
        /// <param name="section">标题</param>
        /// <param name="key">key</param>
        /// <param name="value">值</param>
        /// <param name="path">ini文件路径</param>
        public static void ProfileWriteValue(string section, string key, string value, string path)
        {
            // The result is discarded, so a failed write gives no sign to the caller.
            WritePrivateProfileString(section, key, value, path);
        }
        /// <summary>
        /// 读取 INI文件
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ProfileReadValue(string section, string key, string path)
        {
            // Values longer than 254 characters are cut off by the 255-character buffer.
            StringBuilder temp = new StringBuilder(255);
            // A missing section or key returns the empty default, so callers get "" rather than
            // null.
            GetPrivateProfileString(section, key, "", temp, 255, path);
            return temp.ToString().Trim();
        }
        #endregion
    }
}
