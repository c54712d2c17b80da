/*
 * Declares the parameterless handler type for the OnLastReportFinished event that StatObjClass
 * raises.
 */
namespace GSTATLib
{
	public delegate void _IStatObjEvents_OnLastReportFinishedEventHandler();
}
