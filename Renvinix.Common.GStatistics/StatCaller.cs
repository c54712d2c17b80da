/*
 * Sends statistics records through one shared GSTATLib.StatObjClass instance, created in the
 * static constructor, and exposes that object's settings as static properties. Send picks the COM
 * call by the runtime type of the record. Single events pass their own strings.
 * MinimalStatItemEvent records take the item and session IDs last stored in the static ItemID,
 * SessionID and ParentSessionID properties, so those must be set before such events are sent.
 * Grouped records have their pairs flattened into a string array first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;

using Renvinix.Common.GTracing;

namespace Renvinix.Common.GStatistics
{
    public static class StatCaller
    {
        /// <summary>
        /// Serializes ApplyParameters and the confirmation members ShowConfirmDialog, ConfirmData
        /// and DoConfirm.
        /// </summary>
        private static object m_lockConfirmData = new object();

        /// <summary>
        /// Guards the three stored IDs and every configuration setter that writes to m_stat.
        /// </summary>
        private static object m_lockGeneralSessionInfo = new object();

        private static GSTATLib.StatObjClass m_stat = null;

        private static string m_itemID = string.Empty;

        private static string m_sessionID = string.Empty;

        private static string m_parentSessionID = string.Empty;

        /// <summary>
        /// Rethrowing here makes the type fail to initialize, so every later use of StatCaller
        /// throws TypeInitializationException instead of reaching a null m_stat.
        /// </summary>
        static StatCaller()
        {
            try
            {
                m_stat = new GSTATLib.StatObjClass();
            }
            catch (Exception exception)
            {
                m_stat = null;
                Trace.WriteLineIf(TraceConfig.TraceError, "Creation of StatObj failed due to: " + exception.Message);
                throw exception;
            }
        }

        /// <summary>
        /// Returns true once the matching COM call is made. It returns false for any other StatData
        /// subtype, and for null, since every is-check fails on null. Exceptions from the COM calls
        /// are not caught here and reach the caller.
        /// </summary>
        public static bool Send(StatData statData)
        {
            if (statData is StatItemEvent)
            {
                StatItemEvent specializedStatObject = statData as StatItemEvent;
                m_stat.SendEvent(specializedStatObject.ParentSessionID, specializedStatObject.SessionID, specializedStatObject.ItemID, specializedStatObject.EventID, specializedStatObject.ExtraInfo);
                return true;
            }
            else if (statData is MinimalStatItemEvent)
            {
                MinimalStatItemEvent specializedStatObject = statData as MinimalStatItemEvent;
                // Item and session IDs come from the static fields, not the record, so the event
                // is attributed to whatever IDs were last assigned; if none were assigned, they
                // are empty strings.
                m_stat.SendEvent(m_parentSessionID, m_sessionID, m_itemID, specializedStatObject.EventID, specializedStatObject.ExtraInfo);
                return true;
            }
            else if (statData is StatEventItems)
            {
                StatEventItems specializedStatGroupingData = statData as StatEventItems;
                // Pairs is a copy, so concurrent Add or Remove on the same object does not change
                // it while it is converted. An empty group yields a zero-length array, which is
                // still sent.
                object array = SafeArray(specializedStatGroupingData.Pairs);

                m_stat.SendEventGroupEvent(specializedStatGroupingData.ParentSessionID, specializedStatGroupingData.SessionID, specializedStatGroupingData.EventID, ref array);
                return true;
            }
            else if (statData is StatItemEvents)
            {
                StatItemEvents specializedStatGroupingData = statData as StatItemEvents;
                // Same conversion as above, but here each pair is eventID=extraInfo under one
                // item.
                object array = SafeArray(specializedStatGroupingData.Pairs);

                m_stat.SendItemGroupEvent(specializedStatGroupingData.ParentSessionID, specializedStatGroupingData.SessionID, specializedStatGroupingData.ItemID, ref array);
                return true;
            }
            // Unrecognized record types are not sent, and this false result is the only sign of
            // it.
            return false;
        }

        public static void ApplyParameters()
        {
            lock (m_lockConfirmData)
            {
                m_stat.ApplyParameters();
            }
        }

        public static bool ShowConfirmDialog
        {
            get
            {
                lock (m_lockConfirmData)
                {
                    // Any nonzero flag reads as true; a flag of 2 reads as true, while setting
                    // true always writes 1.
                    return m_stat.StatShowConfirmFlag == 0 ? false : true;
                }
            }
            set
            {
                lock (m_lockConfirmData)
                {
                    m_stat.StatShowConfirmFlag = value == false ? 0 : 1;
                }
            }
        }

        public static string ConfirmData
        {
            get
            {
                lock (m_lockConfirmData)
                {
                    return m_stat.StatGetUnconfirmedData();
                }
            }
        }

        public static bool DoConfirm
        {
            set
            {
                lock (m_lockConfirmData)
                {
                    // Write-only: true is passed to StatConfirm as 1 and false as 0.
                    m_stat.StatConfirm(value == false ? 0 : 1);
                }
            }
        }

        public static string ItemID
        {
            get
            {
                lock (m_lockGeneralSessionInfo)
                {
                    return m_itemID;
                }
            }
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_itemID = value;
                }
            }
        }

        public static string SessionID
        {
            get
            {
                lock (m_lockGeneralSessionInfo)
                {
                    return m_sessionID;
                }
            }
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_sessionID = value;
                }
            }
        }

        public static string ParentSessionID
        {
            get
            {
                lock (m_lockGeneralSessionInfo)
                {
                    return m_parentSessionID;
                }
            }
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_parentSessionID = value;
                }
            }
        }

        /// <summary>
        /// The setters from here down pass the value straight to m_stat under the session lock and
        /// keep no local copy, so this class cannot read them back.
        /// </summary>
        public static string StatURL
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.StatURL = value;
                }
            }
        }

        public static string Proxy
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.Proxy = value;
                }
            }
        }

        public static string Caller
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.Caller = value;
                }
            }
        }

        public static string ChannelID
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.ChannelID = value;
                }
            }
        }

        public static string ChannelVersion
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.ChannelVersion = value;
                }
            }
        }

        public static string CacheID
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.CacheID = value;
                }
            }
        }

        public static uint GroupingType
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.GroupingType = value;
                }
            }
        }

        public static uint TransitType
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.TransitType = value;
                }
            }
        }

        public static bool SatrtSender
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.SatrtSender = value;
                }
            }
        }

        public static string StatConfigFile
        {
            set
            {
                lock (m_lockGeneralSessionInfo)
                {
                    m_stat.StatConfigFile = value;
                }
            }
        }

        /// <summary>
        /// Builds a one-dimensional string array with one Key=Value entry per pair, in list order;
        /// [("a","1"),("b","2")] becomes ["a=1","b=2"], and an empty list gives a zero-length
        /// array.
        /// </summary>
        private static Array SafeArray(List<KeyValuePair<string, string>> pairs)
        {
            int itemCount = pairs.Count;

            // must be a string (otherwise com marshalling within dlls will fail) array containing this structure: Key=Value
            Array retVal = Array.CreateInstance(typeof(string), itemCount);

            StringBuilder pairBuilder = new StringBuilder();
            for (int i = 0; i < itemCount; i++)
            {
                try
                {
                    KeyValuePair<string, string> pair = pairs[i];
                    // A null key or value formats as an empty string, so ("a", null) yields "a=".
                    pairBuilder.AppendFormat("{0}={1}", pair.Key, pair.Value);
                    // 1 dimensional array
                    retVal.SetValue(pairBuilder.ToString(), i);
                    // The builder is reused, so it must be emptied after each entry; without this
                    // the second entry would read "a=1b=2".
                    pairBuilder.Remove(0, pairBuilder.Length);
                }
                catch (Exception exception)
                {
                    // A failing pair is logged and its slot stays null, and the loop goes on, so
                    // the array still has one slot per pair.
                    Trace.WriteLineIf(TraceConfig.TraceError, "adding of pair[" + i.ToString() + "] failed due to: " + exception.Message);
                }
            }

            return retVal;
        }
    }
}
