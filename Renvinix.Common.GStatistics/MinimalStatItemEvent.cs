namespace Renvinix.Common.GStatistics
{
    /// <summary>
    /// The statistics unit information for one specific item + event combo, used in cases in which the item, source and ts information is common for a series of events.
    /// </summary>
    public class MinimalStatItemEvent : StatData
    {

        /// <summary>
        /// ID of the event type in question
        /// </summary>
        private string m_eventID = string.Empty;

        /// <summary>
        /// Extra information corresponding to the event
        /// </summary>
        private string m_extraInfo = string.Empty;

        /// <summary>
        /// Carries no item or session ids of its own; Send fills them from StatCaller.ItemID,
        /// SessionID and ParentSessionID, which must be set first.
        /// </summary>
        public MinimalStatItemEvent(string eventID, string extraInfo)
        {
            m_eventID = eventID;
            m_extraInfo = extraInfo;
        }

        /// <summary>
        /// Property - <see cref="EventID"/>
        /// </summary>
        public string EventID
        {
            // The inherited session ids are ignored by Send for this type, so setting them has no
            // effect on what is sent.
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
        /// Property - <see cref="ExtraInfo"/>
        /// </summary>
        public string ExtraInfo
        {
            get
            {
                lock (m_locker)
                {
                    return m_extraInfo;
                }
            }
            set
            {
                lock (m_locker)
                {
                    m_extraInfo = value;
                }
            }
        }

    } // public class MinimalStatItemEvent : StatData
}
