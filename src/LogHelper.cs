/*
 * Appends timestamped lines to a file named after the given name, inside a Log folder under the
 * application's base directory; the folder is created on the first write.
 */
using System;
using System.IO;

namespace SyvoRia
{
    /// <summary>
    /// 日志：每条一行，写入程序目录下 Log 文件夹中以名称命名的文件
    /// </summary>
    public class LogHelper
    {
        private string fileName;          // 日志文件名

        public LogHelper(string name)
        {
            fileName = name + ".log";
        }

        /// <summary>
        /// 追加一行带时间的日志
        /// </summary>
        /// <param name="msg">日志内容</param>
        public void WriteLog(string msg)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Each call opens, appends to and closes the file, and the time is local time to the
            // second.
            File.AppendAllText(Path.Combine(dir, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + msg + Environment.NewLine);
        }
    }
}
