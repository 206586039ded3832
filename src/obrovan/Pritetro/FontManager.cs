/*
 * Installs a font on Windows when no file of the same name is already in the system Fonts folder.
 * It copies the file there and adds its registry entry, each through a separate cmd command
 * started with an elevation request.
 */
using System;
using System.Diagnostics;
using System.IO;
using Debug = UnityEngine.Debug;

class FontManager
	{

		internal static void InstallFont(string fontFile)
		{
			if (File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), Path.GetFileName(fontFile))))
			{
				return;
			}

			if ( File.Exists(fontFile))
            {
				// A quote would end the quoted path inside the cmd line, and a percent sign would
				// trigger variable expansion, so such paths are skipped.
				if (fontFile.IndexOfAny(new char[] { '"', '%' }) >= 0)
				{
					return;
				}
				LaunchCmd(string.Format("copy /Y \"{0}\" \"%WINDIR%\\Fonts\" ",fontFile));
				FileInfo fi = new FileInfo(fontFile);
				// The registry value is named after the file without its extension, and its data
				// is the file name with extension.
				LaunchCmd(string.Format("reg add \"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts\" /v \"{0}\" /t REG_SZ /d \"{1}\" /f",Path.GetFileNameWithoutExtension(fontFile), fi.Name));
				Debug.LogWarning("Font installed but not visible before a computer or session restart");
			}
		}

		public static void LaunchCmd(string pCmd)
		{
			ProcessStartInfo info = new ProcessStartInfo("cmd.exe");

			info.Arguments =string.Format("/c {0}", pCmd);
			Debug.Log(info.Arguments);
			info.UseShellExecute = true; // need to set for admin install
			info.Verb = "runas"; // need to set for admin install

			// Process.Start can return null; the handle is disposed without waiting, so the
			// command may still be running when this returns.
			Process.Start(info)?.Dispose();
		}
	}
