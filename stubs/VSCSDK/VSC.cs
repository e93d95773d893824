// Stand-in for VSCSDKLib.VSC, the control object of the virtual sound card SDK (a device driver),
// which cannot be had here. It keeps the state that UnityWinNotify's AudioManager sets on it and
// drives no device: no driver is restarted and no licence code is checked or granted.
namespace VSCSDKLib
{
    public class VSC
    {
        private bool isOpen;
        private string licenseCode;

        public int InstanceCount { get; set; }

        public void OpenInterface()
        {
            isOpen = true;
        }

        public void SetLicenseCode(string code)
        {
            licenseCode = code;
        }

        public void CloseInterface()
        {
            isOpen = false;
        }

        public void RestartDriver()
        {
        }
    }
}
