/*
 * Writes a log file that is rotated into numbered backup copies when a write would pass a size
 * limit or when the calendar date changes between writes. Each constructor opens the base
 * write-only stream, then Init normalises the limits, splits the path into directory, base name
 * and extension for backup names, and either deletes old backups or moves to the end of the file.
 * Before each write, Write checks the date and size and may call BackupAndResetStream, which
 * shifts backups up one index, copies the live file to index 1 and truncates it. LogFilename
 * separately resolves a bare file name into a Logs folder, using process settings read once in the
 * static constructor.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace Renvinix.Common.GTracing
{
	/// <summary>
	///  "Back-up circular" FileStream.
	///  Attention, this Stream is Write Only.
	/// </summary>
	public class FileStreamWithBackup:FileStream
	{
		private const long NO_FILE_SIZE_LIMIT = 0;
		/// <summary>
		/// Zero in m_iMaxFileCount also turns the size check off; Init maps a count of 1 or a
		/// negative count to it.
		/// </summary>
		private const int ONLY_ONE_LOG_FILE = 0;

		protected long m_lMaxFileLength;
		protected int m_iMaxFileCount;
		protected bool m_bConcatenateDateToFileName;

		private string m_sFileDir;
		private string m_sFileBase;
		private string m_sFileExt;
		private int m_iFileDecimals;
		/// <summary>
		/// The date the current content belongs to. It is compared in Write and used in backup
		/// names, and it is updated only after the backup copy is made, so each backup carries the
		/// date it was written on.
		/// </summary>
		private DateTime m_objWrittenNowDate = DateTime.Now;

		private static bool m_bSeparateLogFiles;
		private static bool m_bWriteProcessID;
		/// <summary>
		/// Set by LogFilename only when one of the two flags is on, otherwise it stays 0.
		/// </summary>
		private static int	m_iProcessID;

		static FileStreamWithBackup()
		{
			m_bSeparateLogFiles = Tracing.CommonTracingSetting.TracingParameters.EnableTraceSeparateLogs;
			m_bWriteProcessID	= Tracing.CommonTracingSetting.TracingParameters.EnableTraceProcess;
			m_iProcessID = 0;
		}

		public FileStreamWithBackup(string in_sPath
									,long in_lMaxFileLength
									,int in_iMaxFileCount
									,bool in_bConcatenateDateToFileName
									,FileMode in_objMode)
								   :base(in_sPath
									,BaseFileMode(in_objMode)
									,FileAccess.Write)
		{
			Init(in_sPath,in_lMaxFileLength,in_iMaxFileCount, in_bConcatenateDateToFileName, in_objMode);
		}

		public FileStreamWithBackup(string in_sPath
									,long in_lMaxFileLength
									,int in_iMaxFileCount
									,bool in_bConcatenateDateToFileName
									,FileMode in_objMode
									,FileShare in_enumShare)
								   :base(in_sPath
									,BaseFileMode(in_objMode)
									,FileAccess.Write
									,in_enumShare)
		{
			Init(in_sPath,in_lMaxFileLength,in_iMaxFileCount, in_bConcatenateDateToFileName, in_objMode);
		}

		public FileStreamWithBackup(string in_sPath
									,long in_lMaxFileLength
									,int in_iMaxFileCount
									,bool in_bConcatenateDateToFileName
									,FileMode in_objMode
									,FileShare in_enumShare
									,int in_iBufferSize)
								   :base(in_sPath
									,BaseFileMode(in_objMode)
									,FileAccess.Write
									,in_enumShare
									,in_iBufferSize)
		{
			Init(in_sPath,in_lMaxFileLength,in_iMaxFileCount, in_bConcatenateDateToFileName, in_objMode);
		}

		public FileStreamWithBackup(string in_sPath
									,long in_lMaxFileLength
									,int in_iMaxFileCount
									,bool in_bConcatenateDateToFileName
									,FileMode in_objMode
									,FileShare in_enumShare
									,int in_iBufferSize
									,bool in_bIsAsync)
								   :base(in_sPath
									,BaseFileMode(in_objMode)
									,FileAccess.Write
									,in_enumShare
									,in_iBufferSize
									,in_bIsAsync)
		{
			Init(in_sPath,in_lMaxFileLength,in_iMaxFileCount, in_bConcatenateDateToFileName, in_objMode);
		}

		public override bool CanRead 
		{
			get {return false;}
		}

		protected void Init( string in_sPath
							,long in_lMaxFileLength
							,int in_iMaxFileCount
							,bool in_bConcatenateDateToFileName
							,FileMode in_objMode)
		{
			if(in_iMaxFileCount == 1)
				in_iMaxFileCount = ONLY_ONE_LOG_FILE;

			if(in_lMaxFileLength < 0)
				in_lMaxFileLength = NO_FILE_SIZE_LIMIT;

			if(in_iMaxFileCount < 0)
				in_iMaxFileCount = ONLY_ONE_LOG_FILE;

			m_lMaxFileLength = in_lMaxFileLength;
			m_iMaxFileCount = in_iMaxFileCount;
			m_bConcatenateDateToFileName = in_bConcatenateDateToFileName;

			// Store the path fields for later use.
			string sFileName = Path.GetFullPath(in_sPath);
			m_sFileDir = Path.GetDirectoryName(sFileName);
			m_sFileBase = Path.GetFileNameWithoutExtension(sFileName);
			m_sFileExt = Path.GetExtension(sFileName);

			// Digits used to zero-pad backup indexes: a count of 100 gives 2 (10 < 100 adds one,
			// 100 stops the loop), and 101 gives 3. Rotation uses indexes up to count - 1, so they
			// always fit.
			m_iFileDecimals = 1;
			int iDec;
			for(iDec=10; iDec < m_iMaxFileCount; iDec*=10)
				m_iFileDecimals++;

			// On some file modes, older backups should be deleted
			switch(in_objMode)
			{
				case FileMode.CreateNew:
				case FileMode.Create:
				// Modes that start an empty file also delete backups 0 to count - 1, and failed
				// deletes are ignored. With a count of 0, nothing is deleted.
				case FileMode.Truncate:
				{
					// Attempt to delete the old backups.
					int iIndex;
					for(iIndex = 0; iIndex < m_iMaxFileCount; ++iIndex)
					{
						string sFullFilename = GetBackupFileName(iIndex);
						try
						{
							if(File.Exists(sFullFilename))
								File.Delete(sFullFilename);

						}
						catch(Exception) {}
					}
					break;
				}
				case FileMode.Open:
				case FileMode.OpenOrCreate:
				// Modes that keep existing content, including Append mapped to OpenOrCreate,
				// continue after the last byte.
				default:
				{
					this.Seek(0, SeekOrigin.End);
					break;
				}
			}
		}

		public override void Write(byte[] in_Array, int in_iOffset, int in_iCount)
		{
			// Comparing short date strings makes rotation happen on the first write of a new day,
			// whatever the time.
			if(m_objWrittenNowDate.ToShortDateString() != DateTime.Now.ToShortDateString()){
				BackupAndResetStream();
			}

			// Data written to the streams have defined limits.
			long lBytesToWrite = Math.Min(in_iCount, in_Array.GetLength(0));

			// Will the full write be in the limit.
			if(m_lMaxFileLength == NO_FILE_SIZE_LIMIT
				|| m_iMaxFileCount == ONLY_ONE_LOG_FILE
				|| Position + lBytesToWrite <= m_lMaxFileLength)
			{
				// The size rule applies only when both a size limit and more than one file are
				// set; the write must end at or before the limit, counted from Position.
				base.Write(in_Array, in_iOffset, in_iCount);
				return;
			}
			else
			{
				// Does not fit: back up the current file and write into the emptied one
				if( BackupAndResetStream() )
				{
					// After the reset, Position is 0. A block larger than the limit goes straight
					// into the fresh file; anything else re-enters Write, where it now fits.
					// Example: with a limit of 1000, Position 900 and 200 bytes, 1100 exceeds
					// 1000, so the file is backed up and truncated, and the bytes start at 0.
					if( lBytesToWrite > m_lMaxFileLength )
						base.Write(in_Array, in_iOffset, in_iCount);
					else
						Write ( in_Array, in_iOffset, in_iCount);
				}
			}
		}

		private bool BackupAndResetStream()
		{
			bool bIsOk = true;
			try
			{
				// Write all unwritten bytes to the file
				this.Flush();
	
				// Rename the old files.
				int iNumBackup;
				// With a count of 4, this copies backup 2 over 3, then 1 over 2, which frees index
				// 1 for the live file. With a count of 0, the loop does not run and only index 1
				// is written.
				for(iNumBackup=m_iMaxFileCount -2 ; iNumBackup >= 1; iNumBackup--)
				{
					if(File.Exists(GetBackupFileName(iNumBackup)))
						File.Copy(GetBackupFileName(iNumBackup), GetBackupFileName(iNumBackup+1), true);
				}
				// Write the first file
				File.Copy(this.Name, GetBackupFileName(1),true);
	
				// Truncate the file.
				this.SetLength(0);

				if(m_objWrittenNowDate != DateTime.Now)
					m_objWrittenNowDate = DateTime.Now;
			}
			catch
			{
				bIsOk = false;
			}

			return bIsOk;
		}

		private string GetBackupFileName(int index)
		{
			StringBuilder sbIndexPattern = new StringBuilder();
			sbIndexPattern.AppendFormat("D{0}", m_iFileDecimals);

			StringBuilder sbBackupFile = new StringBuilder();
			if(m_bConcatenateDateToFileName){
				String sWrittenNowDate = m_objWrittenNowDate.ToShortDateString();
				sWrittenNowDate = sWrittenNowDate.Replace("/", "-");
				if(m_sFileExt.Length > 0)		// file name with extension
					sbBackupFile.AppendFormat("{0}{1}{2}{3}{4}"
						,m_sFileBase
						,"_"+sWrittenNowDate
						,"_backup_"
						,index.ToString(sbIndexPattern.ToString())
						,m_sFileExt);
				else	// file name without extension
					sbBackupFile.AppendFormat("{0}{1}{2}{3}"
						,m_sFileBase
						,"_"+sWrittenNowDate
						,"_backup_"
						,index.ToString(sbIndexPattern.ToString()));
			}
			else{
				// Example: "app.log" with two digits and index 7 gives "app_backup_07.log" next to
				// the live file; with dates on, the date (slashes made dashes) sits before
				// "_backup_".
				if(m_sFileExt.Length > 0)		// file name with extension
					sbBackupFile.AppendFormat("{0}{1}{2}{3}"
						,m_sFileBase
						,"_backup_"
						,index.ToString(sbIndexPattern.ToString())
						,m_sFileExt);
				else	// file name without extension
					sbBackupFile.AppendFormat("{0}{1}{2}"
						,m_sFileBase
						,"_backup_"
						,index.ToString(sbIndexPattern.ToString()));
			}

			return (Path.Combine(m_sFileDir, sbBackupFile.ToString()));
		}
		private static FileMode BaseFileMode(FileMode mode)
		{
			// A FileMode.Append stream cannot seek or truncate below its starting length, which
			// rotation needs; OpenOrCreate plus the seek to end in Init starts at the same place.
			if(mode == FileMode.Append) return FileMode.OpenOrCreate;
			return mode;
		}

		public static string LogFilename(string in_sLogFilename)
		{
			string sLogFilename = in_sLogFilename;
			
			string sLogDir=Path.GetDirectoryName(sLogFilename);
			// Only a bare file name is redirected; a path with a directory is returned unchanged.
			if(sLogDir==null || sLogDir=="")
			{
				// Example: "trace.log" becomes ApplicationBase + "Logs\trace.log", or
				// "Logs\trace_1234.log" when separate logs are on and the process id is 1234.
				sLogDir=AppDomain.CurrentDomain.SetupInformation.ApplicationBase+"Logs\\";
				if(!Directory.Exists(sLogDir))
					Directory.CreateDirectory(sLogDir);
				sLogFilename = sLogDir + sLogFilename;

				// Getting Process ID if it is necessary
				// (it means 'if we need to separate log files for different processes or
				//	if we should write process ID into each log string'),
				// that is, if this information will be used by Tracing
				if(m_bSeparateLogFiles || m_bWriteProcessID)
					m_iProcessID			= System.Diagnostics.Process.GetCurrentProcess().Id;

				// Adding 'process ID' into filename if this should be done for separating logs
				// for different processes
				if(m_bSeparateLogFiles)
				{
					sLogDir=Path.GetDirectoryName(sLogFilename);
					string strFileNameNE=Path.GetFileNameWithoutExtension(sLogFilename);
					string strExtension=Path.GetExtension(sLogFilename);
					sLogFilename=sLogDir+"\\"+strFileNameNE+"_"+m_iProcessID+strExtension;
				}
			}

			return sLogFilename;
		}

	}
}
