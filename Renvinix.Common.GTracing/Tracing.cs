/*
 * Loads the Listeners and Tracing configuration sections into static fields, falling back to
 * default objects when a section is absent. The properties retry the load while a field is still
 * null. ListenerAttrs lets subscribers adjust a listener's attribute pairs, and
 * GetListenerSettings finds a listener by assembly and type name.
 */
using System;
using System.Configuration;
using System.Collections.Specialized;

namespace Renvinix.Common.GTracing
{
	/// <summary>
	/// Summary description for Tracing.
	/// </summary>
	public static class Tracing
	{
		private const string LISTENERS_SECTION		= "Listeners";
		private const string TRACING_SECTION		= "Tracing";

		private static ListenersSettings m_oListenersSettings;
		private static CommonTracingSetting m_oCommonTracingSetting;

		/// <summary>
		/// Runs before any member is used, so classes that read CommonTracingSetting in their own
		/// static constructors see the loaded values.
		/// </summary>
		static Tracing()
		{
			ReadConfig();
		}

		public delegate void ListenerAttrsEventHandler(string listenerName, ref NameValueCollection attrPairs);
		private static ListenerAttrsEventHandler m_ListenerAttrsEventHandler;
		public static event ListenerAttrsEventHandler ListenerAttrs
		{
			add{ m_ListenerAttrsEventHandler += value;}
			remove{ m_ListenerAttrsEventHandler -= value;}
		}

		/// <summary>
		/// attrPairs is passed by ref, so a handler may replace the collection and the caller gets
		/// the new one. With no subscribers, nothing happens.
		/// </summary>
		public static void Fire_ListenerAttrsEventHandler(string listenerName, ref NameValueCollection attrPairs)
		{
			if(m_ListenerAttrsEventHandler != null)
				m_ListenerAttrsEventHandler(listenerName, ref attrPairs);
		}

		internal static ListenersSettings ListenersSettings
		{
			get
			{
				// Does nothing once the field is set; it reloads only if an earlier attempt left
				// it null.
				ReadListenersConfig();
				return m_oListenersSettings;
			}
		}

		public static CommonTracingSetting CommonTracingSetting
		{
			get
			{
				ReadCommonTracingSetting();
				return m_oCommonTracingSetting;
			}
		}

		/// <summary>
		///  Returns ListenerSettings for Listener with speciefied implemental Assembly and / or Type
		/// </summary>
		public static ListenerSettings GetListenerSettings(string in_sImplementalAssembly
															,string in_sListenerTypeName)
		{
			ListenerSettings objLS = null;
			try
			{
				foreach(ListenerSettings objL in ListenersSettings.Listeners)
				{
					// Both names must match exactly and case-sensitively. The first match is
					// returned, or null if none matches.
					if(objL.AssemblyName == in_sImplementalAssembly && objL.TypeName == in_sListenerTypeName) // found necessary item
					{
						objLS = objL;
						break;
					}
				}


			}
			catch(Exception)
			{
			}

			return objLS;
		}


		private static void ReadConfig()
		{
			ReadListenersConfig();
			ReadCommonTracingSetting();
		}

		private static void ReadListenersConfig()
		{
			try
			{
				if(m_oListenersSettings == null)
				{
					m_oListenersSettings = ConfigurationManager.GetSection(LISTENERS_SECTION) as ListenersSettings;

					if (m_oListenersSettings == null) 
					{
						m_oListenersSettings = new ListenersSettings();
					}
				}
			}
			catch(Exception)
			{
			}
		}
		private static void ReadCommonTracingSetting()
		{
			try
			{
				if(m_oCommonTracingSetting == null)
				{
					m_oCommonTracingSetting = ConfigurationManager.GetSection(TRACING_SECTION) as CommonTracingSetting;

					if (m_oCommonTracingSetting == null) 
					{
						m_oCommonTracingSetting = new CommonTracingSetting();
					}
				}
			}
			catch(Exception)
			{
				// A section that cannot be read gives the defaults, as a missing one does.
				m_oCommonTracingSetting = new CommonTracingSetting();
			}
		}
	}
}
