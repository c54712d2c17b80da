namespace GSTATLib
{
	/// <summary>
	/// The event side of _IStatObjEvents, in the accessor form that _IStatObjEvents_EventProvider
	/// implements.
	/// </summary>
	public interface _IStatObjEvents_Event
	{
		void add_OnLastReportFinished(_IStatObjEvents_OnLastReportFinishedEventHandler value);
		void remove_OnLastReportFinished(_IStatObjEvents_OnLastReportFinishedEventHandler value);
	}
}
