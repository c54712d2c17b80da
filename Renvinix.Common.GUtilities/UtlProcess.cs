/*
 * Inspects and controls processes that share one name, on the local machine or on a named remote
 * one, and reports facts about the current process. Instance members search by the stored name and
 * optional machine name through GetProcesses. They return the current executable's folder, a
 * count, or the ID of another running copy, or they set processor affinity. Static members report
 * the host name, whether the current identity is the system account, and whether a registry
 * service key matches the current process name.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;
using System.Diagnostics;
using Renvinix.Common.GTracing;
using System.IO;
using System.Net;

namespace Renvinix.Common.GUtilities
{
	/// <summary>
	/// Summary description for Process.
	/// </summary>
	public class UtlProcess
	{
        private string m_szName;
        private string m_szMachineName;

        public UtlProcess()
        {
            // Process.MachineName is "." for the current process, so later lookups pass that name
            // to the machine-qualified overloads, which accept it for the local machine.
            Process process = Process.GetCurrentProcess();
            m_szName = process.ProcessName;
            m_szMachineName = process.MachineName;
        }

		public UtlProcess(string in_szName)
		{
			// The machine name stays null, so every lookup is local.
			m_szName = in_szName;
		}

		public UtlProcess(string in_szName, string in_szMachineName)
		{
			m_szName = in_szName;
			m_szMachineName = in_szMachineName;
		}

		#region Public Methods

		static public string GetMachineName()
		{
			// Uses the DNS host name, independent of any name stored in the instance.
			return System.Net.Dns.GetHostName();
		}

		public string Directory
		{
			get
			{
				string returnValue = null;

				Process[] processes = GetProcesses();

				int currentProcessID = Process.GetCurrentProcess().Id;

				foreach (Process proc in processes)
				{
					// Only the current process qualifies, so the result is the folder of the
					// running executable with a trailing backslash, or null when the stored name
					// is not the current process name; for example C:\App becomes C:\App\, while a
					// root such as C:\ is kept as it is.
					if (proc.ProcessName == m_szName && proc.Id == currentProcessID)
					{
						FileInfo fileInfo = new FileInfo(proc.MainModule.FileName);
						returnValue = fileInfo.DirectoryName;
						if (returnValue[returnValue.Length - 1] == '\\')
						{
							break;
						}
						else
						{
							returnValue = returnValue + "\\";
							break;
						}
					}
				}

				return returnValue;
			}
		}

		public string Name
		{
			get
			{
				return m_szName;
			}
		}

		public string MachineName
		{
			get
			{
				return m_szMachineName;
			}
		}

		public int Count
		{
			get
			{
				// Counts every process with the stored name, the current one included.
				return GetProcesses().Length;
			}
		}

		/// <summary>
		/// Detects if the same process is already running or not
		/// </summary>
		/// <returns>
		/// id of next alive process, or 0 if there is none.
		/// </returns>
		public int IsExisting()
		{
			int idNextProcess = 0;
			if ((m_szName != null) && (m_szName.Length > 0))
			{
				try
				{
					int currentID = Process.GetCurrentProcess().Id;

					Process[] procList = GetProcesses();

					foreach (Process proc in procList)
					{
						// The first other process with the same name wins; 0 is returned for an
						// empty name, for no match, or for any failure while listing.
						if (proc.ProcessName == m_szName && proc.Id != currentID)
						{
							idNextProcess = proc.Id;
							break;
						}
					}
				}
				catch (Exception e)
				{
					Trace.WriteLineIf(TraceConfig.TraceError, e.Message);
					idNextProcess = 0;
				}
			}
			return (idNextProcess);		// none found, so single instance
		}

        public static bool IsSystemAccount
        {
            get
            {
                WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent();
                bool bSystem = currentIdentity.IsSystem;
                Trace.WriteLineIf(TraceConfig.TraceInfo,"SystemAccount = " + bSystem.ToString());
                return bSystem;

            }
        }

        public static bool IsService(out bool out_bInteractWithDesktop)
        {
            // Defaults to true and keeps that value when no service key exists or reading it
            // fails.
            out_bInteractWithDesktop = true;
            bool bIsService = false;

            try 
            {
                // A service is detected only when HKLM\System\CurrentControlSet\Services holds a
                // key named exactly like the current process; if a parent key is absent,
                // OpenSubKey returns null and the next call throws, which is caught.
                RegistryKey keySystem = Registry.LocalMachine.OpenSubKey("System");
                RegistryKey keyControlSet = keySystem.OpenSubKey("CurrentControlSet");
                RegistryKey keyServices = keyControlSet.OpenSubKey("Services");

                string shortName = Process.GetCurrentProcess().ProcessName;
                Trace.WriteLineIf(TraceConfig.TraceInfo, "TM ShortName = " + shortName);

                // Opened for reading only, so no write access to the service key is needed.
                RegistryKey subKey = keyServices.OpenSubKey(shortName);
                keySystem.Close();
                keyControlSet.Close();
                keyServices.Close();
                if (subKey != null)
                {
                    bIsService = true;
                    // A missing Type value makes the cast throw, which is caught; bIsService is
                    // already true by then, and every key is closed.
                    object oServiceType = subKey.GetValue("Type");
                    subKey.Close();
                    // Interaction is reported only when the Type value equals 0x110 exactly.
                    out_bInteractWithDesktop = (int)oServiceType == 0x110;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(TraceConfig.TraceError, " failed due to: " + e.ToString());
            }
            Trace.WriteLineIf(TraceConfig.TraceInfo, "TM is service - " + bIsService.ToString() + " TM interaction with desktop is " + out_bInteractWithDesktop.ToString());

            return bIsService;
        }

        public bool SetProcessor(UInt32 in_uiNumProcessor, int in_iID)
        {
            // GetProcessById throws rather than returning null when the ID is not running, which
            // is taken as no process.
            Process process = null;
            try
            {
                // A set machine name selects the remote lookup; otherwise the current machine is
                // searched.
                process = m_szMachineName != null && m_szMachineName != "" ? Process.GetProcessById(in_iID, m_szMachineName) :
                                                                             Process.GetProcessById(in_iID);
            }
            catch (ArgumentException)
            {
            }
            if (process == null)
			{
				return false;
			}

			return SetAffinity(process, in_uiNumProcessor);
		}

		public bool SetProcessor(UInt32 in_uiNumProcessor)
		{
			Process[] processes = m_szMachineName != null && m_szMachineName.Length > 0 ? Process.GetProcessesByName(m_szName, m_szMachineName) :
																   						  Process.GetProcessesByName(m_szName);
			
			// When several processes match, only the first one returned is changed.
			Process process = processes.Length > 0 ? processes[0] : null;

			if (process == null)
			{
				return false;
			}

			return SetAffinity(process, in_uiNumProcessor);
		}
		


		#endregion //Public Methods

		#region Private Methods

		private Process[] GetProcesses()
		{
			Process[] processes = null;

			if ((m_szMachineName != null) && (m_szMachineName.Length > 0))
			{
				processes = Process.GetProcessesByName(m_szName, m_szMachineName);
			}
			else
			{
				processes = Process.GetProcessesByName(m_szName);
			}

			return processes;
		}
		
		private bool SetAffinity(Process in_Process, UInt32 in_uiNumProcessor)
		{
			//set the affinity bitmask
			bool bSuccess			= true;
			
			try
			{
				// Only 1 through 4 are mapped; any other count, or a null process, changes nothing
				// and still returns true.
				if ((in_Process != null) && (in_uiNumProcessor > 0 && in_uiNumProcessor <= 4))
				{
					UInt32	uiBitmask = 0;
                    
					// Each processor number selects one bit, 1 << (n - 1): 3 gives 0x4, which pins
					// the process to the third processor only.
					switch( in_uiNumProcessor )
					{
					case 1:
						uiBitmask = 0x1;
						break;
					case 2:
						uiBitmask = 0x2;
						break;
					case 3:
						uiBitmask = 0x4;
						break;
					case 4:
						uiBitmask = 0x8;
						break;
					}

					Trace.WriteLineIf(TraceConfig.TraceInfo, "Assign process(" +  m_szName + 
								") to processor(" + in_uiNumProcessor.ToString() + ") bitmask=" + uiBitmask.ToString());
                    
					in_Process.ProcessorAffinity = new IntPtr( uiBitmask );
				}
			}
			catch (Exception e)
			{
				// Exceptions from the affinity setter are traced and reported as false.
				Trace.WriteLineIf(TraceConfig.TraceError, "ProcessorAffinity failed due to : " + e.Message);
				bSuccess = false;
			}
			
			return bSuccess;
		}


		#endregion //Private Methods

	}
}
