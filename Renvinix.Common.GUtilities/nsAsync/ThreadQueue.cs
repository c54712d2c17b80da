/*
 * Runs delegates asynchronously, one at a time in FIFO order, on a single background thread owned
 * by each queue. Producers enqueue under the ReaderWriterLock and signal the auto-reset work
 * event. The worker waits on that event and on the exit event, pops one item under the lock, and
 * invokes it outside the lock. The constructor returns only after the worker has started, and
 * Dispose signals exit, waits briefly, then runs whatever is still queued on the disposing thread.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization.Formatters.Soap;
using Renvinix.Common.GTracing;

namespace Renvinix.Common.GUtilities.nsAsync
{
	/// <summary>
	/// Summary description for ThreadQueue.
	/// </summary>
	/// 
	public class ThreadQueue : IDisposable
	{
		private class WorkItem
		{
			public Delegate Callback = null;
			public object[] Params = null;

			public WorkItem(System.Delegate in_Callback, params object[] in_Params)
			{
				Callback = in_Callback;

				// Copies the argument array so later changes to the caller's array do not reach
				// the queued call; the objects themselves are shared.
				Params = new object[in_Params.Length];

				int i = 0;
				foreach (object param in in_Params)
				{
					Params[i++] = param;
				}
			}
		}

		private Thread m_WorkingThread;
		private Queue m_WorkItems;

		#region Synchronization
		private AutoResetEvent m_WorkItemEvent;
		private AutoResetEvent m_ExitEvent;
		private AutoResetEvent m_StartEvent;
		private ReaderWriterLock m_QueueLock;
		#endregion
		
		public ThreadQueue()
		{
			Init(ThreadPriority.Normal);
		}

		public ThreadQueue(ThreadPriority in_ePriority)
		{
			Init(in_ePriority);
		}

		private void Init(ThreadPriority in_ePriority)
		{
			m_WorkItems			= new Queue();

			m_QueueLock			= new ReaderWriterLock();
			m_WorkItemEvent		= new AutoResetEvent(false);
			m_ExitEvent			= new AutoResetEvent(false);
			m_StartEvent		= new AutoResetEvent(false);

			// The queue owns one worker thread per instance, and all items run on it in FIFO
			// order; it is a background thread, so a queue never disposed does not keep the
			// process alive.
			m_WorkingThread		= new Thread(new ThreadStart(ProcessQueuedWorkItems));
			m_WorkingThread.IsBackground = true;
			m_WorkingThread.Priority = in_ePriority;
			m_WorkingThread.Start();

			// Items added before the worker starts waiting are not lost, because the auto-reset
			// event stays set until the worker waits on it.
			m_StartEvent.WaitOne();
		}

		public void Dispose()
		{
			try
			{
				m_ExitEvent.Set();
				// The worker sees the exit event only once the queue is empty, so this waits up to
				// 500 ms for pending items; a worker still running after that is aborted.
				bool bExit = m_WorkingThread.Join(500);
				if (!bExit)
				{
					Trace.WriteLineIf(TraceConfig.TraceError, "Stop of Thread Queue is timeout so abort thread");
					m_WorkingThread.Abort();
				}
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(TraceConfig.TraceError , "Stop of Thread Queue failed due to " + e.Message);
			}
			finally
			{
				m_QueueLock.AcquireWriterLock(Timeout.Infinite); 
				// Items still queued run synchronously on the disposing thread, in order, while
				// the writer lock is held.
				while (m_WorkItems.Count > 0)
				{
					WorkItem poppedWorkItem = m_WorkItems.Dequeue() as WorkItem;
					
					// Invoke it
					poppedWorkItem.Callback.DynamicInvoke(poppedWorkItem.Params);
				}
				m_QueueLock.ReleaseWriterLock();
			}
		}

		public void AddWorkItem(Delegate in_Callback, params object[] in_WorkItemParams)
		{
			m_QueueLock.AcquireWriterLock(Timeout.Infinite);
            
			WorkItem newItem = new WorkItem(in_Callback, in_WorkItemParams);
			m_WorkItems.Enqueue(newItem);

			Trace.WriteLineIf(TraceConfig.TraceInfo, "New work item (num = " + m_WorkItems.Count + ") was added");

			m_WorkItemEvent.Set();
			m_QueueLock.ReleaseWriterLock();
		}

		public bool AddWorkItemByValue(Delegate in_Callback, string in_sCopyMethodName, params object[] in_WorkItemParams)
		{
			try
			{
				object[] params_copy = new object[in_WorkItemParams.Length];
				int i = 0;

                System.Reflection.MethodInfo mthClone = null;

				foreach (object param in in_WorkItemParams)
				{
					// Value-type parameters are stored as they are. Each reference parameter is
					// copied by calling its public parameterless method named in_sCopyMethodName,
					// or, when there is none, by a SOAP serialize and deserialize round trip if
					// the type is serializable.
					if (param.GetType().IsValueType)
					{
						params_copy[i++] = param;
					}
					else
					{
						mthClone = param.GetType().GetMethod(in_sCopyMethodName, new Type[]{});
						if (mthClone != null)
						{
							params_copy[i++] = mthClone.Invoke(param, null);
						}
						else
						{
							if (param.GetType().IsSerializable == true)
							{
								System.IO.Stream stream = new System.IO.MemoryStream();
								System.Runtime.Serialization.IFormatter formatter = new SoapFormatter();
								formatter.Serialize(stream, param);
								stream.Seek(0, System.IO.SeekOrigin.Begin);
								params_copy[i++] = formatter.Deserialize(stream);
							}
							else
							{
								// A parameter that cannot be copied, or a null parameter whose
								// GetType throws, makes the call return false with nothing
								// enqueued.
								throw new System.InvalidCastException("impossible to copy work item's parameter");
							}
						}
					}
				}
				AddWorkItem(in_Callback, params_copy);
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "cannot add work item to queue by value due to :" + e.Message);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Drops pending items without invoking them; the event may still be set, so the worker can
		/// wake to an empty queue, which it passes over.
		/// </summary>
		public void Clear()
		{
			m_QueueLock.AcquireWriterLock(Timeout.Infinite);
			m_WorkItems.Clear();
			m_QueueLock.ReleaseWriterLock();
		}

		public int Count
		{
			get
			{
				int count = 0;
				m_QueueLock.AcquireReaderLock(Timeout.Infinite);
				count = m_WorkItems.Count;
				m_QueueLock.ReleaseReaderLock();
				return count;
			}
		}
        
        public bool CompareThread(System.Threading.Thread in_Thread)
        {
            // Lets a caller check whether it is running on this queue's worker, for example by
            // passing Thread.CurrentThread.
            return (m_WorkingThread == in_Thread);            
        }
        
		private void ProcessQueuedWorkItems()
		{
			WaitHandle[] waitHandles = new WaitHandle[] { m_WorkItemEvent, m_ExitEvent };

			Trace.WriteLineIf(TraceConfig.TraceInfo, "Begin process queued work items countWorkItems = " + m_WorkItems.Count);

			m_StartEvent.Set();
			
			// WaitAny returns the lowest signaled index, so while the work event is set the worker
			// keeps taking items, and the exit event at index 1 ends the loop only once no work is
			// pending.
			while (WaitHandle.WaitAny(waitHandles) != 1)
			{
				try
				{
					WorkItem poppedWorkItem = null;

					// lock work item queue
					m_QueueLock.AcquireWriterLock(Timeout.Infinite);  

					// After a Clear the event may still be set with nothing queued.
					if (m_WorkItems.Count == 0)
					{
						m_QueueLock.ReleaseWriterLock();
						continue;
					}

					// Remove item from queue
					poppedWorkItem = m_WorkItems.Dequeue() as WorkItem;

					// check if queue contains more work items
					m_WorkItems.TrimToSize();
					// An auto-reset event merges several Sets into one wake-up, so the worker
					// re-signals itself while items remain; three adds made before the worker
					// wakes leave one signal, and this re-signal lets all three run.
					if( m_WorkItems.Count > 0 )
					{
						// yes: signal 
						m_WorkItemEvent.Set();
					}

					// unlock work item queue
					m_QueueLock.ReleaseWriterLock();

					// Invoke it
					poppedWorkItem.Callback.DynamicInvoke(poppedWorkItem.Params);

					Trace.WriteLineIf(TraceConfig.TraceInfo, "Work item (num = " + m_WorkItems.Count + ") was processed");

				}
				catch (Exception e)
				{
					// DynamicInvoke wraps a callback's exception, which is traced here so that one
					// failing item does not stop the worker.
					Trace.WriteLineIf(TraceConfig.TraceError, "Job callback failed due to " + e.Message);
				}
			}

			Trace.WriteLineIf(TraceConfig.TraceInfo, "End process queued work items countWorkItems = " + m_WorkItems.Count);
		}
	}
}
