using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.IO;
using System.Threading;
using VirtualHID;
using Microsoft.Win32;
using System.Security.Permissions;
using System.Runtime.InteropServices;

namespace EyeRIS.Driver.Installer
{
    /// <summary>
    /// Class that get necesary information from system
    /// to determine OS and arch type.
    /// </summary>
    public class InstallEyeRISDriverE3 : IDisposable
    {
        /// <summary>
        /// Resolved from the DriverHelper native library with the cdecl convention; a count above
        /// zero is treated as "found".
        /// </summary>
        [DllImport("DriverHelper", CallingConvention = CallingConvention.Cdecl)]
        public static extern int existsDriverStartsWith(string name);

        //driver_os_folder =  XP Vista, win7, win8
        //driver_arch_folder = (32,64)
        // used to define the files that will
        // be installed according with your system.
        public string CurrentOS()
        {
            Version v = Environment.OSVersion.Version;

            // Only XP, Vista, 7 and 8 or later on NT 6 are recognised; any other version,
            // including a major version above 6, yields null.
            if (v.Major == 5 && v.Minor == 1)
                return ("XP");
            else if (v.Major == 6 && v.Minor == 0)
                return ("Vista");
            else if (v.Major == 6 && v.Minor == 1)
                return ("win7");//The NT version of Windows 7 has version number 6.1. 
            else if (v.Major == 6 && v.Minor >= 2)
                return ("win8");//The NT version of Windows 8 is 6.2.
            else
                return null;
        }

        #region Properties

        private IWin32Window Owner;

        private string DeviceID_MT = "\"{61E08B9D-3633-416a-B153-4647FCA67D5B}\\HID_DEVICE\"";
        private string DeviceID_Sensor = @"USB\VID_04B4&PID_B162";

        private ProcessStartInfo startInfo;
        private string Arch;
        /// <summary>
        /// Captured when the field initialiser runs, before the constructor changes folders, so
        /// Dispose can return to the folder the caller started in.
        /// </summary>
        string InitDir = Directory.GetCurrentDirectory();

        #endregion



        /// <summary>
        /// Initializes a new instance of the <see cref="InstallEyeRISDriverE3"/> class.
        /// </summary>

        public InstallEyeRISDriverE3()
        {
            string driver_os_folder = "E3";

            string driver_arch_folder = "x86";
            string dir = "win";

            // The architecture is inferred from the CPU description text: anything that does not
            // contain "x86" selects the x64 driver folder.
            if (!Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").Contains("x86"))
                driver_arch_folder = "x64";

            startInfo = new ProcessStartInfo();
            try
            {
                // Relative to the current folder, for example win/E3/x64. The batch files run
                // later are resolved against this folder.
                Directory.SetCurrentDirectory(dir + "/" + driver_os_folder + "/" + driver_arch_folder);

                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.ErrorDialog = false;
                // Redirecting standard output requires UseShellExecute to be false.
                startInfo.UseShellExecute = false;

            }
            catch (DirectoryNotFoundException ex)
            {
                MessageBox.Show(
                    "Directory: '" + driver_arch_folder + "' not found! \n " + dir + "/" + driver_os_folder + "/" + driver_arch_folder,
                    "Directory not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A missing driver folder ends the whole process with exit code 0, so a caller
                // cannot tell it apart from success.
                Environment.Exit(0);

            }

        }
        /// <summary>
        /// Starts the installation procedure.
        /// </summary>
        /// <param name="owner">The owner.</param>

        public void Start(IWin32Window owner)
        {
            Owner = owner;
            // For E3 only the sensor driver is installed; Install_MT is not called from here.
            Install_Sensor();


        }
        private void InstallGenericFromBat(string bat)
        {
            Process p = new Process();
            p.StartInfo = new ProcessStartInfo()
            {
                FileName = bat,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true,
            };
            p.Start();
            // Read all output first, so the script cannot block on a full output pipe.
            p.StandardOutput.ReadToEnd();
            // Blocks until the script finishes. The script's exit code is not checked, so a failed
            // install is not reported.
            p.WaitForExit();
            p.Dispose();
            // Gives the newly installed device time to register before the next step.
            Thread.Sleep(500); //wait for the device to appear.

        }

        private void Install_MT()
        {
            string arch = "x86";
            if (!Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").Contains("x86"))
                arch = "x64";

            if (OSInfo.Instance.IsWin7)
            {
                // CreateSubKey opens the key if it already exists, so repeating the install
                // overwrites the value without error.
                var key = Registry.CurrentUser
                                 .CreateSubKey(@"Software\Policies\Microsoft\TabletPC");
                key.SetValue("TurnOffPenFeedback", 1, RegistryValueKind.DWord);
                key.Close();
                key.Dispose();

                // Climbs from win/<model>/<arch> back to win, then enters the HID folder for this
                // architecture. This works only while the current folder is still the one the
                // constructor chose.
                Directory.SetCurrentDirectory("../../hid_win7/" + arch);
            }
            else
            {
                Directory.SetCurrentDirectory("../../hid/" + arch);                
            }
            InstallGenericFromBat("Install_driver_MT.bat");
        }

        private void Install_Sensor()
        {
            InstallGenericFromBat("Install_driver_Sensor.bat");
        }

        private void EnableDevice()
        {
            startInfo.FileName = "devcon";
            startInfo.Arguments = "enable " + DeviceID_MT;
            var result = ProcessCommand("Enabling the device.");

            if (result == null)
                Environment.Exit(0);
        }

        private void DisableDevice()
        {
            startInfo.FileName = "devcon";
            startInfo.Arguments = "disable " + DeviceID_MT;

            var result = ProcessCommand("Disabling the device.");

            if (result == null)
                Environment.Exit(0);
        }

        /// <summary>
        /// Gets a value indicating whether [already installed_ sensor].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [already installed_ sensor]; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAlreadyInstalled_Sensor
        {
            get
            {
                // True if either driver name prefix is present.
                return
                    existsDriverStartsWith("Solvenex Board") > 0 ||
                    existsDriverStartsWith("Solvenex Visual") > 0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [already installed_ MT].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [already installed_ MT]; otherwise, <c>false</c>.
        /// </value>
        public static bool IsAlreadyInstalled_MT
        {
            get
            {
                return HidDriver.IsInstalled;
            }
        }

        /// <summary>
        /// Processes the command.
        /// </summary>
        /// <param name="name">The name of the action.</param>
        /// <returns></returns>
        string ProcessCommand(string name)
        {
            try
            {
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    // Pause taken after devcon exits, before its output is read.
                    Thread.Sleep(300);
                    return process.StandardOutput.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("An error occured while installation.\n" +
                                "Last action: " + name + "\n" +
                                ex.Message, "Install Error", MessageBoxButtons.OK, MessageBoxIcon.Error);

                // Returning null tells EnableDevice and DisableDevice to exit the process.
                return null;
            }
        }
        public void Dispose()
        {
            // Restores the working folder so paths in the calling code resolve as they did before
            // the installer ran.
            Directory.SetCurrentDirectory(InitDir);
        }
    }
}
