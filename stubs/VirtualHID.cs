// Stand-in for the VirtualHID library of the Windows multitouch (MT) driver: reads the driver
// store folder named by DRIVER_STORE (default /tmp/driverstore) in place of the system's devices.
using System;
using System.IO;
using System.Linq;

namespace VirtualHID
{
	public static class HidDriver
	{
		const string HardwareId = @"{61E08B9D-3633-416a-B153-4647FCA67D5B}\HID_DEVICE";

		/// <summary>True when a package in the driver store carries the MT hardware id.</summary>
		public static bool IsInstalled
		{
			get
			{
				string store = Environment.GetEnvironmentVariable("DRIVER_STORE") ?? "/tmp/driverstore";
				return Directory.Exists(store) &&
					Directory.GetFiles(store).Any(f => File.ReadAllText(f).Contains(HardwareId));
			}
		}
	}

	public class OSInfo
	{
		public static readonly OSInfo Instance = new OSInfo();

		/// <summary>Windows 7 is NT version 6.1.</summary>
		public bool IsWin7
		{
			get
			{
				Version v = Environment.OSVersion.Version;
				return v.Major == 6 && v.Minor == 1;
			}
		}
	}
}
