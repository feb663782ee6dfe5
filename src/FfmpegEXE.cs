/*
 * Builds ffmpeg argument strings for screen recording, camera-area recording and live streaming,
 * taking most option values from the "ffmpeg" section of Config.ini through
 * ConfigHelper.GetAppSettings. DSTOP, Full, Live and Fulllive first make sure the output directory
 * exists, then scan it for .flv files with whole-number base names to pick the next file number,
 * and finally join the options into one string. That string starts with " -y" and holds no program
 * name. Every method writes its string to the shared log before returning it, and the methods that
 * catch exceptions return null when building fails.
 */
using System;
using System.IO;

namespace SyvoRia
{
    public class FfmpegEXE
    {
        /// <summary>
        /// One static logger shared by all methods of the class; each method logs its tag followed
        /// by the argument string it returns.
        /// </summary>
        public static LogHelper log = new LogHelper("FFmpegExE");
        #region 单屏录制
        /// <summary>
        /// 单屏录制
        /// </summary>
        /// <param name="str">输出地址</param>
        /// <remarks>ffmpeg.exe -y -f  gdigrab    //屏幕录制命令  
        ///-framerate 5 -offset_x 10
        ///-offset_y 20 -video_size 640x480    //上方的一系列是设置录制区域
        ///-i desktop    //录制类型为整个桌面 -qscale 4    //视频质量为4
        ///-f flv    //视频格式flv F:/asd.flv    //输出到F盘
        ///下方的参数为禁用音频，如果想录制音频只去掉下方参数即可
        ///</remarks>
        /// <returns></returns>
        public static string DSTOP(int top,int left, string str,bool yinpinshebei)
        {
            // Stays null if anything in the try block throws, because the empty catch swallows the
            // error; the caller then gets null and the log line shows only the tag.
            string param = null;
            #region 拼接录制语句
            try
            {
                // Creating the directory first means the GetFiles calls below see an existing
                // folder, and a new folder simply yields the first file number.
                if (!Directory.Exists(str))
                {
                    Directory.CreateDirectory(str);
                }
                int num = Directory.GetFiles(str).Length;
                if (num == 0 || num == 1)
                {
                    num=1;
                }
                else
                {
                    num = num / 2;
                }
                // Holds the largest whole-number base name found among the .flv files; it starts
                // at 0, so an empty folder produces "1.flv".
                int num1 = 0;
                //检查视频的最大命名 
                foreach (string name in Directory.GetFiles(str))
                {
                    // IndexOf matches ".flv" anywhere in the file name, not only at its end, so a
                    // name such as "7.flv.bak" also takes part in the numbering.
                    if (name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1).IndexOf(".flv") != -1)
                    {
                        // Names containing "cz.flv" are the files Video writes (str + ".cz.flv"),
                        // so those recordings never raise the number chosen here.
                        if (name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1).IndexOf("cz.flv") == -1)
                        {
                            
                            string fileName = name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            //取除名称
                            string baseName = fileName.Substring(0,fileName.IndexOf("."));
                            // The parse is tried once per character position until a character
                            // above 127 ends the loop. Every try parses the whole base name, so
                            // repeats give the same result. A base name that is empty or starts
                            // with such a character is never parsed.
                            for (int i = 0; i < baseName.Length; i++)
                            {
                                if (baseName[i] > 127)    //如果是非ASCII字符
                                {
                                    break;
                                }
                                // A base name that is not a whole number is skipped.
                                if (int.TryParse(baseName, out int n) && n > num1)
                                {
                                    num1 = n;
                                }
                            }
                        }
                    }
                }
                //判断是否有声音设备
                if (yinpinshebei)
                {
                    // With an audio device, the dshow audio input from "-audio" is added. The
                    // output path is str directly followed by the number, so str must end with a
                    // separator: with str "D:\rec\" and files 1.flv, 2.flv and 5.cz.flv, num1 is 2
                    // and the output is "D:\rec\3.flv".
                    param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg")+ " -offset_x "+left+" -offset_y "+top+" -video_size "+ConfigHelper.GetAppSettings("-video_size", "ffmpeg")+
                        " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg") +" -f dshow -i audio="+ConfigHelper.GetAppSettings("-audio", "ffmpeg") +" -qscale " +
                        ConfigHelper.GetAppSettings("-qscale", "ffmpeg") +" -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") +
                        " \"" + str + (num1 + 1) + ".flv\"";
                }
                else
                {
                    // Without audio, " -f dshow " is still written, but no audio input follows it;
                    // offset, size, input, quality and output format come from the same keys as
                    // the audio branch.
                    param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x " + left + " -offset_y " + top + " -video_size " + ConfigHelper.GetAppSettings("-video_size", "ffmpeg") +
                        " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg") + " -f dshow " + " -qscale " +
                        ConfigHelper.GetAppSettings("-qscale", "ffmpeg") + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") +
                        " \"" + str + (num1 + 1) + ".flv\"";
                }

            }
            catch
            {
                
            }
            #endregion
            // Logged and returned whether or not building succeeded; on failure param is null.
            log.WriteLog("Ffmpeg+DSTOP" + param);
            return param;

        }
        #endregion

        #region 摄像头录制
        /// <summary>
        /// 摄像头录制
        /// </summary>
        /// <param name="str">录制的地址</param>
        /// <param name="x">录制区域的横坐标</param>
        /// <param name="y">录制区域的纵坐标</param>
        /// <returns></returns>
        public static string Video(string str, int x, int y)
        {
            // Uses a fixed gdigrab desktop capture at framerate 5 with the given offsets and the
            // size from "-video_size2". The output gets ".cz.flv" appended, for example str
            // "D:\rec\cam" gives "D:\rec\cam.cz.flv". There is no directory check or try block
            // here, and DSTOP and Full skip these files when numbering.
            string msg = " -y -f gdigrab -framerate 5 -offset_x " + x + " -offset_y " + y + " -video_size " + ConfigHelper.GetAppSettings("-video_size2", "ffmpeg") +
             " -i desktop -qscale " + ConfigHelper.GetAppSettings("-qscale", "ffmpeg") + " -f flv \"" + str + ".cz.flv\"";
            log.WriteLog("Ffmpeg+Video" + msg);
            return msg;
        }

        #endregion

        #region 全屏录制
        /// <summary>
        /// 全屏录制
        /// </summary>
        /// <param name="url">输出地址</param>
        /// <remarks>ffmpeg.exe -y -f  gdigrab    //屏幕录制命令  
        ///-framerate 5 -offset_x 10
        ///-offset_y 20 -video_size 640x480    //上方的一系列是设置录制区域
        ///-i desktop    //录制类型为整个桌面 -qscale 4    //视频质量为4
        ///-f flv    //视频格式flv F:/asd.flv    //输出到F盘
        ///下方的参数为禁用音频，如果想录制音频只去掉下方参数即可
        ///</remarks>
        /// <returns></returns>
        public static string Full(string url, bool yinpinshebei)
        {
            // Stays null if building throws, because the catch below is empty.
            string param = null;
            try
            {
                #region 拼接录制语句

                if (!Directory.Exists(url))
                {
                    Directory.CreateDirectory(url);
                }
                int num = Directory.GetFiles(url).Length + 1;
                if (num == 0 || num == 1)
                {
                    num = 1;
                }
                else
                {
                    num = num / 2 + 1;
                }
                // Same numbering as DSTOP: the largest whole-number .flv base name, ignoring
                // "cz.flv" files, plus one names the output file.
                int num1 = 0;
                //检查视频的最大命名 
                foreach (string name in Directory.GetFiles(url))
                {
                    if (name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1).IndexOf(".flv") != -1)
                    {
                        if (name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1).IndexOf("cz.flv") == -1)
                        {
                            
                            string fileName = name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            //取除名称
                            string baseName = fileName.Substring(0,fileName.IndexOf("."));
                            for (int i = 0; i < baseName.Length; i++)
                            {
                                if (baseName[i] > 127)    //如果是非ASCII字符
                                {
                                    break;
                                }
                                if (int.TryParse(baseName, out int n) && n > num1)
                                {
                                    num1 = n;
                                }
                            }
                        }
                    }
                }
                //判断是否有声音设备
                if (yinpinshebei)
                {

                    // Gives no offset or video size, so the capture covers whatever input the "-i"
                    // key names. Audio from "-audio" is added along with codec, quality,
                    // sample-rate and channel settings, each read from its own key.
                    param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg") + " -f dshow "
                        + " -i audio=" + ConfigHelper.GetAppSettings("-audio", "ffmpeg") + " -qscale " + ConfigHelper.GetAppSettings("-qscale", "ffmpeg") +
                           "  -vcodec " + ConfigHelper.GetAppSettings("-vcodec", "ffmpeg") + " -acodec " + 
                           ConfigHelper.GetAppSettings(" -acodec", "ffmpeg") 
                           + " -q " + ConfigHelper.GetAppSettings("-q", "ffmpeg") + 
                           " -ar " + ConfigHelper.GetAppSettings("-ar", "ffmpeg") +
                           " -ac " + ConfigHelper.GetAppSettings("-ac", "ffmpeg") +
                           " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " \"" + url + (num1 + 1) + ".flv\"";
                    
                }
                else
                {

                    // Same as the audio branch but without the audio input; the codec, -q, -ar and
                    // -ac settings are still read and written.
                    param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg") + " -f dshow " +
                           " -qscale " + ConfigHelper.GetAppSettings("-qscale", "ffmpeg") +
                          "  -vcodec " + ConfigHelper.GetAppSettings("-vcodec", "ffmpeg") + " -acodec " +
                           ConfigHelper.GetAppSettings(" -acodec", "ffmpeg")
                          + " -q " + ConfigHelper.GetAppSettings("-q", "ffmpeg") +
                          " -ar " + ConfigHelper.GetAppSettings("-ar", "ffmpeg") +
                          " -ac " + ConfigHelper.GetAppSettings("-ac", "ffmpeg") +
                          " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " \"" + url + (num1 + 1) + ".flv\"";

                }


                #endregion
            }
            catch
            {
            }
            // Logged and returned even when null.
            log.WriteLog("Ffmpeg+Full" + param);
            return param;
        }
        #endregion

        #region 单屏直播
        /// <summary>
        /// 单屏直播
        /// </summary>
        /// <param name="str">录制地址</param>
        /// <param name="ul">url地址</param>
        /// <param name="lz">是否一起录制</param>
        /// <returns></returns>
        public static string Live(int top, int left, string str, string ul, bool yinpinshebei, bool lz)
        {

            #region 拼接直播语句
            // The directory check and file listing sit outside the try, so errors from them reach
            // the caller instead of producing a null result.
            if (!Directory.Exists(str))
            {
                Directory.CreateDirectory(str);
            }
            // num starts at the count of all files, not only .flv files, and is raised by any
            // larger whole-number .flv base name. With files 1.flv, 2.flv and notes.txt, num stays
            // 3 and the recording is named 4.flv; with only 9.flv, num becomes 9 and the file is
            // 10.flv.
            int num = Directory.GetFiles(str).Length;
            string param = null;
            // Writes the target directory to the console as well as the later log line.
            Console.WriteLine(str);
            try
            {
                // An empty folder skips the scan, leaving num at 0, so the recording is named
                // 1.flv.
                if (num != 0)
                {
                    //检查视频的最大命名 
                    foreach (string name in Directory.GetFiles(str))
                    {
                        // Unlike DSTOP and Full, ".cz.flv" files are not excluded here, so
                        // "4.cz.flv" counts as 4.
                        if (name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1).IndexOf(".flv") != -1)
                        {
                            string fileName = name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            //取除名称
                            string baseName = fileName.Substring(0,fileName.IndexOf("."));
                            // Each position repeats the same whole-name parse; a character above
                            // 127 stops the loop, and an empty or non-ASCII-first base name is
                            // never parsed.
                            for (int i = 0; i < baseName.Length; i++)
                            {
                                if (baseName[i] > 127)    //如果是非ASCII字符
                                {
                                    break;
                                }
                                // A base name that is not a whole number is skipped.
                                if (int.TryParse(baseName, out int n) && n > num)
                                {
                                    num = n;
                                }
                            }
                        }
                    }
                }


                if (yinpinshebei)//声音
                {
                    if (lz)
                    {
                        // Captures the window named by the "-title" key plus dshow audio, with
                        // framerate and size read from the "framerate" and "video_size" keys,
                        // which have no leading dash. It writes two outputs: the stream URL, which
                        // is the "rtmp" value followed by ul and the fixed suffix, and a local
                        // file in the format from key "f".
                        param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -framerate " + ConfigHelper.GetAppSettings("framerate", "ffmpeg") +
                                     " -offset_x " + left + " -offset_y " + top + " -video_size " + ConfigHelper.GetAppSettings("video_size", "ffmpeg") +
                                     " -i title=" + ConfigHelper.GetAppSettings("-title", "ffmpeg") + " -f dshow -i audio=" + ConfigHelper.GetAppSettings("-audio", "ffmpeg")
                                      + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul +
                                      "_test?adbe-live-event=liveevent  -f " + ConfigHelper.GetAppSettings("f", "ffmpeg") + " \"" + str + (num + 1) + ".flv\"";
                    }
                    else
                    {
                        // Stream only: the same capture and audio as the branch above, but without
                        // the second local-file output.
                        param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -framerate " + ConfigHelper.GetAppSettings("framerate", "ffmpeg") +
                                    " -offset_x " + left + " -offset_y " + top + " -video_size " + ConfigHelper.GetAppSettings("video_size", "ffmpeg") +
                                    " -i title=" + ConfigHelper.GetAppSettings("-title", "ffmpeg") + " -f dshow -i audio=" + ConfigHelper.GetAppSettings("-audio", "ffmpeg")
                                     + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul +
                                     "_test?adbe-live-event=liveevent";
                    }
                }
                else
                {
                    if (lz)
                    {
                        // Without audio, framerate 5 and size 800*546 are fixed in the string
                        // instead of read from the config. The stream and local file are built as
                        // in the audio branch.
                        param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -framerate 5 -offset_x " + left + " -offset_y " + top + " -video_size 800*546 -i title=" + ConfigHelper.GetAppSettings("-title", "ffmpeg") +
                                      " -f dshow -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul + "_test?adbe-live-event=liveevent "
                                     + " -f " + ConfigHelper.GetAppSettings("f", "ffmpeg") + " \"" + str + (num + 1) + ".flv\"";
                    }
                    else
                    {
                        // Stream only, with the fixed framerate and size and no local file.
                        param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -framerate 5 -offset_x " + left + " -offset_y " + top + " -video_size 800*546 -i title=" + ConfigHelper.GetAppSettings("-title", "ffmpeg") +
                                      " -f dshow -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul + "_test?adbe-live-event=liveevent";
                    }
                }
            }
            catch (Exception)
            {
            }
            #endregion
            // Returns null if the string building threw inside the try.
            log.WriteLog("Ffmpeg+Live" + param);
            return param;
        }
        #endregion

        #region 全屏直播
        /// <summary>
        /// 全屏直播
        /// </summary>
        /// <param name="left">获得屏幕的左顶点的横坐标</param>
        /// <param name="top">获得屏幕的左顶点的纵坐标</param>
        /// <param name="ul">url地址</param>
        /// <param name="yinpinshebei">是否有音频设备</param>
        /// <param name="lz">是否一起录制</param>
        /// <returns></returns>
        public static string Fulllive(int left, int top, string ul, bool yinpinshebei, int width, int height, String str, bool lz)
        {
            // Stays null on any exception, because everything is inside the try.
            string param = null;
            // Everything, including directory creation and listing, is inside the try, so any
            // failure returns null.
            try
            {
                if (!Directory.Exists(str))
                {
                    Directory.CreateDirectory(str);
                }
                // Numbering works as in Live: num starts at the total file count, is raised by
                // larger whole-number .flv base names (".cz.flv" included), and the file gets num
                // + 1.
                int num = Directory.GetFiles(str).Length;
                if (num != 0)
                {
                    //检查视频的最大命名 
                    foreach (string name in Directory.GetFiles(str))
                    {
                        if (name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1).IndexOf(".flv") != -1)
                        {
                            string fileName = name.Substring(name.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                            //取除名称
                            string baseName = fileName.Substring(0,fileName.IndexOf("."));
                            for (int i = 0; i < baseName.Length; i++)
                            {
                                if (baseName[i] > 127)    //如果是非ASCII字符
                                {
                                    break;
                                }
                                if (int.TryParse(baseName, out int n) && n > num)
                                {
                                    num = n;
                                }
                            }
                        }
                    }
                }
                // Four outcomes come from the two flags and ul: with ul "-1" only a local file is
                // written; otherwise the stream is sent, and lz adds a local copy.
                if (yinpinshebei)//声音
                {
                    // ul "-1" marks a file-only recording with no stream. A null ul throws here
                    // and is caught, giving a null result.
                    if (ul.Equals("-1"))
                    {

                        // The capture area comes from the arguments rather than the config: left
                        // 0, top 0, width 1920 and height 1080 give "-offset_x 0 -offset_y 0
                        // -video_size 1920*1080". The output is then scaled with "-s 800*600".
                        param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x "
                                    + left + " -offset_y " + top + " -video_size " + width + "*" + height + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg")
                                    + " -f dshow -i audio=" + ConfigHelper.GetAppSettings("-audio", "ffmpeg") + " -s 800*600 "
                                    + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + "  -f " + ConfigHelper.GetAppSettings("f", "ffmpeg") +
                                    " \"" + str + (num + 1) + ".flv\"";
                    }
                    else
                    {
                        if (lz)
                        {
                            // Stream and local file together: the "rtmp" value plus ul and the
                            // fixed suffix, then a second output in format "f" to str plus the
                            // number.
                            param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x "
                                   + left + " -offset_y " + top + " -video_size " + width + "*" + height + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg")
                                   + " -f dshow -i audio=" + ConfigHelper.GetAppSettings("-audio", "ffmpeg") + " -s 800*600 "
                                   + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul +
                                   "_test?adbe-live-event=liveevent -f " + ConfigHelper.GetAppSettings("f", "ffmpeg") + "  \"" + str + (num + 1) + ".flv\"";
                        }
                        else
                        {
                            // Stream only, with the same capture, audio and 800*600 scaling.
                            param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x "
                                        + left + " -offset_y " + top + " -video_size " + width + "*" + height + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg")
                                        + " -f dshow -i audio=" + ConfigHelper.GetAppSettings("-audio", "ffmpeg") + " -s 800*600"
                                        + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul + "_test?adbe-live-event=liveevent";
                        }
                    }

                }
                else
                {
                    if (ul.Equals("-1"))
                    {
                        // Without audio, the -q, -ar and -ac values from the config are written
                        // before the "-fs" format, and the output is a local file only.
                        param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x "
                                      + left + " -offset_y " + top + " -video_size " + width + "*" + height + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg")
                                      + " -f dshow  -q " + ConfigHelper.GetAppSettings("-q", "ffmpeg") + " -ar " + ConfigHelper.GetAppSettings("-ar", "ffmpeg") +
                                      " -ac " + ConfigHelper.GetAppSettings("-ac", "ffmpeg") + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " -s 800*600 "
                                      + " -f " + ConfigHelper.GetAppSettings("f", "ffmpeg") + " \"" + str + (num + 1) + ".flv\"";
                    }
                    else
                    {
                        if (lz)
                        {
                            // Stream plus local file, carrying the same -q, -ar and -ac settings
                            // as the file-only branch.
                            param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x "
                                + left + " -offset_y " + top + " -video_size " + width + "*" + height + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg")
                                + " -f dshow  -q " + ConfigHelper.GetAppSettings("-q", "ffmpeg") + " -ar " + ConfigHelper.GetAppSettings("-ar", "ffmpeg") +
                                " -ac " + ConfigHelper.GetAppSettings("-ac", "ffmpeg") + " -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " -s 800*600 " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul +
                                "_test?adbe-live-event=liveevent -f " + ConfigHelper.GetAppSettings("f", "ffmpeg") + " \"" + str + (num + 1) + ".flv\"";
                        }
                        else
                        {
                            // Stream only without audio; unlike the other no-audio branches it
                            // writes no -q, -ar or -ac settings.
                            param = " -y -f " + ConfigHelper.GetAppSettings("-f", "ffmpeg") + " -offset_x "
                                        + left + " -offset_y " + top + " -video_size " + width + "*" + height + " -i " + ConfigHelper.GetAppSettings("-i", "ffmpeg")
                                        + " -f dshow -f " + ConfigHelper.GetAppSettings("-fs", "ffmpeg") + " -s 800*600 " + ConfigHelper.GetAppSettings("rtmp", "ffmpeg") + ul + "_test?adbe-live-event=liveevent";
                        }
                    }
                }
            }
            catch
            {
            }
            // Logged and returned whether built or left null by the catch.
            log.WriteLog("Ffmpeg+Fulllive" + param);
            return param;
        }
        #endregion
    }
}
