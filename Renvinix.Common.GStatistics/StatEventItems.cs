/*
 * Groups any number of item entries under one event ID, each an itemID and extraInfo pair kept in
 * the base list. StatCaller.Send transmits the group as the event ID plus itemID=extraInfo
 * strings.
 */
using System.Collections.Generic;

namespace Renvinix.Common.GStatistics
{
    public class StatEventItems : StatGroupingData
    {
        private string m_eventID = string.Empty;

        public StatEventItems(string parentSessionID, string sessionID) : base(parentSessionID, sessionID)
        {
        }

        public StatEventItems(string parentSessionID, string sessionID, string eventID) : base(parentSessionID, sessionID)
        {
            m_eventID = eventID;
        }

        public string EventID
        {
            get
            {
                lock (m_locker)
                {
                    return m_eventID;
                }
            }
            set
            {
                lock (m_locker)
                {
                    m_eventID = value;
                }
            }
        }

        /// <summary>
        /// The base. prefix is required: these public methods hide the protected ones of the same
        /// name, so an unqualified call would recurse into itself.
        /// </summary>
        public  void Add(string itemID, string extraInfo)
        {
            base.Add(itemID, extraInfo);
        }

        public void RemoveLast()
        {
            base.RemoveLast();
        }

        public  void Remove(string itemId, string extraInfo)
        {
            base.Remove(itemId, extraInfo);
        }

        public void Clear()
        {
            base.Clear();
        }
    }
}
