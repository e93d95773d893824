// Stand-in for Lavender.Systems.StartExternalProcess (a Unity helper that starts a program beside
// the player): starts the program for real and returns its process id.
using System.Diagnostics;

namespace Lavender.Systems
{
    public static class StartExternalProcess
    {
        public static int Start(string path, string workingDirectory, bool noWindow)
        {
            ProcessStartInfo info = new ProcessStartInfo(path);
            info.WorkingDirectory = workingDirectory;
            info.UseShellExecute = false;
            info.CreateNoWindow = noWindow;
            return Process.Start(info).Id;
        }
    }
}
