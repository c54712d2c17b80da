/*
 * Connects a COM object's connection-point events to .NET delegates for the OnLastReportFinished
 * event. The constructor only stores the container. The first add looks up the connection point
 * for the _IStatObjEvents interface, and each add then advises a new sink helper holding one
 * delegate and its cookie. Remove unadvises the first helper whose delegate matches and releases
 * the connection point once the last helper is gone. Add and remove both lock on the instance, so
 * the list and the connection point change together.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Collections;
using System.Reflection;
using System.Threading;
namespace GSTATLib
{
	/// <summary>
	///Wrapper class for sink helper _IStatObjEvents_EventProvider.
	/// </summary>
	internal sealed class _IStatObjEvents_EventProvider : _IStatObjEvents_Event, IDisposable
	{
		#region local variables

		/// <summary>
		/// Cast from the constructor argument and used only by Init to find the connection point.
		/// </summary>
		private IConnectionPointContainer m_ConnectionPointContainer;
		/// <summary>
		/// Holds one sink helper per added delegate. It is set to null when the last helper is
		/// removed and recreated by Init on the next add.
		/// </summary>
		private ArrayList m_aEventSinkHelpers;
		/// <summary>
		/// Null until the first add and again after the last remove. Add treats null as the signal
		/// to call Init.
		/// </summary>
		private IConnectionPoint m_ConnectionPoint;
		#endregion

		#region Initialization and uninitialization of _IStatObjEvents_EventProvider

		/// <summary>
		///Initializes _IStatObjEvents_EventProvider class
		/// </summary>
		private void Init()
		{
			IConnectionPoint pConnPt = null;

			Guid guid = typeof(_IStatObjEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref guid, out pConnPt);
			m_ConnectionPoint = pConnPt;
				
			// Init runs only while the connection point is null, when this list is unset or
			// already cleared, so no helper is dropped here.
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}
			
	
		#endregion
                

                public void add_OnLastReportFinished(_IStatObjEvents_OnLastReportFinishedEventHandler value)
                {
                    Monitor.Enter(this);
                    try
                    {
                        if (m_ConnectionPoint == null)
                        {
                            Init();
                        }
                        _IStatObjEvents_SinkHelper sinkHelper = new _IStatObjEvents_SinkHelper();
                        int cookie = 0;
                        // Advise returns the cookie that remove later passes to Unadvise. If
                        // Advise throws, the helper is never added to the list.
                        m_ConnectionPoint.Advise(sinkHelper, out cookie);
                        sinkHelper.m_dwCookie = cookie;
                        sinkHelper.m_OnLastReportFinishedDelegate = value;
                        m_aEventSinkHelpers.Add(sinkHelper);
                    }
                    finally
                    {
                        Monitor.Exit(this);
                    }
                }
		public void remove_OnLastReportFinished(_IStatObjEvents_OnLastReportFinishedEventHandler value)
		{
                  Monitor.Enter(this);
                  try
                  {
                        if (m_aEventSinkHelpers != null)
                        {
                            int index = 0;
                            int count = m_aEventSinkHelpers.Count;
                            if (index < count)
                            {
                                do
                                {
                                    _IStatObjEvents_SinkHelper sinkHelper = (_IStatObjEvents_SinkHelper)m_aEventSinkHelpers[index];
                                    // Only the first matching helper is removed, so a delegate
                                    // added twice needs two removes.
                                    if ((sinkHelper.m_OnLastReportFinishedDelegate != null) 
                                        && sinkHelper.m_OnLastReportFinishedDelegate.Equals(value))      
                                    {
                                        m_aEventSinkHelpers.RemoveAt(index);
                                        m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        // Count was read before RemoveAt, so 1 means the list is
                                        // now empty. With two helpers, count is 2 and the
                                        // connection point stays.
                                        if (count <= 1)
                                        {
                                            Marshal.ReleaseComObject(m_ConnectionPoint);
                                            m_ConnectionPoint = null;
                                            m_aEventSinkHelpers = null;
                                        }
                                        break;
                                     }
                                     index++;
                                 }
                                 while (index < count);
                              }
                          }
                  }
                  finally
                  {
                      Monitor.Exit(this);
                  }
                }
                
		#region Constructor and destructor of _IStatObjEvents_EventProvider
		public _IStatObjEvents_EventProvider(object pContainer)
		{
			m_ConnectionPointContainer = (IConnectionPointContainer) pContainer;
		}
				
		public void Dispose() 
		{
			// Runs the finalizer through reflection, then suppresses the garbage collector's later
			// call so it does not run twice.
			GetType().GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(this, null);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
