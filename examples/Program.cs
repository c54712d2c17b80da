/*
 * A console demo that runs one library area chosen by its first argument: writing and reading back
 * resource files, sending statistics reports, tracing messages, activating configured plug-ins,
 * printing process facts, or queueing work items. Each branch reads its other arguments by
 * position, so for resources, stats and process a missing argument throws IndexOutOfRangeException
 * before the branch starts. Main prints the usage line and returns 1 for an absent or unknown
 * choice, and returns 0 after any branch.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Renvinix.Common.GResources;
using Renvinix.Common.GStatistics;
using Renvinix.Common.GTracing;
using Renvinix.Common.GUtilities;
using Renvinix.Common.GUtilities.nsAsync;

namespace Example
{
	public interface IPlugin
	{
	}

	/// <summary>
	/// The plug-in that App.config names.
	/// </summary>
	public class Plugin : IPlugin
	{
	}

	/// <summary>
	/// Shows how a caller uses each library; the first argument picks the part.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			// With no arguments the empty string falls to the default branch.
			switch (args.Length > 0 ? args[0] : "")
			{
				case "resources": Resources(args[1], args); break;
				case "stats": Stats(args[1], args[2], args); break;
				case "trace": TraceMessages(args); break;
				case "plugins": Plugins(); break;
				case "process": ProcessFacts(args[1]); break;
				case "queue": Queue(args); break;
				default:
					Console.WriteLine("usage: Example resources DIR NAME=TEXT... | stats FILE ITEM EVENT... | trace MESSAGE... | plugins | process NAME | queue ITEM...");
					return 1;
			}
			return 0;
		}

		static void Resources(string in_sDir, string[] args)
		{
			Directory.CreateDirectory(in_sDir);
			// Each file type gets a full write-then-read round of its own.
			foreach (EResFileExt eFileType in new[] { EResFileExt.resx, EResFileExt.resources })
			{
				using (ResFileWriter writer = new ResFileWriter(eFileType, "Example", in_sDir, ""))
				{
					// Arguments from index 2 are NAME=TEXT, and Add takes the text first and the
					// name second; "greet=hi" has '=' at 5, giving text "hi" and name "greet". An
					// argument without '=' makes the Substring(0, -1) call throw.
					for (int i = 2; i < args.Length; i++)
						writer.Add(args[i].Substring(args[i].IndexOf('=') + 1), args[i].Substring(0, args[i].IndexOf('=')));
					writer.Generate();
					Console.WriteLine("wrote " + writer.Name);
				}

				using (ResFileReader reader = new ResFileReader(eFileType, "Example", in_sDir, ""))
				{
					while (reader.MoveNext())
					{
						string sText;
						string sName = reader.GetCurrent(out sText);
						Console.WriteLine("  read " + sName + " = " + sText);
					}
				}
			}

			ResAccessor.CreateInstance("Example", in_sDir, CultureInfo.InvariantCulture);
			for (int i = 2; i < args.Length; i++)
			{
				string sName = args[i].Substring(0, args[i].IndexOf('='));
				Console.WriteLine("lookup " + sName + " = " + ResAccessor.Resource.GetText(sName));
			}
		}

		static void Stats(string in_sFile, string in_sItem, string[] args)
		{
			StatCaller.StatURL = in_sFile;
			StatCaller.Caller = "Example";
			StatCaller.ApplyParameters();
			StatCaller.ShowConfirmDialog = true;

			GSTATLib.StatObjClass stat = new GSTATLib.StatObjClass();
			// The handler is advised on the connection point that every StatObjClass shares, so it
			// runs whenever a StatObjClass delivers confirmed reports.
			stat.OnLastReportFinished += delegate { Console.WriteLine("OnLastReportFinished: the reports are in " + in_sFile); };

			StatItemEvents itemEvents = new StatItemEvents("", "session", in_sItem);
			// Each event from index 3 on is sent on its own and is also gathered into itemEvents,
			// which is sent once after the loop.
			for (int i = 3; i < args.Length; i++)
			{
				StatCaller.Send(new StatItemEvent("", "session", in_sItem, args[i], "example"));
				itemEvents.Add(args[i], "example");
			}
			// The event-keyed group uses the first event, args[3], or the empty string when no
			// event was given.
			StatEventItems eventItems = new StatEventItems("", "session", args.Length > 3 ? args[3] : "");
			eventItems.Add(in_sItem, "example");
			StatCaller.Send(eventItems);
			StatCaller.Send(itemEvents);

			Console.WriteLine("to confirm:");
			Console.WriteLine(StatCaller.ConfirmData);
			StatCaller.DoConfirm = true;
		}

		static void TraceMessages(string[] args)
		{
			for (int i = 1; i < args.Length; i++)
			{
				// Each message is tried at three levels, and the TraceConfig switches decide which
				// of the lines are written.
				Trace.WriteLineIf(TraceConfig.TraceError, "error: " + args[i]);
				Trace.WriteLineIf(TraceConfig.TraceInfo, "info: " + args[i]);
				Trace.WriteLineIf(TraceConfig.TraceVerbose, "verbose: " + args[i]);
			}

			// The casts require a listener named GTxtListener that writes through a StreamWriter
			// over a FileStream; anything else gives a null reference or an InvalidCastException.
			TextWriterTraceListener listener = (TextWriterTraceListener)Trace.Listeners["GTxtListener"];
			Console.WriteLine("log: " + ((FileStream)((StreamWriter)listener.Writer).BaseStream).Name);
		}

		static void Plugins()
		{
			PlugInsSettings settings = (PlugInsSettings)ConfigurationManager.GetSection("PlugIns");
			foreach (ComponentSettings component in settings.Components)
			{
				object plugin = PluginsLoader.Activate(component.AssemblyName, component.TypeName);
				// True means Validate returned a non-null result for the named interface.
				Console.WriteLine(plugin.GetType().FullName + " implements " + component.InterfaceName + ": " + (PluginsLoader.Validate(plugin, component.InterfaceName) != null));
			}
		}

		static void ProcessFacts(string in_sName)
		{
			UtlProcess process = new UtlProcess(in_sName);
			// Receives the out value of IsService and is not printed.
			bool bInteractWithDesktop;
			Console.WriteLine("machine: " + UtlProcess.GetMachineName());
			Console.WriteLine("processes named " + process.Name + ": " + process.Count);
			Console.WriteLine("another one running: " + process.IsExisting());
			Console.WriteLine("this one's directory: " + process.Directory);
			Console.WriteLine("system account: " + UtlProcess.IsSystemAccount);
			Console.WriteLine("service: " + UtlProcess.IsService(out bInteractWithDesktop));
		}

		static void Queue(string[] args)
		{
			Action<string> print = s => Console.WriteLine("worker ran " + s);
			for (int i = 1; i < args.Length; i++)
			{
				// Only the first item is queued through AddWorkItemByValue with "Clone"; the rest
				// go through AddWorkItem.
				if (i == 1)
					GlobalThreadQueue.Queue.AddWorkItemByValue(print, "Clone", args[i]);
				else
					GlobalThreadQueue.Queue.AddWorkItem(print, args[i]);
			}
			// Dispose is called only after every item has been queued.
			GlobalThreadQueue.Queue.Dispose();
		}
	}
}
