/*
 * Creates plug-in objects through reflection and lets callers supply a fallback when the runtime
 * cannot resolve an assembly or type. Validate checks for, or searches for, a type implementing an
 * interface named by a string. The Activate overloads create an instance from an assembly name or
 * an Assembly, optionally falling back to a global type lookup. The two static events attach one
 * shared handler to the current domain's AssemblyResolve or TypeResolve event, and that handler
 * passes the failing name to the registered callbacks and returns their Assembly to the runtime.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Renvinix.Common.GTracing;

namespace Renvinix.Common.GUtilities
{
    /// <summary>
    /// Summary description for PluginsLoader.
    /// </summary>
    public static class PluginsLoader
    {
        #region public members

        public static Type Validate(object in_oComponent, string in_sInterfaceName)
        {
            Type returnValue = null;

            // A null object or a null or empty name yields null instead of an exception; otherwise
            // the result is whatever interface Type.GetInterface finds for that name, or null.
            if (in_oComponent != null && in_sInterfaceName != null && in_sInterfaceName != "")
            {
                returnValue = in_oComponent.GetType().GetInterface(in_sInterfaceName);
            }

            return returnValue;
        }

        public static object Validate(Assembly in_Assembly, string in_sInterfaceName)
        {
            object returnValue = null;

            // Returns a new instance of the first exported class whose interface has exactly the
            // given full name, so a short name that GetInterface matches is still rejected; null
            // if no class qualifies. Creation uses the type's parameterless constructor.
            foreach (Type type in in_Assembly.GetExportedTypes())
            {
                Type interfaceType = type.GetInterface(in_sInterfaceName);

                // look for a type the implements the interface (class implements interface) 
                // and the interface itself has the specified name
                if (interfaceType != null && type.IsClass && (interfaceType.FullName == in_sInterfaceName))
                {
                    returnValue = in_Assembly.CreateInstance(type.FullName);
                    break;
                }
            }

            return returnValue;
        }

        public static object Activate(string in_sAssembly, string in_sTypeName)
        {
            // The assembly is given by display name and loaded into the current domain, and the
            // created object is unwrapped to a direct reference.
            return AppDomain.CurrentDomain.CreateInstanceAndUnwrap(in_sAssembly, in_sTypeName);
        }

        public static object Activate(Assembly in_oAssembly, string in_sTypeName)
        {
            // Returns null, not an exception, when the assembly has no type by that name.
            return in_oAssembly.CreateInstance(in_sTypeName);
        }

        public static object Activate(Assembly in_oAssembly, string in_sTypeName, bool in_EnableGlobalResolve)
        {
            object returnValue = Activate(in_oAssembly, in_sTypeName);
            if (returnValue == null)
            {
                if (in_EnableGlobalResolve)
                {
                    // Type.GetType searches the calling assembly and the core library unless the
                    // name is assembly-qualified; a type it finds is then created from its own
                    // assembly.
                    Type typeToCreate = Type.GetType(in_sTypeName);

                    if (typeToCreate != null)
                    {
                        returnValue = Activate(typeToCreate.Assembly, typeToCreate.FullName);
                    }
                }
            }

            return returnValue;

        }
        #endregion public members

        #region events
        public delegate Assembly LoadAssemblyFailureDelegater(AppDomain in_oDomain, string in_sAssemblyName);
        public delegate Assembly LoadTypeFailureDelegater(AppDomain in_oDomain, string in_sTypeName);

        private static LoadAssemblyFailureDelegater m_LoadAssemblyFailureCallback;
        private static LoadTypeFailureDelegater m_LoadTypeFailureCallback;

        public static event LoadAssemblyFailureDelegater LoadAssemblyFailureEvent
        {

            add
            {
                // Removing before adding keeps exactly one domain handler attached however many
                // callbacks subscribe, because removing a handler that is not attached does
                // nothing.
                AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AssemblyResolveHandler);
                m_LoadAssemblyFailureCallback += value;
            }

            remove
            {
                // The domain handler is detached only with the last callback.
                m_LoadAssemblyFailureCallback -= value;
                if (m_LoadAssemblyFailureCallback == null)
                    AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(AssemblyResolveHandler);
            }
        }

        public static event LoadTypeFailureDelegater LoadTypeFailureEvent
        {

            add
            {
                // The same single-attachment pattern as for assemblies, on the domain's
                // TypeResolve event.
                AppDomain.CurrentDomain.TypeResolve -= new ResolveEventHandler(TypeResolveHandler);
                AppDomain.CurrentDomain.TypeResolve += new ResolveEventHandler(TypeResolveHandler);
                m_LoadTypeFailureCallback += value;
            }

            remove
            {
                m_LoadTypeFailureCallback -= value;
                if (m_LoadTypeFailureCallback == null)
                    AppDomain.CurrentDomain.TypeResolve -= new ResolveEventHandler(TypeResolveHandler);
            }
        }

        private static Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            Assembly returnValue = null;
            try
            {
                // The runtime raises the event with the domain as sender. When several callbacks
                // are subscribed, the multicast call returns the last one's result.
                System.AppDomain domain = (System.AppDomain)sender;
                string sAssemblyName = args.Name;

                Trace.WriteLineIf(TraceConfig.TraceWarning, "Load of type :" + sAssemblyName + " in domain :" + domain.FriendlyName + " failed");

                if (m_LoadAssemblyFailureCallback != null)
                {
                    returnValue = m_LoadAssemblyFailureCallback(domain, sAssemblyName);
                }
                else
                {
                    Trace.WriteLineIf(TraceConfig.TraceFatal, "there is no callback to load assembly at the second time");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from callbacks are traced and swallowed, and the null return tells
                // the runtime the assembly still cannot be resolved.
                Trace.WriteLineIf(TraceConfig.TraceFatal, "the second attempt to load assembly failed due to :" + ex.Message);
            }

            return returnValue;
        }

        private static Assembly TypeResolveHandler(object sender, ResolveEventArgs args)
        {
            Assembly returnValue = null;
            try
            {
                System.AppDomain domain = (System.AppDomain)sender;

                string sTypeName = args.Name;
                Trace.WriteLineIf(TraceConfig.TraceWarning, "Load of type :" + sTypeName + " in domain :" + domain.FriendlyName + " failed");

                if (m_LoadTypeFailureCallback != null)
                {
                    // A type-failure callback returns the Assembly that contains the type, which
                    // the runtime then searches.
                    returnValue = m_LoadTypeFailureCallback(domain, sTypeName);
                }
                else
                {
                    Trace.WriteLineIf(TraceConfig.TraceFatal, "there is no callback to load type at the second time");
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(TraceConfig.TraceFatal, "the second attempt to load assembly failed due to :" + ex.Message);
            }
            return returnValue;
        }
        #endregion
    }
}
