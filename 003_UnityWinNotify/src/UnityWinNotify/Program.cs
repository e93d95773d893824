using System;
using System.Configuration;
using System.Windows.Forms;

namespace UnityWinNotify
{
    static class Program
    {
        /// <summary>
        /// The port is the first argument, else the setting "port" in UnityWinNotify.exe.config.
        /// </summary>
        [STAThread]
        static void Main(string[] args)        {
            CircleWriter.SetUpConsoleOutput();
            int port = int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["port"]);
            Application.EnableVisualStyles();
            Application.Run(new MainForm(port));
        }
    }
}
