/*
 * Shows a small fixed, topmost window with a marquee bar while a background worker installs
 * drivers, then ends the process. On win8, win8.1 or win10 it first lists the driver store with
 * pnputil -e and force-deletes each oem package whose next output line matches a fixed publisher
 * string. With no arguments it tries the E2 and E3 sensor installs and the hid MT install in turn.
 * Otherwise the first argument goes to a single Start call. The form itself is handed to each
 * install call.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;

namespace EyeRIS.Driver.Installer
{
	public class InstallForm : Form
	{
		private IContainer components;
		private Label StatusLabel;
		private ProgressBar progressBar1;

		String publisherName = "Solvenex";
		public InstallForm(string[] args)
		{
			InitializeComponent();
			// These overwrite the designer defaults, so they must come after InitializeComponent.
			this.StatusLabel.Text = LangSource.Get("InstallationText");
			this.Text = LangSource.Get("InstallationTitle");
			if (args.Length >= 0)
			{
				// The work runs off the UI thread so the form keeps painting; the worker ends the
				// process itself with Environment.Exit, so no completion handler is attached.
				BackgroundWorker backgroundWorker = new BackgroundWorker();
				backgroundWorker.DoWork += delegate
				{
					String OS = InstallEyeRISDriver.CurrentOS();
					System.Console.WriteLine(OS);
					// Win8 and win10 need to remove already installed driver
					if (OS == "win8" || OS == "win8.1" || OS == "win10")
					{

						// Store cleanup runs before any install, and the pause gives the last
						// delete time to settle.
						CleanDriverStorage(publisherName);
						Thread.Sleep(300);
					}

					if (args.Length == 0)
					{
						try
						{
							// Each install has its own try block, so a failure in one still lets
							// the next one run.
							new InstallEyeRISDriver("E2").Install_Sensor(this);
						}
						catch (Exception)
						{
						}
						try
						{
							new InstallEyeRISDriver("E3").Install_Sensor(this);
						}
						catch (Exception)
						{
						}
						try
						{
							new InstallEyeRISDriver("hid").Install_MT(this);
						}
						catch (Exception)
						{
						}
					}
					else
						new InstallEyeRISDriver(args[0]).Start(this);
					Thread.Sleep(300); //ensure pnputil is finished before exiting
					// Exits with code 0 once the chosen installs return, whatever they did.
					Environment.Exit(0);
				};
				backgroundWorker.RunWorkerAsync();
			}
		}


			public void CleanDriverStorage(string publisherName)
			{
				System.Console.WriteLine("Clean driver storage for publisher: " + publisherName);
				// Points the working directory at the installer's folder, so the relative
				// File.Exists check below looks beside the executable.
				Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath));

				// Run pnputil -e command to list the installed drivers  
				var pnputil = new System.Diagnostics.Process();

				pnputil.StartInfo.FileName = "pnputil";
				//if it is a 32bit platform rename pnputil
				if (Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").Contains("x86"))
				{
					pnputil.StartInfo.FileName = "pnputil32";
				}
				pnputil.StartInfo.Arguments = "-e";
				pnputil.StartInfo.CreateNoWindow = true;
				pnputil.StartInfo.UseShellExecute = false;
				pnputil.StartInfo.RedirectStandardOutput = true;
				if (File.Exists("PnPutil.exe"))
				{
					pnputil.Start();
				}
				else
				{
					System.Console.WriteLine("pnputil.exe is not present locally");
					return;
				}
				// Output is read to the end before waiting, so a full output pipe cannot stall
				// pnputil.
				string output = pnputil.StandardOutput.ReadToEnd();
				pnputil.WaitForExit(5000);
				pnputil.Dispose();

				string[] lines = output.Split('\n');

				string lastline = "";
				System.Collections.Generic.List<string> oemfilenames = new System.Collections.Generic.List<string>();
				foreach (String line in lines)
				{
					// Example: for "Published name : oem12.inf\r" followed by a provider line that
					// matches, lastline holds the oem12 line when the match is seen, so it is
					// kept.
					if (line.ToLower().Contains("solvenex"))
					{
						//The oem file name is on previous line of publisher name
						if (lastline.ToLower().Contains("oem"))
						{
							oemfilenames.Add(lastline);
							System.Console.WriteLine(" delete " + lastline);
						}
					}
					lastline = line;
				}


				//try to de-install the driver using the driver file name  eg pnputil -d -f xx.inf
				foreach (String oemfilename in oemfilenames)
				{
					// Run pnputil -d -f command to delete drivers  
					var d_pnputil = new System.Diagnostics.Process();

					d_pnputil.StartInfo.FileName = "pnputil";
					//if it is a 32bit platform rename pnputil
					if (Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").Contains("x86"))
					{
						d_pnputil.StartInfo.FileName = "pnputil32";
					}

					// Only the oemN.inf name after the colon is passed; Trim removes the padding
					// and the trailing '\r' that splitting on '\n' leaves.
					d_pnputil.StartInfo.Arguments = "-f -d " + oemfilename.Split(':')[1].Trim();
					System.Console.WriteLine("deleting " + d_pnputil.StartInfo.Arguments);
					d_pnputil.StartInfo.CreateNoWindow = true;
					d_pnputil.StartInfo.UseShellExecute = false;
					d_pnputil.Start();
					// Each delete waits up to 2 seconds, and the result of the wait is not
					// checked.
					d_pnputil.WaitForExit(2000);
					d_pnputil.Dispose();

				}
			}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: a 158x62 window at screen centre with the label above the marquee bar,
		/// and no maximize or minimize box.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(InstallForm));
			this.StatusLabel = new Label();
			this.progressBar1 = new ProgressBar();
			this.SuspendLayout();
			// 
			// StatusLabel
			// 
			this.StatusLabel.AutoSize = true;
			this.StatusLabel.Location = new Point(13, 13);
			this.StatusLabel.Name = "StatusLabel";
			this.StatusLabel.Size = new Size(93, 13);
			this.StatusLabel.TabIndex = 0;
			this.StatusLabel.Text = "Installing Drivers...";
			this.StatusLabel.TextAlign = ContentAlignment.TopCenter;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new Point(16, 31);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(130, 23);
			this.progressBar1.Style = ProgressBarStyle.Marquee;
			this.progressBar1.TabIndex = 1;
			this.progressBar1.Value = 100;
			// 
			// InstallForm
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(158, 62);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.StatusLabel);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InstallForm";
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Installation";
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

	}
}
