/*
 * Turns Unity's Application.platform into the matching EvmevoPlatform name, computing it on the
 * first read of Name and caching it in a static field; platforms outside the list report
 * "Unsupported", which IsEvmevoSupported compares against.
 */
namespace evmevo
{
    /// <summary>
    /// Static class used to determine the current platform the app is running at
    /// </summary>
    public static class CurrentRuntimePlatform
    {
        private const string Unsupported = "Unsupported";

        public static string Name
        {
            get
            {
                // An empty string means not yet computed; GetRuntimePlatform returns a non-empty
                // name in every case, so the lookup happens once.
                if (string.IsNullOrEmpty(currentPlatform))
                {
                    currentPlatform = GetRuntimePlatform();
                }
                return currentPlatform;
            }
        }

        public static bool IsEvmevoSupported { get { return Name != Unsupported; } }

        private static string currentPlatform = "";

        private static string GetRuntimePlatform()
        {
            // Matches on the RuntimePlatform name as a string; editor and player values of OSX,
            // Windows and Linux map to the same platform, so play mode in the editor reports the
            // host desktop.
            string applicationPlatform = UnityEngine.Application.platform.ToString();

            if (applicationPlatform == "Android")
            {
                return EvmevoPlatform.Android.ToString();
            }
            else if (applicationPlatform == "IPhonePlayer")
            {
                return EvmevoPlatform.iOS.ToString();
            }
            else if (applicationPlatform == "OSXPlayer" || applicationPlatform == "OSXEditor")
            {
                return EvmevoPlatform.OSX.ToString();
            }
            else if (applicationPlatform == "WindowsPlayer" || applicationPlatform == "WindowsEditor")
            {
                return EvmevoPlatform.Windows.ToString();
            }
            else if (applicationPlatform == "LinuxPlayer" || applicationPlatform == "LinuxEditor")
            {
                return EvmevoPlatform.Linux.ToString();
            }
            else if (applicationPlatform == "tvOS")
            {
                return EvmevoPlatform.tvOS.ToString();
            }
            else if (applicationPlatform == "WSAPlayerX64" || applicationPlatform == "MetroPlayerX64" ||
                applicationPlatform == "WSAPlayerX86" || applicationPlatform == "MetroPlayerX86" ||
                applicationPlatform == "WSAPlayerARM" || applicationPlatform == "MetroPlayerARM")
            {
                return EvmevoPlatform.UWP.ToString();
            }
            else if (applicationPlatform == "XboxOne")
            {
                return EvmevoPlatform.XboxOne.ToString();
            }
            else if (applicationPlatform == "PS4")
            {
                return EvmevoPlatform.PS4.ToString();
            }
            else if (applicationPlatform == "PS5")
            {
                return EvmevoPlatform.PS5.ToString();
            }
            // Any other value, for example WebGLPlayer, ends here.
            return Unsupported;
        }
    }
}
