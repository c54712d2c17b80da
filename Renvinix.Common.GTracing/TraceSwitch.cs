using System.Diagnostics;

namespace Renvinix.Common.GTracing
{
	/// <summary>
	/// This switch determines the messages being sent to the trace listeners
	/// </summary>
	internal class TraceSwitch : Switch 
	{
		/// <summary>
		/// Current trace level set
		/// </summary>
		protected TraceLevel m_enumLevel;
		/// <summary>
		/// Core public functions
		/// </summary>
		protected bool m_bTraceError;
		protected bool m_bTraceInfo;
		protected bool m_bTraceOff;
		protected bool m_bTraceVerbose;
		protected bool m_bTraceWarning;
		protected bool m_bTraceFatal;
		
		public TraceSwitch(string in_sDisplayName,string in_sDescription) 
			: base(in_sDisplayName, in_sDescription)
		{
		}

		/// <summary>
		/// Sets or gets the trace level, values between 0 and 6 (inclusive) are valid
		/// too low or too high values will be error but processed as boundary values.
		/// </summary>
		public TraceLevel Level
		{
			get {return m_enumLevel;}
			// Every assignment goes through the clamp and recomputes all flags.
			set {this.SetSwitchSetting((int)value);}
		}

		/// <summary>
		/// Gets if no messages are allowed to be tracked. 
		/// </summary>
		public bool TraceOff {get{return m_bTraceOff;}}
		/// <summary>
		/// Gets if the current trace level is set to verbose. 
		/// </summary>
		public bool TraceVerbose {get{return m_bTraceVerbose;}}
		/// <summary>
		/// Gets if the current trace level is set to informative. 
		/// </summary>
		public bool TraceInfo {get{return m_bTraceInfo;}}
		/// <summary>
		/// Gets if the current trace level is set to warning. 
		/// </summary>
		public bool TraceWarning {get{return m_bTraceWarning;}}
		/// <summary>
		/// Gets if the current trace level is set to error. 
		/// </summary>
		public bool TraceError {get{return m_bTraceError;}}
		/// <summary>
		/// Gets if the current trace level is set to fatal. 
		/// </summary>
		public bool TraceFatal {get{return m_bTraceFatal;}}

		/// <summary>
		/// Sets the switch according to its self defined rules.
		/// </summary>
		/// <param name="in_iValue">The new switch value.</param>
		protected void SetSwitchSetting(int in_iValue) 
		{
			// Establish the boundary conditions in case the user is inserting odd values
			// at the trace level.
			in_iValue = in_iValue < 0 ? 0: in_iValue;
			// The value is clamped to the range 0 to 6, so 9 acts as 6 and -2 acts as 0.
			in_iValue = in_iValue > (int)TraceLevel.Off ? (int)TraceLevel.Off: in_iValue; 

			// Set the level
			m_enumLevel = (TraceLevel)in_iValue;

			// Set the flags
			m_bTraceOff=false;  
			// The flags are cumulative: level n sets every flag whose threshold is at most n. For
			// example, 4 sets Info, Warning, Error and Fatal, and 0 sets none; 6, Off, sets Off
			// alone.
			if (in_iValue >= (int)TraceLevel.Off) m_bTraceOff = true;
			// Off passes none of the level thresholds below.
			if (m_bTraceOff) in_iValue = 0;

			m_bTraceVerbose=false;  
			if (in_iValue >= (int)TraceLevel.Verbose) m_bTraceVerbose = true;

			m_bTraceInfo=false;  
			if (in_iValue >= (int)TraceLevel.Info) m_bTraceInfo = true;

			m_bTraceWarning = false;  
			if (in_iValue >= (int)TraceLevel.Warning) m_bTraceWarning = true;

			m_bTraceError=false;  
			if (in_iValue >= (int)TraceLevel.Error) m_bTraceError = true;

			m_bTraceFatal = false;  
			if (in_iValue >= (int)TraceLevel.Fatal) m_bTraceFatal = true;
		}
	}
}
