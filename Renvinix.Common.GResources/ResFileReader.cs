/*
 * Walks the entries of one .resx or .resources file, whose path is built from a directory, base
 * name, culture name and file type. The constructors open the file through the nested FileReader
 * and take its dictionary enumerator. The caller then advances with MoveNext and reads each entry
 * through a GetCurrent overload, which returns the key and casts the value to the requested type,
 * or through IEnumerator.Current. Dispose closes the file and drops the enumerator, after which
 * MoveNext and Reset throw.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Resources;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Globalization;
using Renvinix.Common.GTracing;

namespace Renvinix.Common.GResources
{
	public class ResFileReader : IDisposable, IEnumerator
	{		
		#region Resource reader

		/// <summary>
		/// Owns the IResourceReader for one file; m_oIResReader stays null when the file type is
		/// undefined.
		/// </summary>
		private class FileReader : IDisposable
		{
			public FileReader(EResFileExt in_eFileType, string in_sResDir, string in_sBaseName, string in_sNameCI)
			{
				bool bValidFileType = System.Enum.IsDefined(typeof(EResFileExt), in_eFileType);
				if (bValidFileType)
				{
					// Example: directory Res, base Strings, culture de-DE and type resx give
					// Res\Strings.de-DE.resx; an empty culture name gives Res\Strings.resx. An
					// empty directory string makes the index -1 and throws.
					string sResFileName = in_sResDir + 
						(in_sResDir[in_sResDir.Length - 1] == '\\' ? "" : @"\") +  
						in_sBaseName +
						(in_sNameCI == null || in_sNameCI.Length == 0 ? "" : ".") + 
						in_sNameCI;

					sResFileName += "." + System.Enum.GetName(typeof(EResFileExt), in_eFileType);

					switch (in_eFileType)
					{
						case EResFileExt.resources:
						{
							// ResourceReader opens the binary file here and holds it until
							// Dispose.
							m_oIResReader = new ResourceReader(sResFileName);
						} break;

						case EResFileExt.resx:
						{
							// The whole XML text is read into memory, and the stream reader is
							// closed right after.
							using (StreamReader r = File.OpenText(sResFileName))
								m_oIResReader = ResXResourceReader.FromFileContents(r.ReadToEnd());
						} break;
						default:
						{
						} break;
					}
				}
			}


			private FileReader() {}


			public void Dispose()
			{
				if (m_oIResReader != null)
				{
					m_oIResReader.Close();
					m_oIResReader.Dispose();
					m_oIResReader = null;
				}
			}


			internal IResourceReader m_oIResReader;
		}
		#endregion


		/// <param name="in_eFileType"></param>
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		public ResFileReader(EResFileExt in_eFileType, string in_sBaseName, string in_sResDir)
		{
			// The culture name is the thread's at construction; the invariant culture's empty name
			// leaves the culture part out of the path.
			m_oResReader = new FileReader(in_eFileType, in_sResDir, in_sBaseName, Thread.CurrentThread.CurrentCulture.Name);
			// For an undefined file type the FileReader has no reader, so this call throws and no
			// object is built.
			m_oResEnum = m_oResReader.m_oIResReader.GetEnumerator();
		}

		
		/// <param name="in_eFileType"></param>
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_oCI"></param>
		public ResFileReader(EResFileExt in_eFileType, string in_sBaseName, string in_sResDir, CultureInfo in_oCI)
		{
			// A null culture throws here when Name is read.
			m_oResReader = new FileReader(in_eFileType, in_sResDir, in_sBaseName, in_oCI.Name);
			m_oResEnum = m_oResReader.m_oIResReader.GetEnumerator();
		}


		/// <param name="in_eFileType"></param>
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_sNameCI"></param>
		public ResFileReader(EResFileExt in_eFileType, string in_sBaseName, string in_sResDir, string in_sNameCI)
		{
			// A null or empty name selects the culture-neutral file.
			m_oResReader = new FileReader(in_eFileType, in_sResDir, in_sBaseName, in_sNameCI);
			m_oResEnum = m_oResReader.m_oIResReader.GetEnumerator();
		}


		private ResFileReader()
		{						
		}

		
		public void Dispose()
		{
			lock (this)
			{				
				// The null check makes a second Dispose do nothing.
				if (m_oResReader != null)
				{					
					m_oResReader.Dispose();
					m_oResReader = null;
					m_oResEnum = null;
				}
			}
		}


		/// <param name="out_oImage"></param>
		/// <returns></returns>
		public string GetCurrent(out Image out_oImage)
		{
			try
			{
				lock (this)
				{
					// Value throws before the first MoveNext or after the end; Key would too, so
					// the catch names no entry and returns null.
					// An entry of another type gives a null value while the key is still returned.
					out_oImage = m_oResEnum.Value as Image;
					return m_oResEnum.Key as string;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading image has failed due to: " + oE.Message); 
				out_oImage = null;
				return null;
			}
		}

		

		/// <param name="out_oBitmap"></param>
		/// <returns></returns>
		public string GetCurrent(out Bitmap out_oBitmap)
		{
			try
			{
				out_oBitmap = m_oResEnum.Value as Bitmap;
				return m_oResEnum.Key as string;
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading current bitmap has failed due to :" + oE.Message);
				out_oBitmap = null;
				return null;
			}
		}

		
		/// <param name="out_oBytes"></param>
		/// <returns></returns>
		public string GetCurrent(out byte[] out_oBytes)
		{
			try
			{
				lock (this)
				{
					out_oBytes = m_oResEnum.Value as byte[];
					return m_oResEnum.Key as string;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading blob has failed due to: " + oE.Message); 
				out_oBytes = null;
				return null;
			}
		}

	
		/// <param name="out_oIcon"></param>
		/// <returns></returns>
		public string GetCurrent(out Icon out_oIcon)
		{
			try
			{
				lock (this)
				{
					out_oIcon = m_oResEnum.Value as Icon;
					return m_oResEnum.Key as string;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading icon has failed due to: " + oE.Message); 
				out_oIcon = null;
				return null;
			}
		}


		/// <param name="out_sText"></param>
		/// <returns></returns>
		public string GetCurrent(out string out_sText)
		{
			try
			{
				lock (this)
				{
					out_sText = m_oResEnum.Value as string;
					return m_oResEnum.Key as string;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading text has failed due to: " + oE.Message); 
				out_sText = null;
				return null;
			}
		}
		
	
		/// <summary>
		/// Returns the enumerator's current DictionaryEntry boxed; with no catch here, a read
		/// before the first MoveNext or past the end throws to the caller.
		/// </summary>
		object IEnumerator.Current
		{			
			get
			{
				lock (this)
				{
					return m_oResEnum.Current;
				}
			}
		}

		/// <returns></returns>
		public bool MoveNext()
		{
			// MoveNext must be called once before any GetCurrent or Current read; it returns false
			// after the last entry.
			lock (this)
			{
				return m_oResEnum.MoveNext();
			}
		}

		
		public void Reset()
		{
			lock (this)
			{
				m_oResEnum.Reset();
			}
		}
		
		
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_sNameCI"></param>
		/// <returns></returns>
		private static string GetFileName(string in_sBaseName, string in_sResDir, string in_sNameCI)
		{
			// The separator and the culture dot are always inserted and the extension is always
			// .resources, so an empty culture name yields Res\Strings..resources.
			string sFileName = in_sResDir + @"\" + in_sBaseName + "." + in_sNameCI;
			sFileName += ".resources";
			
			return sFileName;
		}

		
		/// <param name="in_sResFullPath"></param>
		/// <returns></returns>
		private static ResourceReader CreateReader(string in_sResFullPath)
		{
			// FileMode.Open requires the file to exist; the ResourceReader closes the stream when
			// it is closed.
			return new ResourceReader(new FileStream(in_sResFullPath, FileMode.Open));
		}


		/// <summary>
		/// Created by the constructors, disposed by Dispose and null afterwards.
		/// </summary>
		private FileReader m_oResReader;

		/// <summary>
		/// Enumerates m_oResReader's reader and is usable only while that reader is open.
		/// </summary>
		private IDictionaryEnumerator m_oResEnum;
	}
}
