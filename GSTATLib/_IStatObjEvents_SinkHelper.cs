using System.Runtime.InteropServices;

namespace GSTATLib
{
	/// <summary>
	/// The sink that _IStatObjEvents_EventProvider advises, one for each subscribed handler; it
	/// hands the event on to that handler.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _IStatObjEvents_SinkHelper : _IStatObjEvents
	{
		public int m_dwCookie;
		public _IStatObjEvents_OnLastReportFinishedEventHandler m_OnLastReportFinishedDelegate;

		internal _IStatObjEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnLastReportFinishedDelegate = null;
		}

		public void OnLastReportFinished()
		{
			if (m_OnLastReportFinishedDelegate != null)
			{
				m_OnLastReportFinishedDelegate();
			}
		}
	}
}
