/*
 * Starts and stops external programs for requests handled by ReceiveThread. The paths of the
 * camera program and the online-record program come from appSettings. The processes started for
 * them are kept in static fields so the close methods can kill them. The Start helpers take a
 * string array: a single element is the program path, and two elements are the argument string
 * followed by the path. IsExisttExe brings forward a running process named main.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace UnityWinNotify
{
    class ExeUtil
    {

        /// <summary>
        /// 程序置顶
        /// </summary>
        /// <param name="handle"></param>
        /// <returns></returns>
        [DllImport("User32.dll")]
        static extern bool SetForegroundWindow(IntPtr handle);

        /// <summary>
        /// 显示某个窗口，并切换到该窗口
        /// </summary>
        /// <param name="hWnd"></param>
        /// <param name="fAltTab">指定是否通过使用Alt+Tab键切换到该窗口。如果此参数为true，该函数将恢复最小化状态的窗口，并将该窗口放置在Z序的顶部。</param>
        [DllImport("User32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        /// <summary>
        /// With one element, the call blocks until the program exits and logs each non-empty output
        /// line. With two, it starts the program and returns at once without redirecting output.
        /// </summary>
        public static System.Diagnostics.Process StartExeAppOutputData(string[] data,bool isTest=false)        { 
            // 创建Process对象
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            // 为Process对象设置属性和事件处理器
            if (data.Length == 1)
            {
                process.StartInfo.FileName = data[0];
                // UseShellExecute must be false for any stream redirection.
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.OutputDataReceived += new DataReceivedEventHandler((sender, e) =>
                {
                    {
                        if (!String.IsNullOrEmpty(e.Data))
                        {
                            Console.WriteLine("终端输入日志：" + e.Data);
                        }
                    }
                });
                process.StartInfo.RedirectStandardOutput = true;
                process.Start();
                // Output lines arrive through OutputDataReceived only after this call.
                process.BeginOutputReadLine();
                process.WaitForExit();
            }
            else
            {
                // The order is reversed from what one might expect: data[0] is the argument string
                // and data[1] the program.
                process.StartInfo.FileName = data[1];
                process.StartInfo.Arguments = data[0];
                process.StartInfo.UseShellExecute = false; 
                process.StartInfo.RedirectStandardInput = true;
                process.Start();
            }

            return process;
        }

        /// <summary>
        /// Never waits for the program. For example, {"full", "cam.exe"} runs cam.exe with the
        /// argument string full and returns its Process.
        /// </summary>
        public static System.Diagnostics.Process StartExeApp(string[] data, bool isTest = false)
        {
            // 创建Process对象
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            // 为Process对象设置属性和事件处理器
            if (data.Length == 1)
            {
                process.StartInfo.FileName = data[0];
                process.StartInfo.UseShellExecute = false; 
                process.StartInfo.RedirectStandardInput = true;
                process.Start();
            }
            else
            {
                process.StartInfo.FileName = data[1];
                process.StartInfo.Arguments = data[0];
                process.StartInfo.UseShellExecute = false; 
                process.StartInfo.RedirectStandardInput = true;
                process.Start();
            } 
            return process;
        }



        /// <summary>
        /// Uses only data[1], the program path; data[0] is not passed to the program.
        /// </summary>
        public static bool StartExe(string[] data, bool isTest = false)
        {
            Process p = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = data[1],
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    CreateNoWindow = false
                }
            };
            p.Start();
            // Its handles are released at once; the started program runs on.
            p.Dispose();

            return p != null;
        }



        /// <summary>
        /// Each field holds only the process from the latest open call, which the matching close
        /// call kills.
        /// </summary>
        private static Process camera;
        private static Process iatOnlineRecord;

        /// <summary>
        /// Starts the camera program (setting cameraExe) with the studio's screen mode.
        /// </summary>
        public static bool OpeanCamera(string screenMode)
        {
            // An empty or missing cameraExe setting makes Start throw. ReceiveThread.handleMessage
            // catches that and answers the request with success False.
            camera = StartExeApp(new[] { screenMode, ConfigurationManager.AppSettings["cameraExe"] });
            return true;
        }

        public static bool CloseCamera()
        {
            // Any exception here reaches handleMessage, which answers the request with success
            // False.
            camera.Kill();
            return true;
        }

        /// <summary>
        /// Starts the online-record program (setting iatExe) with the studio id, token, wake word
        /// and websocket path, each quoted.
        /// </summary>
        public static bool OpeanIatOnlineRecord(string studio_id, string token, string dialogue_arousal_word, string wsPath)
        {
            // Quotes each value so spaces stay inside one argument. For example, 7, ab c, hi and
            // /ws give "7" "ab c" "hi" "/ws".
            string args = "\"" + string.Join("\" \"", studio_id, token, dialogue_arousal_word, wsPath) + "\"";
            iatOnlineRecord = StartExeApp(new[] { args, ConfigurationManager.AppSettings["iatExe"] });
            return true;
        }

        public static bool CloseIatOnlineRecord()
        {
            iatOnlineRecord.Kill();
            return true;
        }

        /// <summary>
        /// 判断程序是否已经启动过
        /// </summary>
        public static bool IsExisttExe()
        {
            //获取名为main的进程
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("main");
            //存在则将窗口切换到最前
            foreach (System.Diagnostics.Process process in processes)
            {
                // The first pass returns, so only processes[0] is switched to. With no process
                // named main, the loop does not run and false is returned.
                if (processes.Length >= 1)
                {
                    SwitchToThisWindow(processes[0].MainWindowHandle, true);
                    return true;
                }

            }
            return false;


        }


    }
}
