/*
 * Groups any number of event entries under one item ID, each an eventID and extraInfo pair kept in
 * the base list. StatCaller.Send transmits them as eventID=extraInfo strings with the item's ID.
 */
using System.Collections.Generic;

namespace Renvinix.Common.GStatistics
{
    public class StatItemEvents : StatGroupingData
    {
        private string m_itemID = string.Empty;

        public StatItemEvents(string parentSessionID, string sessionID) : base(parentSessionID, sessionID)
        {
        }

        public StatItemEvents(string parentSessionID, string sessionID, string itemID) : base(parentSessionID, sessionID)
        {
            m_itemID = itemID;
        }

        public string ItemID
        {
            get
            {
                lock (m_locker)
                {
                    return m_itemID;
                }
            }
            set
            {
                lock (m_locker)
                {
                    m_itemID = value;
                }
            }
        }

        /// <summary>
        /// The base. prefix is required: these public methods hide the protected ones of the same
        /// name, so an unqualified call would recurse into itself.
        /// </summary>
        public void Add(string eventID, string extraInfo)
        {
            base.Add(eventID, extraInfo);
        }

        public void RemoveLast()
        {
            base.RemoveLast();
        }

        public void Remove(string eventId, string extraInfo)
        {
            base.Remove(eventId, extraInfo);
        }

        public void Clear()
        {
            base.Clear();
        }
    }
}
