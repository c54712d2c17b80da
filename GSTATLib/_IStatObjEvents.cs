using System.Runtime.InteropServices;

namespace GSTATLib
{
	/// <summary>
	/// The statistics object's outgoing event interface, under the GUID that
	/// _IStatObjEvents_EventProvider asks the connection point container for.
	/// </summary>
	[Guid("44B7D7E3-E7EC-46C9-882C-40624A2A53A2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _IStatObjEvents
	{
		[DispId(1)]
		void OnLastReportFinished();
	}
}
