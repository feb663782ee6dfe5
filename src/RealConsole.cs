/*
 * Runs an external program with a hidden window and redirected input, output and error, and passes
 * each output line to subscribers as it arrives. CreateProcess must run first. It replaces any
 * earlier process, wires the exit and data events, starts the program and begins asynchronous
 * reading. WriteCommand and the status properties then act on that process.
 */
using System;
using System.Diagnostics;

namespace SyvoRia
{
    //实时获取DOS命令行输出
    public class RealConsole
    {
        public delegate void CmdExitedHandler();                     // 命令退出事件
        public event CmdExitedHandler CmdExited;
        public delegate void CmdErrorHandler(string OutputError);    // 输出错误信息事件
        public event CmdErrorHandler onOutputError;
        public delegate void CmdOutputHandler(string OutputLine);   // 实时输出消息事件
        public event CmdOutputHandler onOutputLine;


        private System.Diagnostics.Process p = null;       //进程
        private string workDir = "";          // 工作目录
        public RealConsole(string WorkDir)
        {
            workDir = WorkDir;
        }

        public void KillProcess()
        {
            // Errors, for example from a process that has already ended, are swallowed, and that
            // also skips Close and Dispose for the call.
            if (p != null)
            {
                try
                {
                    p.Kill();
                    p.Close();
                    p.Dispose();
                }
                catch
                {
                }
            }
        }

        // 创建进程
        public int CreateProcess(string Filename, string Arguments)
        {
            KillProcess();

            p = new System.Diagnostics.Process();
            p.StartInfo.FileName = Filename;
            p.StartInfo.Arguments = Arguments;
            p.StartInfo.RedirectStandardOutput = true; // 重定向输出
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            p.StartInfo.RedirectStandardInput = true;  //重定向输入
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.RedirectStandardError = true; //重定向错误
            if (!string.IsNullOrEmpty(workDir))
                p.StartInfo.WorkingDirectory = workDir;

            // 开启事件处理
            p.EnableRaisingEvents = true;
            // Exited fires only because EnableRaisingEvents is set. The handler disposes the
            // process before raising CmdExited; if nobody has subscribed, the call throws inside
            // the try and is ignored.
            p.Exited += new EventHandler((sender, e) =>
            {
                try
                {
                    ((Process)sender).Kill();
                    ((Process)sender).Close();
                    ((Process)sender).Dispose();
                }
                catch
                {
                }
                try
                {
                    CmdExited();
                }
                catch
                {
                }
            });
            p.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
            {
                try
                {
                    // Each redirected line arrives without its line break; e.Data is null once the
                    // stream closes, so subscribers must accept null.
                    onOutputLine(e.Data);
                }
                catch
                {
                }
            });
            p.ErrorDataReceived += new DataReceivedEventHandler((sender, e) =>
            {
                try
                {
                    onOutputError(e.Data);
                }
                catch
                {
                }
            });
            // BeginOutputReadLine and BeginErrorReadLine are valid only after Start; from then on,
            // lines reach the handlers on other threads.
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();

            return p.Id;
        }

        // 向进程输入命令
        public void WriteCommand(string Command)
        {
            // Requires CreateProcess to have run, since p is null until then. The command is sent
            // with a trailing line break.
            p.StandardInput.WriteLine(Command);
        }

        // 进程是否退出
        public bool HasExited
        {
            get { return p.HasExited; }
        }

        public int ProcessId
        {
            get { return p.Id;
            }
        }

        public int ExitCode
        {
            get { return p.ExitCode; }
        }
    }
}
