/*
 * Exercises the GTracing configuration, its TraceSwitch levels, the ListenerAttrs hook and the
 * size-rotated log stream. The settings come from the test application's configuration file. A
 * separate application domain shows the defaults that apply when the Tracing section cannot be
 * loaded. FileStreamWithBackup writes into a named file and moves full files into numbered
 * backups.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Renvinix.Common.GTracing;
using Renvinix.Common.GTxtListener;
using Xunit;

namespace Renvinix.Tests
{
	public class TracingTests
	{
		/// <summary>
		/// A fresh folder per test instance keeps log files and backups from different tests apart.
		/// </summary>
		private readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		private string PathOf(string in_sName)
		{
			return Path.Combine(m_sDir, in_sName);
		}

		/// <summary>
		/// ASCII gives one byte per character, so the text lengths are the exact byte counts the
		/// rotation test depends on.
		/// </summary>
		private static void Write(Stream in_Stream, string in_sText)
		{
			byte[] aBytes = Encoding.ASCII.GetBytes(in_sText);
			in_Stream.Write(aBytes, 0, aBytes.Length);
		}

		[Fact]
		public void SectionsComeFromTheConfiguration()
		{
			TracingParameters parameters = Tracing.CommonTracingSetting.TracingParameters;
			TracedComponents components = Tracing.CommonTracingSetting.TracedComponents;
			ListenerSettings listener = Tracing.GetListenerSettings("Renvinix.Common.GTxtListener", "Renvinix.Common.GTxtListener.TxtListener");

			// A severity of 3 turns on warning tracing and leaves info off, as the last two
			// assertions show.
			Assert.Equal(3u, parameters.Severity);
			Assert.False(parameters.EnableTraceFullName);
			Assert.True(parameters.EnableTraceDateTime);
			Assert.True(components.EnableTraceUncategorisedComponent);
			// Components maps a component name to whether it is traced; GResources is switched off
			// here.
			Assert.Equal(false, components.Components["Renvinix.Common.GResources"]);
			Assert.Equal(true, components.Components["Renvinix.Tests"]);
			Assert.Equal("3", listener.OtherAttributes["maxNumOfFiles"]);
			// OtherAttributes holds only attributes the listener settings do not consume, so
			// assembly does not appear in it.
			Assert.Null(listener.OtherAttributes["assembly"]);
			// A listener type that is not configured gives null, not empty settings.
			Assert.Null(Tracing.GetListenerSettings("Renvinix.Common.GTxtListener", "Other"));
			Assert.True(TraceConfig.TraceWarning);
			Assert.False(TraceConfig.TraceInfo);
		}

		/// <summary>
		/// Runs inside the other domain, which has its own statics and configuration; the result
		/// goes back through domain data as the text "Info Verbose".
		/// </summary>
		private static void ReadSwitch()
		{
			System.AppDomain.CurrentDomain.SetData("flags", TraceConfig.TraceInfo + " " + TraceConfig.TraceVerbose);
		}

		[Fact]
		public void AnUnreadableTracingSectionGivesTheDefaults()
		{
			// A config whose Tracing section names a handler type that cannot be loaded.
			File.WriteAllText(PathOf("broken.config"), "<configuration><configSections><section name=\"Tracing\" type=\"No.Such.Handler, NoSuchAssembly\" /></configSections><Tracing /></configuration>");
			System.AppDomainSetup setup = new System.AppDomainSetup { ApplicationBase = System.AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = PathOf("broken.config") };
			System.AppDomain domain = System.AppDomain.CreateDomain("broken", null, setup);
			try
			{
				domain.DoCallBack(ReadSwitch);
				// With the section unreadable, info tracing is on and verbose tracing is off.
				Assert.Equal("True False", domain.GetData("flags"));
			}
			finally
			{
				System.AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void SwitchClampsAndSetsFlagsCumulatively()
		{
			// This is the GTracing TraceSwitch and TraceLevel, not the System.Diagnostics types.
			TraceSwitch traceSwitch = new TraceSwitch("test", "test");

			// A level above the defined range is stored as Off, and every flag except TraceOff is
			// false.
			traceSwitch.Level = (TraceLevel)9;
			Assert.Equal(TraceLevel.Off, traceSwitch.Level);
			Assert.True(traceSwitch.TraceOff);
			Assert.False(traceSwitch.TraceVerbose || traceSwitch.TraceInfo || traceSwitch.TraceWarning || traceSwitch.TraceError || traceSwitch.TraceFatal);

			// Flags are cumulative: Warning also turns on Error and Fatal but leaves Info and
			// Verbose off.
			traceSwitch.Level = TraceLevel.Warning;
			Assert.True(traceSwitch.TraceWarning && traceSwitch.TraceError && traceSwitch.TraceFatal);
			Assert.False(traceSwitch.TraceInfo || traceSwitch.TraceVerbose || traceSwitch.TraceOff);

			// uint.MaxValue is stored as 0, and with it even TraceFatal is off.
			traceSwitch.Level = (TraceLevel)uint.MaxValue;
			Assert.Equal((TraceLevel)0, traceSwitch.Level);
			Assert.False(traceSwitch.TraceFatal);
		}

		[Fact]
		public void ListenerAttrsHandlersMayMoveTheLog()
		{
			// Called with each listener's attributes before they are used; here the relative
			// initializeData is replaced by a path in the test folder.
			Tracing.ListenerAttrsEventHandler handler = delegate (string listenerName, ref NameValueCollection attrPairs)
			{
				if (listenerName == "GTxtListener" && attrPairs["initializeData"] == "moved.log")
					attrPairs["initializeData"] = PathOf("moved.log");
			};
			Tracing.ListenerAttrs += handler;
			new TxtListener("moved.log").Close();
			// ListenerAttrs is static, so the handler is removed before other listeners are
			// created.
			Tracing.ListenerAttrs -= handler;

			Assert.True(File.Exists(PathOf("moved.log")));
		}

		[Fact]
		public void LogRotatesBySizeIntoNumberedBackups()
		{
			// The limit is 10 bytes and 3 files in total. A write that would pass the limit first
			// moves the current file to backup 1 and the older backups up by one. Traced: A is
			// written (8 bytes); B would make 16, so A goes to _1 and B starts a new file. C moves
			// B to _1 and A to _2. D moves C and B up and drops A, because only two backups fit.
			// E, 12 bytes, moves D to _1 and C to _2 and is written whole into the empty file.
			using (FileStreamWithBackup stream = new FileStreamWithBackup(PathOf("f.log"), 10, 3, false, FileMode.Create, FileShare.ReadWrite))
			{
				foreach (string sText in new[] { "AAAAAAAA", "BBBBBBBB", "CCCCCCCC", "DDDDDDDD", "EEEEEEEEEEEE" })
					Write(stream, sText);
			}

			Assert.Equal("EEEEEEEEEEEE", File.ReadAllText(PathOf("f.log")));
			Assert.Equal("DDDDDDDD", File.ReadAllText(PathOf("f_backup_1.log")));
			Assert.Equal("CCCCCCCC", File.ReadAllText(PathOf("f_backup_2.log")));
			Assert.False(File.Exists(PathOf("f_backup_3.log")));
		}

		[Fact]
		public void CreateDeletesOldBackupsAndAppendKeepsTheContent()
		{
			File.WriteAllText(PathOf("g_backup_1.log"), "old");
			File.WriteAllText(PathOf("g.log"), "old");

			// FileMode.Create removes existing backups of the same log as well as its contents.
			new FileStreamWithBackup(PathOf("g.log"), 10, 3, false, FileMode.Create).Close();
			Assert.False(File.Exists(PathOf("g_backup_1.log")));

			File.WriteAllText(PathOf("g.log"), "old");
			// FileMode.Append keeps what the file already holds and writes after it.
			using (FileStreamWithBackup stream = new FileStreamWithBackup(PathOf("g.log"), 10, 3, false, FileMode.Append, FileShare.ReadWrite))
				Write(stream, "new");
			Assert.Equal("oldnew", File.ReadAllText(PathOf("g.log")));
		}

		[Fact]
		public void LogFilenamePutsABareNameUnderLogsWithTheProcessID()
		{
			string sBase = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase;

			// A bare name goes under Logs in the application base, with an underscore and the
			// process ID before the extension; a full path is returned unchanged.
			Assert.Equal(sBase + "Logs\\a_" + System.Diagnostics.Process.GetCurrentProcess().Id + ".log", FileStreamWithBackup.LogFilename("a.log"));
			Assert.Equal(PathOf("a.log"), FileStreamWithBackup.LogFilename(PathOf("a.log")));
		}
	}
}
