/*
 * Starts vCoach.exe from this program's own directory, but only if that directory is under Program
 * Files or exactly matches a string value in the AllowedLocations registry key. Main quotes the
 * incoming arguments and creates a randomly named folder under the temp path. It passes that
 * folder to SetFolderPr and then to the child as a final tempdir= argument. After the child exits,
 * Main deletes the folder and returns the child's exit code; it returns -1 if the location check
 * fails or SetFolderPr returns zero, and a Win32Exception's native error code if that exception is
 * thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace vCoachLaunch {
	class Program
	{
		[DllImport("checkdir.dll")]
		public static extern int SetFolderPr(string sFolderPath);

		static int Main(string[] args) 
		{
			if (!InSecuredLocation())
				return -1;

			// Example: the argument C:\dir\ becomes "C:\dir\\" plus a space, so the doubled
			// backslash cannot escape the closing quote.
			string cl = "";
			// Each argument is wrapped in quotes; its quotes, and the backslashes before them or
			// before the closing quote, are escaped, so the application gets it as given.
			foreach (string s in args)
				cl += "\"" + Regex.Replace(Regex.Replace(s, @"(\\*)""", @"$1$1\"""), @"(\\+)\z", "$1$1") + "\" ";
				
			int ret = -1;

			using (Process proc = new Process()) {
				try {
					string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					proc.StartInfo.FileName = currDir + "\\vCoach.exe";

					// Creation temps directory
					String tempDir = Path.GetTempPath();
					String newTempName = Path.GetRandomFileName();
					newTempName = tempDir + newTempName;
					try {
						if (!Directory.Exists(newTempName))
							Directory.CreateDirectory(newTempName);

						if(SetFolderPr(newTempName) == 0)
							return ret;

						// The loop leaves a trailing space before this argument, and the quotes
						// keep a temp path containing spaces as one argument.
						cl += "\"tempdir=" + newTempName + "\"";
					
						proc.StartInfo.Arguments = cl;
						proc.Start();
						// wait
						proc.WaitForExit();

						// Delete temp dir
						try
						{
							if (Directory.Exists(newTempName))
								Directory.Delete(newTempName, true);
						}
						catch (Exception ex)
						{
							// A failed delete is only traced, so the child's exit code is still
							// returned.
							Trace.WriteLine(ex.Message);
						}

						ret = proc.ExitCode;
					}
					catch (System.ComponentModel.Win32Exception ex)
					{
						ret = ex.NativeErrorCode;
					}

				}
				finally {
					if (proc != null)
						proc.Dispose();
				}

				return ret;
			}
		}

		static private bool InSecuredLocation()
		{
			string pf = Environment.GetFolderPath (Environment.SpecialFolder.ProgramFiles);
			string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			DirectoryInfo dir = new DirectoryInfo(currDir);
			while (dir != null)
			{
				// Walking up through the parents lets any subfolder of Program Files pass; the
				// comparison ignores case.
				if(string.Compare(dir.FullName, pf, true) == 0)
					return true;

				dir = dir.Parent;
			}

			// Extracting allowed locations from registry
			RegistryKey RegKeyVcoach = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Dalrodor\vCoach\AllowedLocations");
			if (RegKeyVcoach == null)
				return false;

			string[] valueNames = RegKeyVcoach.GetValueNames();
			foreach (string valueName in valueNames) 
			{
				RegistryValueKind valueKind = RegKeyVcoach.GetValueKind(valueName);
				if (valueKind == RegistryValueKind.String || valueKind == RegistryValueKind.ExpandString)
				{
					string val = RegKeyVcoach.GetValue(valueName) as string;
					// Unlike Program Files, a registry entry matches only the exact directory and
					// not its subfolders; GetValue returns ExpandString values already expanded.
					if (string.Compare(val, currDir, true) == 0)
					{
						RegKeyVcoach.Close();
						return true;
					}
				}
			}

			RegKeyVcoach.Close();
			return false;

		}
	}
}
