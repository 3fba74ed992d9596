using System.Collections.Generic;

namespace EyeRIS.Driver.Installer
{
	/// <summary>
	/// The texts the forms show, by name.
	/// </summary>
	public static class LangSource
	{
		static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
		{
			{ "InstallationText", "Installing Drivers..." },
			{ "InstallationTitle", "Installation" },
		};

		public static string Get(string name)
		{
			return Texts[name];
		}
	}
}
