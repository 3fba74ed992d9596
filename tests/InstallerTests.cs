using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace EyeRIS.Driver.Installer.Tests
{
	/// <summary>
	/// Runs the installer against a fresh driver store folder. The tests share the process's
	/// environment and working folder, so they stay in one class and run one after another.
	/// </summary>
	public class InstallerTests : IDisposable
	{
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		static readonly string BuiltDir = Path.Combine(Root, "bin/Debug/net48");

		readonly string Store = Path.Combine(Path.GetTempPath(), "driverstore-" + Guid.NewGuid().ToString("N"));
		readonly string StartDir = Directory.GetCurrentDirectory();

		public InstallerTests()
		{
			Directory.CreateDirectory(Store);
			Environment.SetEnvironmentVariable("DRIVER_STORE", Store);
			Environment.SetEnvironmentVariable("PROCESSOR_IDENTIFIER", "Intel64 Family 6 Model 158 Stepping 10, GenuineIntel");
			Environment.SetEnvironmentVariable("MONO_IOMAP", "all");
			string path = Environment.GetEnvironmentVariable("PATH");
			if (!path.StartsWith(Path.Combine(Root, "stubs")))
				Environment.SetEnvironmentVariable("PATH", Path.Combine(Root, "stubs") + ":" + path);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(StartDir);
			Directory.Delete(Store, true);
		}

		/// <summary>Runs Installer.exe from its folder, as the README starts it, with a time limit.</summary>
		static int RunInstaller(string exeDir, params string[] args)
		{
			var info = new ProcessStartInfo("mono", string.Join(" ", new[] { "Installer.exe" }.Concat(args)))
			{
				WorkingDirectory = exeDir,
				UseShellExecute = false,
			};
			using (var process = Process.Start(info))
			{
				if (!process.WaitForExit(60000))
				{
					process.Kill();
					Assert.Fail("Installer.exe did not exit within 60 s");
				}
				return process.ExitCode;
			}
		}

		/// <summary>Copies the files of the folder from, less the file named leaveOut, into the folder copy.</summary>
		static string CopyFolder(string from, string copy, string leaveOut)
		{
			Directory.CreateDirectory(copy);
			foreach (string file in Directory.GetFiles(from).Where(f => Path.GetFileName(f) != leaveOut))
				File.Copy(file, Path.Combine(copy, Path.GetFileName(file)), true);
			return copy;
		}

		/// <summary>Saves a win/ package into the store as the next oemN.inf.</summary>
		void AddPackage(string model, string inf)
		{
			File.Copy(Path.Combine(Root, "win", model, "x64", inf), Path.Combine(Store, "oem" + Directory.GetFiles(Store).Length + ".inf"));
		}

		/// <summary>The DeviceDesc lines of the packages in the store, sorted.</summary>
		string[] StoredDevices()
		{
			return Directory.GetFiles(Store)
				.SelectMany(File.ReadAllLines)
				.Where(line => line.StartsWith("DeviceDesc="))
				.OrderBy(line => line, StringComparer.Ordinal)
				.ToArray();
		}

		/// <summary>A stale Solvenex package and one of another provider.</summary>
		void AddOldPackages()
		{
			AddPackage("E4", "Sensor.inf");
			File.WriteAllText(Path.Combine(Store, "oem1.inf"), "[Version]\r\nClass=Mouse\r\nProvider=Other\r\n[Strings]\r\nDeviceDesc=\"Other Mouse\"\r\n");
		}

		[Fact]
		public void NoArgumentCleansSolvenexPackagesAndInstallsE2E3AndMultitouch()
		{
			AddOldPackages();
			Assert.Equal(0, RunInstaller(BuiltDir));
			Assert.Equal(new[]
			{
				"DeviceDesc=\"Other Mouse\"",
				"DeviceDesc=\"Solvenex Board Sensor E2\"",
				"DeviceDesc=\"Solvenex Multitouch\"",
				"DeviceDesc=\"Solvenex Visual Sensor E3\"",
			}, StoredDevices());
		}

		[Fact]
		public void WithoutLocalPnPutilNothingIsCleaned()
		{
			// A copy of the build output without PnPutil.exe, three levels below the root as well.
			string copy = CopyFolder(BuiltDir, Path.Combine(Root, "obj/no-pnputil/net48"), "PnPutil.exe");
			AddOldPackages();

			Assert.Equal(0, RunInstaller(copy, "E3"));
			Assert.Equal(new[]
			{
				"DeviceDesc=\"Other Mouse\"",
				"DeviceDesc=\"Solvenex Multitouch\"",
				"DeviceDesc=\"Solvenex Visual Sensor E3\"",
				"DeviceDesc=\"Solvenex Visual Sensor E4\"",
			}, StoredDevices());
		}

		[Fact]
		public void ModelArgumentInstallsThatSensorAndMultitouch()
		{
			Assert.Equal(0, RunInstaller(BuiltDir, "E4"));
			Assert.Equal(new[]
			{
				"DeviceDesc=\"Solvenex Multitouch\"",
				"DeviceDesc=\"Solvenex Visual Sensor E4\"",
			}, StoredDevices());
		}

		[Fact]
		public void InstalledChecksFollowTheStore()
		{
			Assert.False(InstallEyeRISDriver.IsAlreadyInstalled_Sensor);
			Assert.False(InstallEyeRISDriver.IsAlreadyInstalled_MT);

			AddPackage("E3", "Sensor.inf");
			Assert.True(InstallEyeRISDriver.IsAlreadyInstalled_Sensor);
			Assert.False(InstallEyeRISDriver.IsAlreadyInstalled_MT);

			File.Delete(Path.Combine(Store, "oem0.inf"));
			AddPackage("E2", "Sensor.inf");
			AddPackage("hid", "MT.inf");
			Assert.True(InstallEyeRISDriver.IsAlreadyInstalled_Sensor);
			Assert.True(InstallEyeRISDriver.IsAlreadyInstalled_MT);
		}

		[Fact]
		public async Task BothInstallersReadAScriptsOutputToTheEnd()
		{
			// A win tree inside the store folder, with the build output three levels below it. Its
			// E3 script writes far more than a pipe holds before it installs the sensor.
			string arch = Path.Combine(Store, "win/E3/x64");
			string bat = Path.Combine(arch, "Install_driver_Sensor.bat");
			Directory.CreateDirectory(arch);
			File.Copy(Path.Combine(Root, "win/E3/x64/Sensor.inf"), Path.Combine(arch, "Sensor.inf"));
			File.WriteAllText(bat, "#!/bin/sh\nseq 100000\npnputil -i -a Sensor.inf\n");
			CopyFolder(Path.Combine(Root, "win/hid/x64"), Path.Combine(Store, "win/hid/x64"), null);
			Process.Start("chmod", "755 " + bat).WaitForExit();

			Assert.Equal(0, RunInstaller(CopyFolder(BuiltDir, Path.Combine(Store, "bin/Debug/net48"), null), "E3"));
			Directory.SetCurrentDirectory(Store);
			Task e3 = Task.Run(() => new InstallEyeRISDriverE3().Start(null));
			Assert.Same(e3, await Task.WhenAny(e3, Task.Delay(30000)));
			Assert.Equal(new[]
			{
				"DeviceDesc=\"Solvenex Multitouch\"",
				"DeviceDesc=\"Solvenex Visual Sensor E3\"",
				"DeviceDesc=\"Solvenex Visual Sensor E3\"",
			}, StoredDevices());
		}

		[Fact]
		public void E3InstallerInstallsTheE3SensorAndReturnsToItsFolder()
		{
			Directory.SetCurrentDirectory(Root);
			var installer = new InstallEyeRISDriverE3();
			installer.Start(null);
			Assert.Equal(new[] { "DeviceDesc=\"Solvenex Visual Sensor E3\"" }, StoredDevices());

			installer.Dispose();
			Assert.Equal(Root, Directory.GetCurrentDirectory());
		}
	}
}
