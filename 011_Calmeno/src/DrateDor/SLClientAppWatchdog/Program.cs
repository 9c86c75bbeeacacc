/*
 * Launches a packaged client from its folder, preferring a Silverlight XAP and falling back to an
 * Adobe AIR player. Main first makes sure Silverlight 4 or later is present, running a bundled
 * installer otherwise, even if no XAP turns out to exist. It then hands the first *.xap in the
 * current working directory to sllauncher.exe in emulation mode. Without a XAP, the AIR path needs
 * a data folder, installs AIR from a bundled installer if its shared folder is missing, and starts
 * data\airplayer.exe. A missing launcher, data folder or player is reported in a message box and
 * nothing is started.
 */
using System; 
using System.Diagnostics; 
using System.IO; 
using System.Linq; 
using System.Windows.Forms;
using Calmeno.Player.OfflineBootstrap.Properties; 
using Microsoft.Win32;

namespace Calmeno.DrateDor.SLClientAppWatchdog
{
    internal class Program
    {
        private static void Main(string[] args)
        {
            // silverlight check
            CheckSilverlightVersion();

            // find xap
            var dr = new DirectoryInfo(Directory.GetCurrentDirectory());
            // Only the first match is used; with several XAP files, the one chosen depends on
            // enumeration order.
            var xap = dr.EnumerateFiles("*.xap").FirstOrDefault();
            if (xap == null)
            {
                // adobe air start
                AdobeAirAppStart();
                return;
            }

            // sllauncher path
            var silverlightLauncher = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) +
                      "\\Microsoft Silverlight\\sllauncher.exe";
            if (!File.Exists(silverlightLauncher))
            {
                silverlightLauncher = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) +
                          "\\Microsoft Silverlight\\sllauncher.exe";
            }
            if (!File.Exists(silverlightLauncher))
            {
                MessageBox.Show("Cannot find sllauncher.exe tool on your machine. Please, install Silverlight 4 or higher!");
                return;
            }

            // silverlight start
            var arg = String.Format("/overwrite /emulate:\"{0}\" /origin:\"file:///{0}\"", xap.FullName);
            Process.Start(silverlightLauncher, arg);
        }

        private static void CheckSilverlightVersion()
        {
            int versionMajor = 0;

            // get version from registry
            RegistryKey slkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Silverlight");
            // The Wow6432Node key, where a 32-bit install is recorded on 64-bit Windows, is read
            // before the native key.
            if (slkey == null)
            {
                slkey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Silverlight");
            }

            if (slkey != null)
            {
                var slversion = slkey.GetValue("Version") as string;
                if (!string.IsNullOrEmpty(slversion))
                {
                    // Only the major part counts: "5.1.50918.0" gives 5 and skips the installer,
                    // while a missing, empty or unparsable value leaves 0 and triggers it.
                    int.TryParse(slversion.Split('.')[0], out versionMajor);
                }
            }

            // install silverlight if current version less than 4.0
            if (versionMajor >= 4)
                return;

            InstallSilverlight();
        }

        /// <summary>
        /// Start silverlight installation
        /// </summary>
        private static void InstallSilverlight()
        {
            // The path is resolved against the current working directory, while the AIR helpers
            // use the application base directory; a missing installer is skipped with no message.
            var slInstutility = Directory.GetCurrentDirectory() + "\\silverlight.exe";
            if (!File.Exists(slInstutility))
                return;
            Process silverlightInstall = Process.Start(slInstutility);
            if (silverlightInstall != null)
            {
                // Blocking here keeps Main from looking for the launcher until the installation
                // has finished.
                silverlightInstall.WaitForExit();
            }
        }

        private static bool CheckAdobeAirInstalled()
        {
            var airFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
            // The presence of this shared folder alone counts as AIR being installed; no version
            // is checked.
            airFolder = airFolder + "\\Adobe AIR";
            if (!Directory.Exists(airFolder))
                return false;

            return true;
        }

        private static bool InstallAdobeAir()
        {
            var adobeInstutility = AppDomain.CurrentDomain.BaseDirectory + "AdobeAIRInstaller.exe";
            if (!File.Exists(adobeInstutility))
                return false;

            var adobeAirInstall = Process.Start(adobeInstutility);
            if (adobeAirInstall != null)
            {
                adobeAirInstall.WaitForExit();
            }

            // True only means the installer was found and run; its exit code is not examined.
            return true;
        }

        private static void AdobeAirAppStart()
        {
            var adFolderPath = AppDomain.CurrentDomain.BaseDirectory + "data";
            if (!Directory.Exists(adFolderPath))
            {
                MessageBox.Show("Cannot find data dirrectory on your machine.");
                return;
            }

            if (!CheckAdobeAirInstalled())
            {
                if (!InstallAdobeAir())
                {
                    MessageBox.Show("Cannot install adobe air tool on your machine.");
                    return;
                }
            }

            var adExePath = adFolderPath + "\\airplayer.exe";
            if (!File.Exists(adExePath))
            {
                MessageBox.Show("Cannot find airplayer.exe tool on your machine.");
                return;
            }

            // The player is started without arguments, and the watchdog then returns from Main.
            Process.Start(adExePath);
        }
    }
}
