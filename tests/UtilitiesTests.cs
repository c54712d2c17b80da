/*
 * Tests the GUtilities helpers. PluginsLoader reads plug-ins from the PlugIns configuration
 * section, creates their types and checks them against an interface, and lets a callback answer a
 * failed assembly load. UtlProcess finds processes by name and can tell from the registry whether
 * the process runs as a service. ThreadQueue runs queued delegates in order on its own worker
 * thread. Each item may run with copied arguments, and the queue can be cleared, disposed, or
 * shared through GlobalThreadQueue.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Renvinix.Common.GUtilities;
using Renvinix.Common.GUtilities.nsAsync;
using Xunit;

namespace Renvinix.Tests
{
	/// <summary>
	/// An empty interface that the configured plug-in type and the validation calls refer to.
	/// </summary>
	public interface IPlugin
	{
	}

	public class Plugin : IPlugin
	{
	}

	public class CopiedByMethod
	{
		public string Value;

		/// <summary>
		/// The " copy" suffix shows that AddWorkItemByValue called this method and did not pass the
		/// original.
		/// </summary>
		public CopiedByMethod Duplicate()
		{
			return new CopiedByMethod { Value = Value + " copy" };
		}
	}

	/// <summary>
	/// Has no Duplicate method, so it can only be copied by serialization, which needs this
	/// attribute.
	/// </summary>
	[Serializable]
	public class CopiedBySerialization
	{
		public string Value;
	}

	public class UtilitiesTests
	{
		[Fact]
		public void PluginsAreReadFromTheConfigurationActivatedAndValidated()
		{
			// The configuration lists one component. The version attribute is kept in
			// OtherAttributes, and type is consumed as a known attribute.
			PlugInsSettings settings = (PlugInsSettings)ConfigurationManager.GetSection("PlugIns");
			ComponentSettings component = (ComponentSettings)Assert.Single(settings.Components);
			Assert.Equal("2", component.OtherAttributes["version"]);
			Assert.Null(component.OtherAttributes["type"]);

			object plugin = PluginsLoader.Activate(component.AssemblyName, component.TypeName);

			// Validating an object returns the interface type when the object implements it, and
			// null otherwise.
			Assert.Equal(typeof(IPlugin), PluginsLoader.Validate(plugin, component.InterfaceName));
			Assert.Null(PluginsLoader.Validate(plugin, "System.IDisposable"));
			// Validating an assembly creates the first type that implements the interface. The
			// interface must be given by its full name, so the bare "IPlugin" finds nothing.
			Assert.IsType<Plugin>(PluginsLoader.Validate(typeof(Plugin).Assembly, "Renvinix.Tests.IPlugin"));
			Assert.Null(PluginsLoader.Validate(typeof(Plugin).Assembly, "IPlugin"));
			// With the flag true, a type outside the given assembly is found by its full name or
			// its assembly-qualified name. With false, only the given assembly is searched and the
			// result is null.
			Assert.IsType<StringBuilder>(PluginsLoader.Activate(typeof(Plugin).Assembly, "System.Text.StringBuilder", true));
			Assert.IsType<StringBuilder>(PluginsLoader.Activate(typeof(Plugin).Assembly, typeof(StringBuilder).AssemblyQualifiedName, true));
			Assert.Null(PluginsLoader.Activate(typeof(Plugin).Assembly, "System.Text.StringBuilder", false));
		}

		[Fact]
		public void LoadFailureCallbackAnswersAFailedLoad()
		{
			List<string> failed = new List<string>();
			// The callback's returned assembly stands in for the one that failed to load; here it
			// supplies Plugin.
			PluginsLoader.LoadAssemblyFailureDelegater callback = delegate (AppDomain domain, string name)
			{
				failed.Add(name);
				return typeof(Plugin).Assembly;
			};
			PluginsLoader.LoadAssemblyFailureDelegater other = delegate (AppDomain domain, string name) { return null; };
			PluginsLoader.LoadAssemblyFailureEvent += other;
			PluginsLoader.LoadAssemblyFailureEvent += callback;
			// Only callback stays attached, so it alone answers the failed load.
			PluginsLoader.LoadAssemblyFailureEvent -= other;
			try
			{
				Assert.IsType<Plugin>(PluginsLoader.Activate("NoSuchPlugins", "Renvinix.Tests.Plugin"));
			}
			finally
			{
				PluginsLoader.LoadAssemblyFailureEvent -= callback;
			}

			// The name passed to the callback starts with the requested assembly name.
			Assert.StartsWith("NoSuchPlugins", failed[0]);
		}

		[Fact]
		public void UtlProcessDescribesProcessesByName()
		{
			Process current = Process.GetCurrentProcess();
			// Without a name, UtlProcess describes the current process; Directory ends with a
			// backslash.
			UtlProcess utlProcess = new UtlProcess();
			Assert.Equal(current.ProcessName, utlProcess.Name);
			Assert.Equal(Path.GetDirectoryName(current.MainModule.FileName) + "\\", utlProcess.Directory);
			Assert.True(utlProcess.Count >= 1);

			string sCopy = Path.Combine(Path.GetTempPath(), "utlsleep" + current.Id);
			// Copying sleep under a name with this process's ID gives a process that a name lookup
			// finds exactly once.
			File.Copy("/bin/sleep", sCopy, true);
			using (Process other = Process.Start(sCopy, "30"))
			{
				UtlProcess second = new UtlProcess(Path.GetFileName(sCopy));
				// IsExisting returns the ID of the process with that name, and 0 when there is
				// none.
				Assert.Equal(other.Id, second.IsExisting());
				Assert.Equal(1, second.Count);
				// Directory stays null for a process other than the current one.
				Assert.Null(second.Directory);
				Assert.True(second.SetProcessor(1));
				other.Kill();
			}
			File.Delete(sCopy);

			// SetProcessor reports false when no process has the name.
			Assert.False(new UtlProcess("no-such-process").SetProcessor(1));
			Assert.Equal(0, new UtlProcess("no-such-process").IsExisting());
		}

		[Fact]
		public void IsServiceLooksForAServiceKeyNamedAfterTheProcess()
		{
			bool bInteract;
			string sKey = @"System\CurrentControlSet\Services\" + Process.GetCurrentProcess().ProcessName;
			// With no service key named after the process, IsService is false and interact is
			// true.
			Assert.False(UtlProcess.IsService(out bInteract));
			Assert.True(bInteract);

			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(sKey))
				key.SetValue("Type", 0x10);
			try
			{
				Assert.True(UtlProcess.IsService(out bInteract));
				Assert.False(bInteract);
			}
			finally
			{
				// The key is deleted in finally so the next run starts without it.
				Registry.LocalMachine.DeleteSubKeyTree(sKey);
			}
		}

		[Fact]
		public void WorkItemsRunInOrderOnTheWorkerThread()
		{
			using (ThreadQueue queue = new ThreadQueue())
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				List<string> runs = new List<string>();
				// CompareThread is true only on the queue's worker, so the "True" suffix shows
				// where each item ran.
				Action<string> record = s => runs.Add(s + queue.CompareThread(Thread.CurrentThread));
				for (int i = 0; i < 5; i++)
					queue.AddWorkItem(record, i.ToString());
				// Items run in order, so once this last item sets the event the five before it
				// have run.
				queue.AddWorkItem(new Func<bool>(done.Set));

				Assert.True(done.WaitOne(5000));
				Assert.Equal(new[] { "0True", "1True", "2True", "3True", "4True" }, runs);
			}
		}

		[Fact]
		public void AddWorkItemByValueCopiesItsArguments()
		{
			using (ThreadQueue queue = new ThreadQueue())
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				CopiedByMethod byMethod = new CopiedByMethod { Value = "m" };
				CopiedBySerialization bySerialization = new CopiedBySerialization { Value = "s" };
				object[] received = null;
				Action<CopiedByMethod, CopiedBySerialization, int> callback = (m, s, i) =>
				{
					received = new object[] { m, s, i };
					done.Set();
				};

				// A null argument makes AddWorkItemByValue return false. Arguments with the named
				// method are copied through it, serializable ones by serialization, and the int by
				// value.
				Assert.False(queue.AddWorkItemByValue(callback, "Duplicate", byMethod, null, 1));
				Assert.True(queue.AddWorkItemByValue(callback, "Duplicate", byMethod, bySerialization, 7));
				Assert.True(done.WaitOne(5000));

				Assert.Equal("m copy", ((CopiedByMethod)received[0]).Value);
				Assert.NotSame(bySerialization, received[1]);
				Assert.Equal("s", ((CopiedBySerialization)received[1]).Value);
				Assert.Equal(7, received[2]);
			}
		}

		[Fact]
		public void ClearDropsWaitingItemsAndDisposeRunsWhatIsLeft()
		{
			ThreadQueue queue = new ThreadQueue();
			ManualResetEvent gate = new ManualResetEvent(false);
			ManualResetEvent started = new ManualResetEvent(false);
			List<string> runs = new List<string>();
			// This item holds the worker at the gate; waiting on started makes sure the worker has
			// taken it, so the next item stays queued and Count is 1.
			queue.AddWorkItem(new Action(() => { started.Set(); gate.WaitOne(); }));
			Assert.True(started.WaitOne(5000));
			queue.AddWorkItem(new Action<string>(runs.Add), "cleared");
			Assert.Equal(1, queue.Count);

			queue.Clear();
			queue.AddWorkItem(new Action<string>(runs.Add), "left");
			// Dispose has run "left" before it returns even though the worker is still held, and
			// it leaves Count at 0; the gate is released only afterwards.
			queue.Dispose();

			Assert.Equal(new[] { "left" }, runs);
			Assert.Equal(0, queue.Count);
			gate.Set();
		}

		[Fact]
		public void TheWorkerPassesOverAClearedQueueAndKeepsServing()
		{
			ThreadQueue queue = new ThreadQueue();
			ManualResetEvent gate = new ManualResetEvent(false);
			ManualResetEvent done = new ManualResetEvent(false);
			// The worker waits at the gate while the second item is queued and then cleared, so
			// only the third item can set done.
			queue.AddWorkItem(new Func<bool>(gate.WaitOne));
			queue.AddWorkItem(new Func<bool>(done.Set));
			queue.Clear();
			gate.Set();

			// Adding an item after a Clear must not block; the Task with a 5-second wait catches a
			// hang.
			Assert.True(System.Threading.Tasks.Task.Run(() => queue.AddWorkItem(new Func<bool>(done.Set))).Wait(5000));
			Assert.True(done.WaitOne(5000));
			queue.Dispose();
		}

		[Fact]
		public void TheGlobalQueueDoesNotKeepTheProcessAlive()
		{
			using (ManualResetEvent done = new ManualResetEvent(false))
			{
				bool bBackground = false;
				GlobalThreadQueue.Queue.AddWorkItem(new Action(() => { bBackground = Thread.CurrentThread.IsBackground; done.Set(); }));

				Assert.True(done.WaitOne(5000));
				// The shared queue's worker is a background thread.
				Assert.True(bBackground);
			}
		}
	}
}
