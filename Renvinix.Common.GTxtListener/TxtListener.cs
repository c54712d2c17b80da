/*
 * Writes trace messages as single decorated lines, keeping only messages whose calling assembly
 * the tracing configuration allows. The static constructor loads the output flags and the allow
 * and deny lists of assemblies once. WriteLine then walks the stack to find the caller, applies
 * the assembly filter, writes a header before the first line and adds the date, caller location,
 * thread ID and process ID as set. Only the path constructor uses GFileStreamWithBackup, so only
 * that one gets the default Logs folder and file rotation.
 */
using System;

using System.Collections.Specialized;

using System.Diagnostics;

using System.Reflection;


using System.IO;



namespace Renvinix.Common.GTxtListener

{
	public class TxtListener : TextWriterTraceListener

	{

		public TxtListener()

		{ }

		

		public TxtListener(Stream in_objStream): base(in_objStream)

		{ }

		

		/// <summary>
		/// This also sets the shared first-line flag back to true, so a new listener built from a
		/// path writes the header again.
		/// </summary>
		public TxtListener(string in_sPath) : base(new GTxtListener.GFileStreamWithBackup(GTxtListener.GFileStreamWithBackup.LogFilename("GTxtListener", in_sPath), FileMode.Append))

		{

			m_bFirstLine = true;

		}

		

		public TxtListener(TextWriter in_objWriter): base(in_objWriter)

		{ }



		public TxtListener(Stream in_objStream, string in_sName): base(in_objStream, in_sName)

		{

			m_bFirstLine = true;

		}



		public TxtListener(string in_sPath, string in_sName): base(in_sPath, in_sName)

		{ }



		public TxtListener(TextWriter in_objWriter, string in_sName): base(in_objWriter, in_sName)

		{ }



		/// <summary>
		/// Parts are added with Write so they stay on one line, which base.WriteLine("") then ends.
		/// </summary>
		public override void WriteLine(string in_sMessage)

		{

			StackFrame objStackFrame = null;



			bool bFileLineOk = false;

			bool bCLR2Trace = false;



			//Get the calling context (assembly, class, function, line, etc.). It is assumed

			//that the class System.Diagnostics.Trace.cs is one call lower in the stack, so

			//no actions are taken when it appears here

			//For .Net 2.0 CLR that generates tracing, the top method calls will appear too as

			//having "" as the filename and line number and exception offset -1

			int iStackDepth = 0;

			// The depth starts at 1 to skip this method. The walk stops at the first frame that
			// has a line number, or at a frame with a negative native offset. That second case
			// marks the trace as coming from frames without source information, which turns off
			// both the assembly filter and the method output.
			while (!bFileLineOk)

			{

				++iStackDepth;

				objStackFrame = new StackFrame(iStackDepth, true);



				if (objStackFrame.GetFileLineNumber() != 0)

					bFileLineOk = true;



				if (objStackFrame.GetNativeOffset() < 0)

				{

					bFileLineOk = true;

					bCLR2Trace = true;

				}

			}



			if (!bCLR2Trace)

			{

				//Asssemblies configured for tracing

				MethodBase objMethodBase = objStackFrame.GetMethod();

				string sStackFrameAssembly = objMethodBase.ReflectedType.Assembly.GetName().Name;



				// With uncategorized messages off, only assemblies mapped to true are written;
				// with them on, all are written except those mapped to false. For example, with A
				// set to true and B to false, "off" lets only A through and "on" lets everything
				// but B through.
				if ((!m_bWriteUnCategorizedMessages && !m_objTraceAssembliesToWriteArray.Contains(sStackFrameAssembly)) ||

					 (m_bWriteUnCategorizedMessages && m_objTraceAssembliesNotToWriteArray.Contains(sStackFrameAssembly)))

					return;

			}



			// The flag is static, so all instances share one header until a constructor resets it.
			if (m_bFirstLine)

			{

				uint iSev;



				iSev = GTracing.Tracing.CommonTracingSetting.TracingParameters.Severity;



				string sSeverityText;



				sSeverityText = "";



				// Names the severity in force: Fatal or less, Error, Warning and Info each have their
				// own text; any value above Info prints an empty line.
				if (iSev <= (uint)GTracing.TraceLevel.Fatal)

					sSeverityText = "FATAL ERRORS only";

				if (iSev == (uint)GTracing.TraceLevel.Error)

					sSeverityText = "ERRORS only";



				if (iSev == (uint)GTracing.TraceLevel.Warning)

					sSeverityText = "ERRORS and WARNINGS";



				if (iSev == (uint)GTracing.TraceLevel.Info)

					sSeverityText = "ERRORS, WARNINGS and INFO";



				// The base is called here so the header lines skip this override's filtering and
				// decoration.
				base.WriteLine(sSeverityText);



				string sMaxFileSize;

				// Reading this creates the Settings singleton if no GFileStreamWithBackup has
				// created it yet.
				sMaxFileSize = GTxtListener.GFileStreamWithBackup.MaxFileLength.ToString();



				base.WriteLine("-----------------------------------------------------------------");

				base.WriteLine("LENGTH OF FILE " + sMaxFileSize);



				m_bFirstLine = false;

			}



			if (m_bWriteDateTime)

				Write("<" + DateTime.Now.ToString() + "> ");



			Write(in_sMessage);



			if (m_bWriteMethod && !bCLR2Trace)

			{

				MethodBase objMethodBase = objStackFrame.GetMethod();

				string sFileName = objStackFrame.GetFileName();

				string sStackFrameMethod = string.Empty;



				if (m_bWriteFullName)

					sStackFrameMethod = objMethodBase.DeclaringType.FullName + "." + objMethodBase.Name;

				else

					sStackFrameMethod = objMethodBase.DeclaringType.Name + "." + objMethodBase.Name;



				// The line of the call, e.g. a trace on line 120 is printed as 120.
				int iLineNumber = objStackFrame.GetFileLineNumber();

				Write(" <" + Path.GetFileName(sFileName) + ":" + iLineNumber.ToString() + ":" + sStackFrameMethod + ">");

			}



			if (m_bWriteThreadID)

				Write(" <ThreadID:" + System.Threading.Thread.CurrentThread.ManagedThreadId + ">");



			if (m_bWriteProcessID)

			{

				// Zero means the ID has not been fetched yet, so it is read once and reused; this
				// field is separate from the one GFileStreamWithBackup keeps.
				if (m_iProcessID == 0)

					m_iProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;



				Write(" <ProcessID:" + m_iProcessID + ">");

			}



			// Calling the base ends the line without going back into this override.
			base.WriteLine("");

		}

		

		/// <summary>
		/// These defaults apply only until the static constructor replaces them with configured
		/// values.
		/// </summary>
		private static bool m_bWriteUnCategorizedMessages = false;

		

		private static bool m_bWriteDateTime = true;

		private static bool m_bWriteMethod = true;

		private static bool m_bWriteFullName = true;

		private static bool m_bWriteThreadID = true;

		private static bool m_bWriteProcessID = true;



		private static bool m_bFirstLine = true;



		private static int m_iProcessID = 0;



		/// <summary>
		/// Assemblies to write when uncategorized output is off, and assemblies to suppress when it
		/// is on.
		/// </summary>
		private static StringCollection m_objTraceAssembliesToWriteArray = new StringCollection();

		private static StringCollection m_objTraceAssembliesNotToWriteArray = new StringCollection();



		/// <summary>
		/// Runs once before the class is first used. Each component whose value converts to true
		/// joins the write list and each false one joins the suppress list; an entry whose value
		/// cannot be converted is skipped.
		/// </summary>
		static TxtListener()

		{

			GTracing.CommonTracingSetting objCommonTracingSetting = GTracing.Tracing.CommonTracingSetting;



			m_bWriteUnCategorizedMessages = objCommonTracingSetting.TracedComponents.EnableTraceUncategorisedComponent;



			foreach (System.Collections.DictionaryEntry objDE in objCommonTracingSetting.TracedComponents.Components)

			{

				try

				{

					if (Convert.ToBoolean(objDE.Value))

					{

						m_objTraceAssembliesToWriteArray.Add(objDE.Key as string);

					}

					else

					{

						m_objTraceAssembliesNotToWriteArray.Add(objDE.Key as string);

					}

				}

				catch (Exception)

				{}

			}



			m_bWriteDateTime = objCommonTracingSetting.TracingParameters.EnableTraceDateTime;

			m_bWriteMethod = objCommonTracingSetting.TracingParameters.EnableTraceMethodName;

			m_bWriteFullName = objCommonTracingSetting.TracingParameters.EnableTraceFullName;

			m_bWriteThreadID = objCommonTracingSetting.TracingParameters.EnableTraceThread;

			m_bWriteProcessID = objCommonTracingSetting.TracingParameters.EnableTraceProcess;

		}



	}

}
