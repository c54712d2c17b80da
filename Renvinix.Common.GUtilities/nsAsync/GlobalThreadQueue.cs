/*
 * Provides one process-wide ThreadQueue, created with the class's static fields; the private
 * constructor prevents instances.
 */
namespace Renvinix.Common.GUtilities.nsAsync
{
	/// <summary>
	/// Summary description for GlobalThreadQueue.
	/// </summary>
	public class GlobalThreadQueue
	{
		private GlobalThreadQueue()
		{
		}

        public static ThreadQueue Queue
        {
            get
            {
                return m_Queue;
            }
        }
		
		static ThreadQueue m_Queue = new ThreadQueue();
	}
}
