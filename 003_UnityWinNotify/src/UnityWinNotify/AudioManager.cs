/*
 * Controls a virtual sound card and the system's default audio output through functions imported
 * from a native library and objects from a registered library. InstallVCard adds the driver with
 * the device tool in the driver folder, registers the library and licenses one instance. Two
 * seconds later, on a separate thread, it resets the default device. UnInstallVCard undoes the
 * registration and removes the driver. SwitchAudioOuput, CheckVCardIsDef and SaveUserDevice wrap
 * the native calls, catching exceptions and returning false. The class is used through one lazily
 * created instance, which keeps its library object across calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace UnityWinNotify
{
    public class AudioManager
    {
        /// <summary>
        /// Each import passes the name as a null-terminated UTF-16 string, and its bool comes back
        /// as a 4-byte Win32 BOOL, the default marshalling for bool returns.
        /// </summary>
        [DllImport("FishCoreNative64", EntryPoint = "SwitchDefaultDevice")]
        public static extern bool SwitchDefaultDevice([MarshalAs(UnmanagedType.LPWStr)] string speakerName);

        [DllImport("FishCoreNative64", EntryPoint = "CheckIsDefault")]
        public static extern bool CheckIsDefault([MarshalAs(UnmanagedType.LPWStr)] string speakerName);

        [DllImport("FishCoreNative64", EntryPoint = "SaveUserDevice")]
        public static extern bool SaveUserDevice([MarshalAs(UnmanagedType.LPWStr)] string speakerName);
        [DllImport("FishCoreNative64", EntryPoint = "HasTargetDevice")]
        public static extern bool HasTargetDevice([MarshalAs(UnmanagedType.LPWStr)] string speakerName);


        public const string VCARD_NAME = "Speaker (e2eSoft VAudio)";

        private static AudioManager _instance;

        public bool IsBusy { get; set; }

        VSCSDKLib.VSC _vsc;

        /// <summary>
        /// Creates the instance on the first read.
        /// </summary>
        public static AudioManager Instance {
            get {
                if (_instance == null)
                    CreateInstance();
                return _instance;
            }
        }

        public static void CreateInstance()        {
            _instance = new AudioManager();
        }
        public bool InstallVCard(string driverPath)        {
            bool res = true;
            try
            {
                // If the card is already installed, the method returns at once, before the delayed
                // switch below is started.
                if (HasTargetDevice(VCARD_NAME))
                {
                    Console.WriteLine("VCard Already Install!");
                    return true;
                }

                // Records the user's current output before the driver is added.
                SaveUserDevice();

                string argPath = Path.Combine(driverPath, "x64/devcon.exe");
                // Runs in driverPath, so the relative .inf path resolves inside that folder.
                RunCmd(argPath, "install driver/VAud_WDM.inf VAud_WDM", driverPath);

                // With /s, regsvr32 registers the library without showing a dialog.
                RunCmd("regsvr32.exe", dllPath_vcard + " /s");

                if (_vsc == null)
                {
                    _vsc = new VSCSDKLib.VSC();
                }

                // Licenses the card and sets one instance between opening and closing the
                // interface, then restarts the driver.
                _vsc.OpenInterface();
                _vsc.SetLicenseCode("YOUR-VSC-LICENSE-CODE");
                _vsc.InstanceCount = 1;
                _vsc.CloseInterface();

                _vsc.RestartDriver();

                Console.WriteLine("InstallVCard OK!");
            }
            catch (Exception e)
            {
                // res turns false only when a step throws. RunCmd waits for each command but does
                // not read its exit code.
                res = false;
                Console.WriteLine("InstallVCard Error,msg:" + e.Message);
            }

            // Started even when a step above failed. After 2000 ms it calls SwitchDefaultDevice
            // with an empty name.
            var switchTd = new Thread(() =>
            {
                Thread.Sleep(2000);
                Console.WriteLine("Delay Switch Default Device!" );
                SwitchDefaultDevice("");
            });
            switchTd.Start();

            return res;
        }

        public bool UnInstallVCard(string driverPath)        {
            bool res = true;
            try
            {
                if (!HasTargetDevice(VCARD_NAME))
                {
                    Console.WriteLine("VCard Already UnInstall!");
                    return true;
                }

                // Unregisters the library before removing the driver, the reverse of the install
                // order.
                RunCmd("regsvr32.exe", dllPath_vcard + " /u /s");

                string argPath = Path.Combine(driverPath, "x64/devcon.exe");
                RunCmd(argPath, "remove VAud_WDM", driverPath);
                Console.WriteLine("UnInstallVCard OK!");
            }
            catch (Exception e)
            {
                res = false;
                Console.WriteLine("UnInstallVCard Error,msg:" + e.Message);
            }

            return res;
        }

        /// <summary>
        /// 执行 cmd 命令 强制管理员运行
        /// </summary>
        private void RunCmd(string cmd, string args, string workingDir = "")
        {
            var p = new Process();
            p.StartInfo.FileName = cmd;
            p.StartInfo.Arguments = args;
            p.StartInfo.CreateNoWindow = true;
            if (!string.IsNullOrEmpty(workingDir))
            {
                p.StartInfo.WorkingDirectory = workingDir;
            }

            // Only a process without administrator rights asks for elevation through the runas
            // verb. If the user declines, Process.Start throws and the calling method returns
            // false.
            var pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            if (!pricipal.IsInRole(WindowsBuiltInRole.Administrator))
            {
                p.StartInfo.Verb = "runas";
            }
            p.Start();
            // Blocks until the command exits.
            p.WaitForExit();
            p.Close();
            p.Dispose();
        }

        public bool SwitchAudioOuput(string processId, string speakerName)        {
            //切换输出之前先保存用户的输出
            if (!string.IsNullOrEmpty(speakerName))
            {
                // Only a switch to a named device saves the current one first. A switch with an
                // empty name, as ReceiveThread makes when "on" is false, keeps the device saved
                // earlier.
                SaveUserDevice();
            }

            try
            {
                // processId is only written to the log.
                Console.WriteLine("processId:" + processId + ",speakerName:" + speakerName);
                bool ret = SwitchDefaultDevice(speakerName);
                Console.WriteLine("SwitchDefaultDevice:" + ret);
                return ret;
            }
            catch (Exception e)
            {
                // A missing library or entry point throws here and is reported as false.
                Console.WriteLine("SwitchDefaultDevice error:" + e.Message);
            }
            return false;
        }

        public bool CheckVCardIsDef()        {
            try
            {
                bool ret = CheckIsDefault(VCARD_NAME);
                Console.WriteLine($"CheckVCardIsDef:{ret}");
                return ret;
            }
            catch (Exception e)
            {
                Console.WriteLine("CheckVCardIsDef error:" + e.Message);
            }
            return false;
        }

        public bool SaveUserDevice()
        {
            try
            {
                // The string argument selects the imported SaveUserDevice, not this overload.
                bool ret = SaveUserDevice(VCARD_NAME);
                Console.WriteLine($"SaveUserDevice:{ret}");
                return ret;
            }
            catch (Exception e)
            {
                Console.WriteLine("SaveUserDevice error:" + e.Message);
            }
            return false;
        }

        private string dllPath_vcard = "c:/fenriza/dll/VSCSDK.dll";


        public bool SetLicense()        {
            Console.WriteLine("SetLicense start" );
            // Licensing goes ahead only while the card is the default output.
            if (!CheckVCardIsDef())
            {
                return false;
            }
            if (_vsc == null)
            {
                _vsc = new VSCSDKLib.VSC();
            }

            _vsc.OpenInterface();
            _vsc.SetLicenseCode("YOUR-VSC-LICENSE-CODE");
            _vsc.CloseInterface();

            Console.WriteLine("SetLicense end");
            return true;
        }
    }
}
