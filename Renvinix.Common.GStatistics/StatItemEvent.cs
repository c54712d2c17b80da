namespace Renvinix.Common.GStatistics
{
    /// <summary>
    /// The statistics unit information for one specific item + event combo
    /// <!--</summary>
    /// <remarks>-->
    /// Very important to note that 'item' is closely connected to another stat-object - <see cref="StatEventItems"/>
    /// without the item there could be no group of events <see cref="StatEventItems"/>
    /// <!--</remarks>-->
    /// </summary>
    public class StatItemEvent : StatData
    {
        /// <summary>
        /// Used for statistics grouping - statistics related to same item are grouped under same entity
        /// </summary>
        private string m_itemID = string.Empty;

        /// <summary>
        /// ID of the event type in question
        /// </summary>
        private string m_eventID = string.Empty;

        /// <summary>
        /// Extra information corresponding to the event
        /// </summary>
        private string m_extraInfo = string.Empty;

        /// <summary>
        /// Default constructor without initialization of extra info - could be done later by setting the appropriate property
        /// </summary>
        /// <param name="parentSessionID"></param>
        /// <param name="sessionID"></param>
        public StatItemEvent(string parentSessionID, string sessionID) : base(parentSessionID, sessionID)
        {
        }


        /// <summary>
        /// Constructor with setting of all immediate details
        /// </summary>
        /// <param name="parentSessionID"></param>
        /// <param name="sessionID"></param>
        /// <param name="itemID">
        /// ID of the item for which this stat is sent
        /// </param>
        /// <param name="eventID"></param>
        /// <param name="extraInfo"></param>
        public StatItemEvent(string parentSessionID, string sessionID, string itemID, string eventID, string extraInfo)
            : base(parentSessionID, sessionID)
        {
            // Stored unchecked; empty or null ids are passed through to SendEvent unchanged.
            m_itemID = itemID;
            m_eventID = eventID;
            m_extraInfo = extraInfo;
        }


        /// <summary>
        /// Property - <see cref="ItemID"/>
        /// </summary>
        /// <remarks>
        /// Very important to note that 'item' is closely connected to another stat-object - <see cref="StatEventItems"/>
        /// without the item there could be no group of events <see cref="StatEventItems"/>
        /// </remarks>
        public string ItemID
        {
            // Each property locks alone, so a reader can see a new ItemID with an old EventID
            // while another thread updates both.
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
        /// Property - <see cref="EventID"/>
        /// </summary>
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

    } // public class StatItemEvent : StatData
}
