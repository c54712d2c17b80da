/*
 * Reads a plug-in configuration section into a list of component descriptions. The configuration
 * system calls PlugInSectionHandler.Create with the section's XML. Each child element named
 * Component becomes a ComponentSettings holding its assembly, type and interface attribute values,
 * plus every remaining attribute as a name/value pair. The settings are collected in document
 * order in the PlugInsSettings object that Create returns.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Specialized;
using System.Xml;

namespace Renvinix.Common.GUtilities
{
	public class ComponentSettings
	{

		/// <summary>
		/// Holds every attribute of the element other than assembly, type and interface, keyed by
		/// attribute name; it is created with the object, so it is never null.
		/// </summary>
		private NameValueCollection m_OtherAttributes = new NameValueCollection();

		private string m_sAssemblyName;
		public string AssemblyName
		{
			get
			{
				return m_sAssemblyName;
			}
			set
			{ 
				m_sAssemblyName = value;
			}
		}

		private string m_sTypeName;
		public string TypeName
		{
			get
			{
				return m_sTypeName;
			}
			set
			{ 
				m_sTypeName = value;
			}
		}

		private string m_sInterfaceName;
		public string InterfaceName
		{
			get
			{
				return m_sInterfaceName;
			}
			set
			{ 
				m_sInterfaceName = value;
			}
		}

		public NameValueCollection OtherAttributes
		{
			get
			{
				return m_OtherAttributes;
			}
		}
		public void AddOtherAttributes(string name, string value)
		{
			m_OtherAttributes.Add(name, value);
		}
	}

	public class PlugInsSettings
	{
		/// <summary>
		/// Holds ComponentSettings in the order their elements appear in the section; the list
		/// itself is exposed, so callers can also change it.
		/// </summary>
		private ArrayList m_Components = new ArrayList();

		public ArrayList Components
		{
			get
			{
				return m_Components;
			}
		}

		public void AddComponent(ComponentSettings in_Component)
		{
			m_Components.Add(in_Component);
		}
	}

	public class PlugInSectionHandler : IConfigurationSectionHandler
	{
		
		private const string COMPONENT_NODENAME = "Component";
		
		private const string COMPONENT_ASSEMBLY = "assembly";
		private const string COMPONENT_TYPE = "type";
		private const string COMPONENT_INTERFACE = "interface";

			
		// Creates a new section handler and 
		// returns the configuration settings for the specified section
		public object Create(Object parent, Object configContext, XmlNode section)
		{
			try
			{
				PlugInsSettings returnValue = new PlugInsSettings();

				if (section == null)
				{
					return returnValue;
				}

				// Temporary variables to minimize object instantiation
				XmlAttributeCollection nodeAttributes = section.Attributes;
				XmlNode attributeNode = null;

				// Loop through all the child nodes
				foreach (XmlNode child in section.ChildNodes)
				{
					// Check for a Component node

					if (child.Name == COMPONENT_NODENAME)
					{
						// Only children named exactly Component are read, with case counting;
						// other elements, text and comment nodes are skipped.
						ComponentSettings setting = new ComponentSettings();

						//get define attributes
						nodeAttributes = child.Attributes;

						// RemoveNamedItem takes each known attribute out of the element's own
						// collection, which changes the XML node itself, so the loop below sees
						// only the leftover attributes; a missing attribute leaves the property
						// null.
						attributeNode = nodeAttributes.RemoveNamedItem(COMPONENT_ASSEMBLY);
						if(attributeNode != null) 
						{
							setting.AssemblyName = attributeNode.Value ;
						}

						attributeNode = nodeAttributes.RemoveNamedItem(COMPONENT_TYPE);
						if(attributeNode != null) 
						{
							setting.TypeName = attributeNode.Value ;
						}

						attributeNode = nodeAttributes.RemoveNamedItem(COMPONENT_INTERFACE);
						if(attributeNode != null) 
						{
							setting.InterfaceName = attributeNode.Value ;
						}

						//plus all other attributes
						for(int iIndex = 0 ; iIndex < nodeAttributes.Count ; iIndex++)
						{
							setting.AddOtherAttributes(nodeAttributes.Item(iIndex).Name, nodeAttributes.Item(iIndex).Value);
						}
						
						returnValue.AddComponent(setting);
						
					}
				}
				returnValue.Components.TrimToSize();

				return returnValue;
			}
			catch (Exception e)
			{
				// Any failure while reading is rethrown as a configuration error carrying the
				// original exception and the section node.
				throw new ConfigurationErrorsException("Error loading Plug-In configuration", e, section);
			}

		}

	}
}
