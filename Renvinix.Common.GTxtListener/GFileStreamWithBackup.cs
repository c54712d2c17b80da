/*
 * Opens a size-limited, rotating log stream on a path worked out from the tracing configuration.
 * LogFilename first lets subscribers of the listener attributes event rewrite the configured name,
 * then moves a bare file name into a Logs folder under the application base and may add the
 * process ID to it. The nested Settings singleton reads the listener's rotation attributes once,
 * and every constructor call passes those same values to the base stream. Both the constructor and
 * MaxFileLength read Settings.Instance, so whichever runs first triggers the configuration read.
 */
using System;



using System.Collections.Specialized;

using System.Reflection;

using System.Diagnostics;



using GTracing = Renvinix.Common.GTracing;

using System.IO;



namespace Renvinix.Common.GTxtListener

{
    class GFileStreamWithBackup : GTracing.FileStreamWithBackup

    {

        /// <summary>
        /// Set by LogFilename when separate logs or process-ID output is on, and then used to build
        /// the per-process file name.
        /// </summary>
        private static int m_iProcessID;



        /// <summary>
        /// Size, count and date-suffix limits come from the shared Settings instance, so every
        /// stream in the process rotates the same way; the file is opened for append with
        /// read-write sharing.
        /// </summary>
        public GFileStreamWithBackup(string in_sPath, FileMode in_objMode)

            : base(in_sPath, GFileStreamWithBackup.Settings.Instance.MaxFileLength, GFileStreamWithBackup.Settings.Instance.MaxFileCount, GFileStreamWithBackup.Settings.Instance.ConcatenateDateToFileName, FileMode.Append, FileShare.ReadWrite)

        {}



		/// <summary>
		/// Holds the rotation attributes of the TxtListener entry, read once from the tracing
		/// configuration the first time Instance is accessed.
		/// </summary>
		private class Settings

		{

			private static object m_oSyncRoot = new Object();

			private static volatile Settings m_oInstance = null;



			protected const string MAX_FILE_SIZE_TAG_STRING = "maxFileSize";

			protected const string MAX_NUM_OF_FILES_STRING = "maxNumOfFiles";

			protected const string CONCATENATE_DATE_TO_FILE_NAME = "concatenateDateToFileName";



			/// <summary>
			/// These stay at 0 or false when an attribute is absent or fails to convert.
			/// </summary>
			protected long m_lMaxFileLength;

			protected int m_iMaxFileCount;

			protected bool m_bConcatenateDateToFileName;



			private bool m_bWriteProcessID = true;



			private Settings()

			{

                   ReadStreamSettings();

			}



			internal static Settings Instance

			{

				get

				{

					// The null check is repeated inside the lock, so only the first thread creates
					// the instance and ReadStreamSettings runs once.
					if (m_oInstance == null)

					{

						lock (m_oSyncRoot)

						{

							if (m_oInstance == null)

								m_oInstance = new Settings();

						}

					}



					return m_oInstance;

				}

			}



            internal long MaxFileLength

            {

                get { return m_lMaxFileLength; }

            }



            internal int MaxFileCount

            {

                get { return m_iMaxFileCount; }

            }



			internal bool ConcatenateDateToFileName

			{

				get { return m_bConcatenateDateToFileName; }

			}



			internal bool WriteProcessID

			{

				get { return m_bWriteProcessID; }

			}



			/// <summary>
			/// Any exception is swallowed, so a missing listener entry or bad attribute keeps the
			/// defaults; maxNumOfFiles and concatenateDateToFileName are read only when maxFileSize
			/// is present.
			/// </summary>
			private void ReadStreamSettings()

			{

				GTracing.CommonTracingSetting objCommonTracingSetting = GTracing.Tracing.CommonTracingSetting;



				m_bWriteProcessID = objCommonTracingSetting.TracingParameters.EnableTraceProcess;



				try

				{

					GTracing.ListenerSettings objListenerSettings = GTracing.Tracing.GetListenerSettings(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name , "Renvinix.Common.GTxtListener.TxtListener");



					string sMaxFileSize = objListenerSettings.OtherAttributes[MAX_FILE_SIZE_TAG_STRING];



					if (sMaxFileSize != null)

					{

						try

						{

							// The text is parsed as unsigned, so a value such as "-5" throws and
							// the length stays 0.
							m_lMaxFileLength = (long)Convert.ToUInt64(sMaxFileSize);

						}

						catch (Exception)

						{

						}

				

						string sMaxNumOfFiles = objListenerSettings.OtherAttributes[MAX_NUM_OF_FILES_STRING];



						if (sMaxNumOfFiles != null)

						{

							try

							{

								m_iMaxFileCount = (int)Convert.ToUInt32(sMaxNumOfFiles);

							}

							catch (Exception)

							{

							}

						}



						string sConcatenateDateToFileName = objListenerSettings.OtherAttributes[CONCATENATE_DATE_TO_FILE_NAME];



						try

						{

							// Convert.ToBoolean returns false for a null string; text other than
							// true or false throws and leaves the flag false.
							m_bConcatenateDateToFileName = Convert.ToBoolean(sConcatenateDateToFileName);

						}

						catch (Exception)

						{}

					}

				}

				catch (Exception)

				{}

			}		

		}



		/// <summary>
		/// Handlers may replace the name under the key initializeData before it is resolved, and a
		/// name that already has a directory is returned as they left it. For example, "trace.log"
		/// becomes ApplicationBase + "Logs\trace.log", and with separate logs on in process 4321 it
		/// becomes "...Logs\trace_4321.log".
		/// </summary>
		public static string LogFilename(string listenerName, string in_sLogFilename)

		{

			NameValueCollection objInitializeDataCollection = new NameValueCollection();



			objInitializeDataCollection.Add("initializeData", in_sLogFilename);



			GTracing.Tracing.Fire_ListenerAttrsEventHandler(listenerName, ref objInitializeDataCollection);



			string sLogFilename = objInitializeDataCollection["initializeData"];



			string sDirName = System.IO.Path.GetDirectoryName(sLogFilename);

			if (sDirName == null || sDirName == "")

			{

				//No path initialized. Create a default log file under the application path



				sDirName = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Logs\\";



				if (!Directory.Exists(sDirName))

				{

					Directory.CreateDirectory(sDirName);

				}



				sLogFilename = sDirName + sLogFilename;



				bool bWriteSeparateLogs = GTracing.Tracing.CommonTracingSetting.TracingParameters.EnableTraceSeparateLogs;



				// The ID is cached even when only WriteProcessID is set, although the name changes
				// only for separate logs.
				if (bWriteSeparateLogs || GFileStreamWithBackup.Settings.Instance.WriteProcessID)

				{

					m_iProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;

				}



				if (bWriteSeparateLogs)

				{

					sDirName = System.IO.Path.GetDirectoryName(sLogFilename);

					string sFileName = System.IO.Path.GetFileNameWithoutExtension(sLogFilename);

					string sExtName = System.IO.Path.GetExtension(sLogFilename);



					sLogFilename = sDirName + @"\" + sFileName + "_" + m_iProcessID.ToString() + sExtName;

				}

			}



			return sLogFilename;

		}



		/// <summary>
		/// Exposes the configured length so TxtListener can print it in its header.
		/// </summary>
		public static long MaxFileLength

		{

			get { return Settings.Instance.MaxFileLength; }

		}

    }

}
