/*
 * Shows the install form, passing it the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace EyeRIS.Driver.Installer
{
	static class Program
	{
		/// <summary>
		/// Windows Forms needs a single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			Application.Run(new InstallForm(args));
		}
	}
}
