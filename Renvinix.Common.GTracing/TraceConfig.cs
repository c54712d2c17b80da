using System.Diagnostics;

namespace Renvinix.Common.GTracing
{
	/// <summary>
	/// This class contains configuration for tracing
	/// </summary>
	public  class TraceConfig
	{

		private static TraceSwitch objSwitch;

		//Specifies instance settings
		private static uint m_iTraceSeverity;

		static TraceConfig()
		{
			// Declaring the Trace Switch
			objSwitch = new TraceSwitch("Trace Switch", "This is switch for tracing");
			//Ponemos el valor de Severity a 6 que es OFF para asegurarnos que no tracee
			//hasta que lea de config
			m_iTraceSeverity = (uint)(TraceLevel.Off);
			// This overwrites the Off placeholder. Reading the setting runs the Tracing static
			// constructor if it has not run yet.
			m_iTraceSeverity = Tracing.CommonTracingSetting.TracingParameters.Severity;

			// Configuration part.
			objSwitch.Level=(TraceLevel)m_iTraceSeverity;
		}


		public static bool TraceOff
		{
			get
			{
				return objSwitch.TraceOff;
			}
		}

		public static bool TraceVerbose
		{
			get
			{
				return objSwitch.TraceVerbose;
			}
		}
		public static bool TraceInfo
		{
			get
			{
				return objSwitch.TraceInfo;
			}
		}
		public static bool TraceWarning
		{
			get
			{
				return objSwitch.TraceWarning;
			}
		}
		public static bool TraceError
		{
			get
			{
				return objSwitch.TraceError;
			}
		}
		public static bool TraceFatal
		{
			get
			{
				return objSwitch.TraceFatal;
			}
		}
	}
}
