/*
 * Checks the text log TxtListener writes for this process. The log starts with a header. Each line
 * records the message, then its source file, line and method, then the thread and process IDs.
 * Trace output from components switched off in the configuration never reaches it.
 */
using System;
using System.Diagnostics;
using System.IO;
using Renvinix.Common.GResources;
using Renvinix.Common.GTracing;
using Xunit;

namespace Renvinix.Tests
{
	public class TxtListenerTests
	{
		private static string ReadLog()
		{
			// Where TxtListener puts a bare file name: ApplicationBase, here without a closing
			// separator, then Logs.
			string sLog = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Logs", "trace_" + Process.GetCurrentProcess().Id + ".log");
			// The listener keeps the log open for writing, so it must be opened with
			// FileShare.ReadWrite.
			using (StreamReader reader = new StreamReader(new FileStream(sLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd();
		}

		[Fact]
		public void WritesHeaderThenLinesOfTracedComponents()
		{
			// A lookup on a disposed resource returns null. GResources is disabled in the
			// configuration, so anything it traces, such as the key "hidden", must not appear in
			// the log.
			LocalizedResource disposed = new LocalizedResource("none", Path.GetTempPath());
			disposed.Dispose();
			Assert.Null(disposed.GetText("hidden"));
			// StackFrame(0, true) gives this line's number; one more is the line of the
			// WriteLineIf call the log must cite.
			int iLine = new StackFrame(0, true).GetFileLineNumber() + 1;
			Trace.WriteLineIf(TraceConfig.TraceWarning, "a warning");

			string[] aLines = ReadLog().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

			Assert.Equal("ERRORS and WARNINGS", aLines[0]);
			// The header's third line states the size limit from the configuration.
			Assert.Equal("LENGTH OF FILE 100000", aLines[2]);
			string sLine = Array.Find(aLines, l => l.Contains("> a warning <"));
			// Message, then file:line:Class.Method, thread ID and process ID, each in angle
			// brackets after a leading bracketed prefix.
			Assert.Matches("^<.+> a warning <TxtListenerTests.cs:" + iLine + ":TxtListenerTests.WritesHeaderThenLinesOfTracedComponents> <ThreadID:[0-9]+> <ProcessID:" + Process.GetCurrentProcess().Id + ">$", sLine);
			Assert.DoesNotContain("hidden", string.Join("\n", aLines));
		}
	}
}
