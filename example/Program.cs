/*
 * Prints the screen-recording command that FfmpegEXE.DSTOP builds for a folder, with audio off,
 * then runs the encoder with it through RealConsole and echoes the encoder's output and error
 * lines. Pressing Enter sends q to the encoder, and Main blocks until CmdExited sets the event.
 */
using System;
using System.IO;
using System.Threading;
using SyvoRia;

namespace Example
{
    /// <summary>
    /// 录制示例：Example.exe 输出文件夹 [编码器]
    /// 打印 FfmpegEXE.DSTOP 生成的命令（无音频设备），用 RealConsole 启动编码器，回车发送 q。
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // Strips trailing slashes and adds exactly one separator, so "out/" and "out" give the
            // same folder path.
            string folder = args[0].TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
            string encoder = args.Length > 1 ? args[1] : "ffmpeg";
            string command = FfmpegEXE.DSTOP(0, 0, folder, false);
            Console.WriteLine(encoder + command);

            ManualResetEvent exited = new ManualResetEvent(false);
            RealConsole console = new RealConsole("");
            console.onOutputLine += line => Console.WriteLine(line);
            console.onOutputError += line => Console.WriteLine(line);
            console.CmdExited += () => exited.Set();
            console.CreateProcess(encoder, command);

            new Thread(() => { if (Console.ReadLine() != null && !console.HasExited) console.WriteCommand("q"); }) { IsBackground = true }.Start();
            exited.WaitOne();
        }
    }
}
