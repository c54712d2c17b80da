// Stand-in for the native statistics COM object (GSTATLib.StatObj), which is outside this project
// and which Mono, having no COM, cannot create. It is compiled into the GSTATLib assembly in place
// of the imported class. Like the native sender it is one object per process: every StatObjClass
// works on the same settings, waiting reports and advised sinks. Each Send call makes one report
// line; a report is delivered by appending its line to the file that the StatURL in use names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace GSTATLib
{
	public class StatObjClass : IConnectionPointContainer
	{
		private static object m_oSyncRoot = new object();

		// The settings as they were set; ApplyParameters takes them into use.
		private static string m_sStatURL = string.Empty;
		private static string m_sCaller = string.Empty;
		private static string m_sChannelID = string.Empty;
		private static string m_sChannelVersion = string.Empty;
		private static string m_sProxy;
		private static string m_sCacheID;
		private static string m_sStatConfigFile;
		private static uint m_uiGroupingType;
		private static uint m_uiTransitType;
		private static bool m_bSatrtSender;

		private static string m_sUsedStatURL = string.Empty;
		private static string m_sUsedCaller = string.Empty;
		private static string m_sUsedChannelID = string.Empty;
		private static string m_sUsedChannelVersion = string.Empty;

		private static int m_iShowConfirmFlag;
		private static List<string> m_aWaitingReports = new List<string>();
		private static ConnectionPoint m_ConnectionPoint = new ConnectionPoint();

		private _IStatObjEvents_EventProvider m_EventProvider;

		public StatObjClass()
		{
			m_EventProvider = new _IStatObjEvents_EventProvider(this);
		}

		public event _IStatObjEvents_OnLastReportFinishedEventHandler OnLastReportFinished
		{
			add
			{
				m_EventProvider.add_OnLastReportFinished(value);
			}
			remove
			{
				try
				{
					m_EventProvider.remove_OnLastReportFinished(value);
				}
				catch (ArgumentException)
				{
					// When the last handler goes, the provider releases its connection point with
					// Marshal.ReleaseComObject, which under Mono throws ArgumentException for this
					// managed object. The sink is already unadvised by then.
				}
			}
		}

		public string StatURL { set { lock (m_oSyncRoot) { m_sStatURL = value; } } }
		public string Proxy { set { lock (m_oSyncRoot) { m_sProxy = value; } } }
		public string Caller { set { lock (m_oSyncRoot) { m_sCaller = value; } } }
		public string ChannelID { set { lock (m_oSyncRoot) { m_sChannelID = value; } } }
		public string ChannelVersion { set { lock (m_oSyncRoot) { m_sChannelVersion = value; } } }
		public string CacheID { set { lock (m_oSyncRoot) { m_sCacheID = value; } } }
		public string StatConfigFile { set { lock (m_oSyncRoot) { m_sStatConfigFile = value; } } }
		public uint GroupingType { set { lock (m_oSyncRoot) { m_uiGroupingType = value; } } }
		public uint TransitType { set { lock (m_oSyncRoot) { m_uiTransitType = value; } } }
		public bool SatrtSender { set { lock (m_oSyncRoot) { m_bSatrtSender = value; } } }

		public int StatShowConfirmFlag
		{
			get { lock (m_oSyncRoot) { return m_iShowConfirmFlag; } }
			set { lock (m_oSyncRoot) { m_iShowConfirmFlag = value; } }
		}

		public void ApplyParameters()
		{
			lock (m_oSyncRoot)
			{
				m_sUsedStatURL = m_sStatURL;
				m_sUsedCaller = m_sCaller;
				m_sUsedChannelID = m_sChannelID;
				m_sUsedChannelVersion = m_sChannelVersion;
			}
		}

		public void SendEvent(string parentSessionID, string sessionID, string itemID, string eventID, string extraInfo)
		{
			Report(parentSessionID, sessionID, itemID, eventID, extraInfo);
		}

		public void SendEventGroupEvent(string parentSessionID, string sessionID, string eventID, ref object pairs)
		{
			Report(parentSessionID, sessionID, eventID, string.Join("\t", (string[])pairs));
		}

		public void SendItemGroupEvent(string parentSessionID, string sessionID, string itemID, ref object pairs)
		{
			Report(parentSessionID, sessionID, itemID, string.Join("\t", (string[])pairs));
		}

		/// <summary>
		/// The waiting reports, one a line.
		/// </summary>
		public string StatGetUnconfirmedData()
		{
			lock (m_oSyncRoot)
			{
				return string.Join(Environment.NewLine, m_aWaitingReports.ToArray());
			}
		}

		/// <summary>
		/// A non-zero value delivers the waiting reports in order and then tells the advised
		/// sinks; zero drops them.
		/// </summary>
		public void StatConfirm(int confirm)
		{
			lock (m_oSyncRoot)
			{
				if (m_aWaitingReports.Count == 0)
					return;

				if (confirm != 0)
					File.AppendAllLines(LocalPath(m_sUsedStatURL), m_aWaitingReports);

				m_aWaitingReports.Clear();
			}

			if (confirm != 0)
				m_ConnectionPoint.Notify();
		}

		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
		{
			if (riid != typeof(_IStatObjEvents).GUID)
				throw new COMException("No connection point for " + riid, unchecked((int)0x80040200));

			ppCP = m_ConnectionPoint;
		}

		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Makes the line caller, channel id, channel version, then the given fields, separated by
		/// tabs; it is delivered at once unless confirmation is asked for.
		/// </summary>
		private void Report(params string[] in_aFields)
		{
			bool bDeliver;
			lock (m_oSyncRoot)
			{
				m_aWaitingReports.Add(string.Join("\t", m_sUsedCaller, m_sUsedChannelID, m_sUsedChannelVersion, string.Join("\t", in_aFields)));
				bDeliver = m_iShowConfirmFlag == 0;
			}

			if (bDeliver)
				StatConfirm(1);
		}

		/// <summary>
		/// A file: URL gives its local path; anything else is taken as a path.
		/// </summary>
		private static string LocalPath(string in_sURL)
		{
			Uri uri;
			return Uri.TryCreate(in_sURL, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : in_sURL;
		}

		/// <summary>
		/// The connection point for _IStatObjEvents; it keeps the advised sinks by cookie.
		/// </summary>
		private sealed class ConnectionPoint : IConnectionPoint
		{
			private Dictionary<int, _IStatObjEvents> m_Sinks = new Dictionary<int, _IStatObjEvents>();
			private int m_iLastCookie;

			public void GetConnectionInterface(out Guid pIID)
			{
				pIID = typeof(_IStatObjEvents).GUID;
			}

			public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
			{
				ppCPC = new StatObjClass();
			}

			public void Advise(object pUnkSink, out int pdwCookie)
			{
				lock (m_Sinks)
				{
					pdwCookie = ++m_iLastCookie;
					m_Sinks.Add(pdwCookie, (_IStatObjEvents)pUnkSink);
				}
			}

			public void Unadvise(int dwCookie)
			{
				lock (m_Sinks)
				{
					m_Sinks.Remove(dwCookie);
				}
			}

			public void EnumConnections(out IEnumConnections ppEnum)
			{
				throw new NotImplementedException();
			}

			internal void Notify()
			{
				List<_IStatObjEvents> aSinks;
				lock (m_Sinks)
				{
					aSinks = new List<_IStatObjEvents>(m_Sinks.Values);
				}

				foreach (_IStatObjEvents sink in aSinks)
					sink.OnLastReportFinished();
			}
		}
	}
}
