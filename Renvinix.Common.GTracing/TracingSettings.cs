/*
 * Holds the tracing configuration model and the two app.config section handlers that fill it.
 * ListenerSectionHandler turns each Listener element into a ListenerSettings with assembly, type
 * and other attributes. CommonTracingSectionHandler reads Components into TracedComponents and
 * Parameters into TracingParameters inside a CommonTracingSetting. Text values go through Convert,
 * and a value that does not convert leaves the default in place. Any other failure in a handler is
 * wrapped in ConfigurationErrorsException. TraceLevel runs from Fatal 1 to Off 6, the order
 * TraceSwitch uses for its cumulative flags.
 */
using System;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;

namespace Renvinix.Common.GTracing
{
	public enum TraceLevel : uint
	{
		/// <summary>
		/// Off is the highest number; TraceSwitch treats it as a separate case that clears every
		/// level flag.
		/// </summary>
		Off     = 0x06,
		Verbose = 0x05,
		Info    = 0x04,
		Warning = 0x03,
		Error   = 0x02,
		Fatal   = 0x01
	}

	/// <summary>
	/// Available Listeners and their options
	/// </summary>
	public class ListenerSettings
	{
		private string m_sAssemblyName;
        private string m_sTypeName;

		public string AssemblyName
		{
			get{return m_sAssemblyName;}
			set{m_sAssemblyName=value;}
		}

		public string TypeName
		{
			get{return m_sTypeName;}
			set{m_sTypeName=value;}
		}

		public NameValueCollection OtherAttributes{get{return m_OtherAttributes;}}

		/// <summary>
		/// The first value given for a name is kept, and later duplicates are dropped.
		/// </summary>
		internal void AddOtherAttributes(string in_sName, string in_sValue)
		{
			if(m_OtherAttributes[in_sName]==null)
				m_OtherAttributes.Add(in_sName, in_sValue);
		}

		private NameValueCollection m_OtherAttributes = new NameValueCollection();
	}

	/// <summary>
	/// Summary description for ListenersSettings.
	/// </summary>
	public class ListenersSettings
	{
		public ArrayList Listeners{get{return m_Listeners;}}

		public void AddListener(ListenerSettings in_Listener)
		{
			m_Listeners.Add(in_Listener);
		}

		/// <summary>
		/// Kept in section order; GetListenerSettings returns the first match, so the earlier
		/// element wins.
		/// </summary>
		private ArrayList m_Listeners = new ArrayList();

	}

	/// <summary>
	/// Summary description for ListenerSectionHandler.
	/// </summary>
	public class ListenerSectionHandler : IConfigurationSectionHandler
	{
		private const string LISTENER_NODENAME		= "Listener";
		private const string LISTENER_ASSEMBLY		= "assembly";
		private const string LISTENER_TYPE			= "type";

		public object Create(object parent, object configContext, XmlNode section)
		{
			try
			{
				ListenersSettings objConfiguration = new ListenersSettings();
				if( section == null )
					return objConfiguration;

				// Override the default settings with those in the app.config file.
				XmlNode objOverriddenNode;

				XmlAttributeCollection objAttributes = section.Attributes;

				// Consider each node below the Listeners node in the app.config file.
				foreach ( XmlNode objListenerNode in section.ChildNodes )
				{
					if(objListenerNode.Name==LISTENER_NODENAME)
					{
						ListenerSettings objL = new ListenerSettings();

						objAttributes = objListenerNode.Attributes;	// Listener nodes with specified attributes
						// RemoveNamedItem takes assembly and type out of the attribute collection,
						// so the loop below copies only the remaining attributes into
						// OtherAttributes.
						objOverriddenNode = objAttributes.RemoveNamedItem(LISTENER_ASSEMBLY);
						if(objOverriddenNode!=null)
							objL.AssemblyName  = objOverriddenNode.Value;
						
						objOverriddenNode = objAttributes.RemoveNamedItem(LISTENER_TYPE);
						if(objOverriddenNode!=null)
							objL.TypeName  = objOverriddenNode.Value;

						for(int i=0;i<objAttributes.Count;i++)
						{
							objL.AddOtherAttributes(objAttributes.Item(i).Name, objAttributes.Item(i).Value);
						}


						objConfiguration.AddListener(objL);
					}
				}

				objConfiguration.Listeners.TrimToSize();

				return objConfiguration;
			} 
			catch ( Exception e ) 
			{
				// Carries the section node so the configuration system can report where loading
				// failed.
				throw new ConfigurationErrorsException( "Error loading ListenerSectionHandler", e, section );
			}
		}
	}

	public class TracedComponents
	{
		private bool m_bUncategorisedComponent;

		internal string UncategorisedComponent
		{
			set
			{
				try
				{
					// Convert.ToBoolean accepts "true" or "false" in any case. Other text throws,
					// and the catch leaves the flag as it was, false by default.
					this.EnableTraceUncategorisedComponent = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceUncategorisedComponent
		{
			get{return m_bUncategorisedComponent;}
			set{m_bUncategorisedComponent=value;}
		}

		public ListDictionary Components{get{return m_Components;}}

		/// <summary>
		/// Only the first attribute with a given name is stored, and its value becomes false if it
		/// does not parse.
		/// </summary>
		internal void AddComponent(string in_sName, string in_sEnableTracing)
		{
			if(!m_Components.Contains(in_sName))
			{
			bool bEnableTracingForComponent = false;
				try
				{
					bEnableTracingForComponent = Convert.ToBoolean(in_sEnableTracing);
				}
				catch{}

				m_Components.Add(in_sName, bEnableTracingForComponent);
			}

		}

		// <string:name, bool:enable>
		private ListDictionary m_Components = new ListDictionary();
	}

	public class TracingParameters
	{
		/// <summary>
		/// Info (4) is used when the severity attribute is absent or is not a valid unsigned
		/// number.
		/// </summary>
		private uint m_iSeverityLevel=(uint)(TraceLevel.Info);
		private bool m_bTraceDateTime=true;
		private bool m_bTraceMethodName=true;
		/// <summary>
		/// Unlike the other flags, this one defaults to false.
		/// </summary>
		private bool m_bTraceFullName;
		private bool m_bTraceThread=true;
		private bool m_bTraceProcess=true;
		private bool m_bTraceSeparateLogs=true;

		internal void SetSeverity(string in_sLevel)
		{
			try
			{
				// A number such as 9 is stored as given; TraceSwitch.SetSwitchSetting later limits
				// it to 6, Off.
				m_iSeverityLevel = Convert.ToUInt32(in_sLevel);
			}
			catch{}
		}

		public uint Severity { get{return m_iSeverityLevel;}}

		internal string TraceDateTime
		{
			set
			{
				try
				{
					m_bTraceDateTime = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceDateTime{get{return m_bTraceDateTime;}}

		internal string TraceMethodName
		{
			set
			{
				try
				{
					m_bTraceMethodName = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceMethodName{get{return m_bTraceMethodName;}}

		internal string TraceFullName
		{
			set
			{
				try
				{
					m_bTraceFullName = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceFullName{get{return m_bTraceFullName;}}

		internal string TraceThread
		{
			set
			{
				try
				{
					m_bTraceThread = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceThread{get{return m_bTraceThread;}}

		internal string TraceProcess
		{
			set
			{
				try
				{
					m_bTraceProcess = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceProcess{get{return m_bTraceProcess;}}

		internal string TraceSeparateLogs
		{
			set
			{
				try
				{
					m_bTraceSeparateLogs = Convert.ToBoolean(value);
				}
				catch{}
			}
		}

		public bool EnableTraceSeparateLogs{get{return m_bTraceSeparateLogs;}}

	}

	public class CommonTracingSetting
	{
		/// <summary>
		/// Both parts start as defaults, so a Tracing section with only one child element still
		/// gives a complete setting.
		/// </summary>
		private TracedComponents m_TracedComponents=new TracedComponents();
		private TracingParameters m_TracingParameters=new TracingParameters();
		public TracedComponents TracedComponents{get{return m_TracedComponents;} set{m_TracedComponents=value;}}
		public TracingParameters TracingParameters{get{return m_TracingParameters;} set{m_TracingParameters=value;}}

	}

	/// <summary>
	/// Common Tracing section - common things for all Listeners
	/// It Is Custom Common Tracing section, e.g. it handles subsections
	/// which are NOT attributes, e.g. components in case
	/// &lt;Tracing&gt;
	///		&lt;Components uncategorised = "true"&gt;
	///		&lt;comp1 = "true"&gt;
	///		&lt;comp2 = "false"&gt;
	/// handles two sections: Components(and attributes with Components) and Parameters
	/// </summary>
	public class CommonTracingSectionHandler : IConfigurationSectionHandler
	{
		private const string COMPONENTS_NODENAME		= "Components";
		private const string UNCATEGORISED_NODENAME		= "uncategorised";
		
		private const string PARAMETERS_NODENAME		= "Parameters";
		private const string SEVERITY_NODENAME			= "severity";
		private const string DATETIME_NODENAME			= "dateTime";
		private const string METHOD_NODENAME			= "method";
		private const string FULLNAME_NODENAME			= "fullName";
		private const string THREADID_NODENAME			= "threadID";
		private const string SEPARATE_LOGS_NODENAME		= "separateLogsForDiffProcesses";
		private const string PROCESSID_NODENAME			= "processID";


		public object Create(object parent, object configContext, XmlNode section)
		{
			try
			{
				CommonTracingSetting objCommonTracingSetting = new CommonTracingSetting();
				// A null section gives all defaults.
				if(section==null)
					return objCommonTracingSetting;
				else
				{
					// Override the default settings with those in the app.config file.
					XmlNode objOverriddenNode;

					XmlAttributeCollection objAttributes = section.Attributes;

					// Consider each node below the Tracing node in the app.config file.
					foreach ( XmlNode objChildNode in section.ChildNodes )
					{
						// A later Components element replaces an earlier one rather than merging
						// with it; the same holds for Parameters.
						if(objChildNode.Name==COMPONENTS_NODENAME)
						{
							TracedComponents objTC = new TracedComponents();

							objAttributes = objChildNode.Attributes;	// Components nodes with specified attributes
							// uncategorised is removed first, so every remaining attribute is read
							// as a component name with its on/off value.
							objOverriddenNode = objAttributes.RemoveNamedItem(UNCATEGORISED_NODENAME);
							if(objOverriddenNode!=null)
								objTC.UncategorisedComponent  = objOverriddenNode.Value;

							for(int i=0;i<objAttributes.Count;i++)
							{
								objTC.AddComponent(objAttributes.Item(i).Name, objAttributes.Item(i).Value);
							}

							objCommonTracingSetting.TracedComponents = objTC;
						}
						else if(objChildNode.Name==PARAMETERS_NODENAME)
						{
							TracingParameters objTP = new TracingParameters();

							objAttributes = objChildNode.Attributes;	// Parameters node with specified attributes

							// Each recognised attribute is removed once read; unknown attributes
							// stay in the node and are ignored.
							objOverriddenNode = objAttributes.RemoveNamedItem(SEVERITY_NODENAME);
							if(objOverriddenNode!=null)
								objTP.SetSeverity(objOverriddenNode.Value);
							
							objOverriddenNode = objAttributes.RemoveNamedItem(DATETIME_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceDateTime  = objOverriddenNode.Value;

							objOverriddenNode = objAttributes.RemoveNamedItem(METHOD_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceMethodName  = objOverriddenNode.Value;

							objOverriddenNode = objAttributes.RemoveNamedItem(FULLNAME_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceFullName  = objOverriddenNode.Value;

							objOverriddenNode = objAttributes.RemoveNamedItem(THREADID_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceThread  = objOverriddenNode.Value;

							objOverriddenNode = objAttributes.RemoveNamedItem(THREADID_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceThread  = objOverriddenNode.Value;

							objOverriddenNode = objAttributes.RemoveNamedItem(PROCESSID_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceProcess  = objOverriddenNode.Value;

							objOverriddenNode = objAttributes.RemoveNamedItem(SEPARATE_LOGS_NODENAME);
							if(objOverriddenNode!=null)
								objTP.TraceSeparateLogs  = objOverriddenNode.Value;

							objCommonTracingSetting.TracingParameters = objTP;
						}
					}

					return objCommonTracingSetting;
				}
			} 
			catch ( Exception e ) 
			{
				throw new ConfigurationErrorsException( "Error loading CommonTracingSectionHandler", e, section );
			}
		}

	}
}
