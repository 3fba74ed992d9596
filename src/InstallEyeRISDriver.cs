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
    public class InstallEyeRISDriver : IDisposable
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
        public static string CurrentOS()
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
        /// Read before the constructor body runs, so it holds the caller's folder. The
        /// constructor's climb three levels up starts from here, and Dispose returns here.
        /// </summary>
        string InitDir = Directory.GetCurrentDirectory();

        #endregion



        /// <summary>
        /// Initializes a new instance of the <see cref="InstallEyeRISDriver"/> class.
        /// </summary>
        /// <param name="driver_os_folder">The model folder below win, for example E4 or hid.</param>

        public InstallEyeRISDriver(string driver_os_folder)
        {
            string driver_arch_folder = "x86";
            string dir = "win";

            // Any CPU description without "x86" is treated as x64.
            if (!Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").Contains("x86"))
                driver_arch_folder = "x64";

            startInfo = new ProcessStartInfo();
            try
            {
                // Goes three levels up from the starting folder, for example from C:\a\b\c\d to
                // C:\a, so that the win tree below is found from a build output folder.
                Directory.SetCurrentDirectory(InitDir + @"\..\..\..");
                Directory.SetCurrentDirectory(dir + "/" + driver_os_folder + "/" + driver_arch_folder);

                startInfo.CreateNoWindow = true;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.ErrorDialog = false;
                startInfo.UseShellExecute = false;

            }
            catch (DirectoryNotFoundException ex)
            {
                MessageBox.Show(
                    "Directory: '" + driver_arch_folder + "' not found! \n " + dir + "/" + driver_os_folder + "/" + driver_arch_folder,
                    "Directory not found", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // A missing driver folder ends the whole process with exit code 0.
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
            Install_Sensor(owner);
            // The order matters. Install_MT resolves ../../hid paths relative to win/E4/<arch>, so
            // it must run while the constructor's folder is still current. After it runs, the
            // current folder is the HID one until Dispose.
            Install_MT(owner);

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
            // The script's exit code is ignored, so a failed install is not reported.
            p.WaitForExit();
            p.Dispose();
            // Gives the newly installed device time to register before the next step.
            Thread.Sleep(500); //wait for the device to appear.

        }

        public void Install_MT(IWin32Window owner)
        {
            Owner = owner;
            string arch = "x86";
            if (!Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").Contains("x86"))
                arch = "x64";

            if (OSInfo.Instance.IsWin7)
            {
                // Turns off pen feedback on Windows 7 for the current user. CreateSubKey opens the
                // key if it already exists.
                var key = Registry.CurrentUser
                                 .CreateSubKey(@"Software\Policies\Microsoft\TabletPC");
                key.SetValue("TurnOffPenFeedback", 1, RegistryValueKind.DWord);
                key.Close();
                key.Dispose();

                // Goes up from win/E4/<arch> to win, then into the Windows 7 HID driver folder.
                Directory.SetCurrentDirectory("../../hid_win7/" + arch);
            }
            else
            {
                Directory.SetCurrentDirectory("../../hid/" + arch);                
            }
            InstallGenericFromBat("Install_driver_MT.bat");
        }

        public void Install_Sensor(IWin32Window owner)
        {
            Owner = owner;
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
