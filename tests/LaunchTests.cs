/*
 * Checks that vCoachLaunch.exe runs its target only from a folder listed under a registry key. The
 * test registers the test binaries folder, runs the launcher with arguments that need careful
 * quoting, and removes the registry value again. It then checks the exit code and the echoed
 * output. Finally it copies the same binaries into an unregistered temporary folder and expects
 * the launcher to refuse.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace Renvinix.Tests
{
	public class LaunchTests
	{
		/// <summary>
		/// Registry key under HKLM whose values list the folders the launcher accepts.
		/// </summary>
		private const string ALLOWED_LOCATIONS = @"SOFTWARE\Dalrodor\vCoach\AllowedLocations";

		private static int Run(string in_sDir, out string out_sOutput)
		{
			// The quoted string passes four arguments: first, with space, dir\ (its trailing
			// backslash is doubled before the closing quote) and say "hi".
			ProcessStartInfo info = new ProcessStartInfo(Path.Combine(in_sDir, "vCoachLaunch.exe"), "first \"with space\" \"dir\\\\\" \"say \\\"hi\\\"\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			using (Process proc = Process.Start(info))
			{
				// The output is read to the end before waiting, so a full pipe cannot block the
				// child while this side waits for it.
				out_sOutput = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				return proc.ExitCode;
			}
		}

		[Fact]
		public void StartsVCoachFromAnAllowedFolderOnly()
		{
			string sBin = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
			// The value name is arbitrary and only its data, the folder, is used; the finally
			// block removes it even if Run throws.
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ALLOWED_LOCATIONS))
				key.SetValue("Renvinix.Tests", sBin);

			string sOutput;
			int iExitCode;
			try
			{
				iExitCode = Run(sBin, out sOutput);
			}
			finally
			{
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ALLOWED_LOCATIONS))
					key.DeleteValue("Renvinix.Tests");
			}

			Assert.Equal(5, iExitCode);
			// Each argument arrives intact on its own line, followed by the temporary folder the
			// launched program reported.
			Match match = Regex.Match(sOutput, "^first\r?\nwith space\r?\ndir\\\\\r?\nsay \"hi\"\r?\ntempdir=(.+?)\r?\n$");
			Assert.True(match.Success, sOutput);
			// That temporary folder must be gone by the time the launcher exits.
			Assert.False(Directory.Exists(match.Groups[1].Value));

			string sOther = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(sOther);
			foreach (string sFile in new[] { "vCoachLaunch.exe", "vCoach.exe", "libcheckdir.so" })
				File.Copy(Path.Combine(sBin, sFile), Path.Combine(sOther, sFile));

			// Exit code 255 with no output means the launcher refused the unlisted folder and
			// started nothing.
			Assert.Equal(255, Run(sOther, out sOutput));
			Assert.Equal("", sOutput);
			Directory.Delete(sOther, true);
		}
	}
}
