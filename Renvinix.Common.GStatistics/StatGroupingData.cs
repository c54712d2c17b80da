/*
 * Keeps an ordered list of string pairs for grouped records, guarded by the m_locker inherited
 * from StatData, with protected mutators that subclasses expose publicly. StatCaller reads the
 * list only through Pairs, which returns a snapshot.
 */
using System.Collections.Generic;

namespace Renvinix.Common.GStatistics
{
    public abstract class StatGroupingData : StatData
    {
        private List<KeyValuePair<string, string>> m_pairs = new List<KeyValuePair<string, string>>();

        protected StatGroupingData(string parentSessionID, string sessionID)
            : base(parentSessionID, sessionID)
        {
        }

        protected void Add(string id, string extraInfo)
        {
            lock (m_locker)
            {
                m_pairs.Add(new KeyValuePair<string, string>(id, extraInfo));
            }
        }

        protected void RemoveLast()
        {
            lock (m_locker)
            {
                int index = m_pairs.Count - 1;
                // On an empty list the index is -1, so RemoveLast does nothing instead of
                // throwing.
                if (index >= 0)
                {
                    m_pairs.RemoveAt(index);
                }
            }
        }

        protected void Remove(string id, string extraInfo)
        {
            lock (m_locker)
            {
                // Removes only the first pair whose key and value both match; later duplicates
                // remain, and no match is a silent no-op.
                m_pairs.Remove(new KeyValuePair<string, string>(id, extraInfo));
            }
        }

        protected void Clear()
        {
            lock (m_locker)
            {
                m_pairs.Clear();
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers that iterate it do not race with Add
        /// and Remove.
        /// </summary>
        internal List<KeyValuePair<string, string>> Pairs
        {
            get
            {
                lock (m_locker)
                {
                    return new List<KeyValuePair<string, string>>(m_pairs);
                }
            }
        }
    } // class StatGroupingData
}
