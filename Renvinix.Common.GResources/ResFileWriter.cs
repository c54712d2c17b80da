using System;
using System.IO;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Globalization;
using Renvinix.Common.GTracing;

namespace Renvinix.Common.GResources
{
	/// <summary>
	/// Types of resource files : resx or resources
	/// </summary>
	public enum EResFileExt : uint
	{
		/// <summary>
		/// Values start at 1, so a default zero value is not defined and is rejected by the
		/// IsDefined checks.
		/// </summary>
		resx = 1,
		resources
	}
	
	
	public class ResFileWriter : IDisposable
	{
		#region Resoure writer

		/// <summary>
		/// Builds "&lt;dir&gt;\&lt;base&gt;[.&lt;culture&gt;].&lt;ext&gt;" and opens the matching
		/// writer; an undefined file type leaves the writer null.
		/// </summary>
		private class FileWriter : IDisposable
		{
			/// <param name="in_eFileType"></param>
			/// <param name="in_sResDir"></param>
			/// <param name="in_sBaseName"></param>
			/// <param name="in_sNameCI"></param>
			public FileWriter(EResFileExt in_eFileType, string in_sResDir, string in_sBaseName, string in_sNameCI)
			{
				bool bValidFileType = System.Enum.IsDefined(typeof(EResFileExt), in_eFileType);
				if (bValidFileType)
				{
					// Indexing the last character throws on an empty directory string; a trailing
					// backslash is not doubled.
					m_sResFullPath = in_sResDir + 
						(in_sResDir[in_sResDir.Length - 1] == '\\' ? "" : @"\") +  
						in_sBaseName +
						(in_sNameCI == null || in_sNameCI.Length == 0 ? "" : ".") + 
						in_sNameCI;

						
					// The enum member name is the extension, e.g. base "Strings", culture "de-DE",
					// resx gives "Strings.de-DE.resx".
					m_sResFullPath += "." + System.Enum.GetName(typeof(EResFileExt), 
								in_eFileType);

					// Any type other than resources, which after the IsDefined check means resx,
					// gets the XML writer.
					m_oIResWriter = (in_eFileType != EResFileExt.resources) 
						? (IResourceWriter)new ResXResourceWriter(m_sResFullPath) 
						: new ResourceWriter(m_sResFullPath);	
				}
			}


			private FileWriter()
			{
			}


			public void Dispose()
			{
				if (m_oIResWriter != null) 
				{
					// Close writes out pending resources if Generate was not called.
					m_oIResWriter.Close();
					m_oIResWriter.Dispose();
					m_oIResWriter = null;
				}
			}


			internal string m_sResFullPath;
			internal IResourceWriter m_oIResWriter;
		}


		#endregion
		
		
		/// <param name="in_eFileType"></param>
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		public ResFileWriter(EResFileExt in_eFileType, string in_sBaseName, string in_sResDir)
		{
			// Uses the thread culture's name; with the invariant culture the name is empty and no
			// culture part is added.
			m_oResWriter = new FileWriter(in_eFileType, in_sResDir, in_sBaseName, Thread.CurrentThread.CurrentCulture.Name);
		}

		
		/// <param name="in_eFileType"></param>
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_oCI"></param>
		public ResFileWriter(EResFileExt in_eFileType, string in_sBaseName, string in_sResDir, CultureInfo in_oCI)
		{
			// Passing a null culture throws before any file is opened.
			m_oResWriter = new FileWriter(in_eFileType, in_sResDir, in_sBaseName, in_oCI.Name);
		}


		/// <param name="in_eFileType"></param>
		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_sNameCI"></param>
		public ResFileWriter(EResFileExt in_eFileType, string in_sBaseName, string in_sResDir, string in_sNameCI)
		{
			m_oResWriter = new FileWriter(in_eFileType, in_sResDir, in_sBaseName, in_sNameCI);
		}


		private ResFileWriter()
		{						
		}

		
		public void Dispose()
		{
			if (m_oResWriter != null)
			{
				m_oResWriter.Dispose();
			}
		}

		
		/// <summary>
		/// The path of the file written, as the writer built it; null for an undefined file type.
		/// </summary>
		public string Name
		{ 
			get 
			{
				return m_oResWriter.m_sResFullPath;
			}
		}


		/// <param name="in_oImage"></param>
		/// <param name="in_sName"></param>
		public void Add(Image in_oImage, string in_sName)
		{
			try
			{
				// Add calls on an undefined file type fail on a null writer; a failed Add is logged
				// and passed on to the caller.
				m_oResWriter.m_oIResWriter.AddResource(in_sName, in_oImage);
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "writing image with name = " + in_sName + " due to :" + oE.Message);
				throw;
			}
		}


		/// <param name="in_oBitmap"></param>
		/// <param name="in_sName"></param>
		public void Add(Bitmap in_oBitmap, string in_sName)
		{
			try
			{
				m_oResWriter.m_oIResWriter.AddResource(in_sName, in_oBitmap);
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "writing bitmap with name = " + in_sName + " due to :" + oE.Message);
				throw;
			}
		}



		/// <param name="in_oIcon"></param>
		/// <param name="in_sName"></param>
		public void Add(Icon in_oIcon, string in_sName)
		{
			try
			{
				m_oResWriter.m_oIResWriter.AddResource(in_sName, in_oIcon);
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "writing icon with name = "  + in_sName + " due to :" + oE.Message);
				throw;
			}
		}



		/// <param name="in_oBlob"></param>
		/// <param name="in_sName"></param>
		public void Add(byte[] in_oBlob, string in_sName)
		{
			try
			{
				m_oResWriter.m_oIResWriter.AddResource(in_sName, in_oBlob);
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "writing blob with name = " + in_sName + " due to :" + oE.Message);
				throw;
			}
		}

		
		/// <param name="in_sText"></param>
		/// <param name="in_sName"></param>
		public void Add(string in_sText, string in_sName)
		{
			try
			{
				m_oResWriter.m_oIResWriter.AddResource(in_sName, in_sText);
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "writing text with name = " + in_sName + " due to :" + oE.Message);
				throw;
			}
		}



		/// <param name="in_oStream"></param>
		/// <param name="in_sName"></param>
		public void Add(Stream in_oStream, string in_sName)
		{		
			// The reader is not disposed here, so the caller's stream stays open.
			BinaryReader oBinReader = new BinaryReader(in_oStream);
			try
			{
				// Load the file into a byte array
				byte[] oBA = oBinReader.ReadBytes((int)oBinReader.BaseStream.Length);
				m_oResWriter.m_oIResWriter.AddResource(in_sName, oBA);
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "writing content of the input stream with name = " + in_sName + " due to :" + oE.Message);
				throw;
			}
		}


		/// <summary>
		/// Must be called only once; afterwards the writers reject further Add calls.
		/// </summary>
		public void Generate()
		{
			lock(m_oResWriter)
			{
				m_oResWriter.m_oIResWriter.Generate(); 
			}
		}

			
		/// <param name="in_eFileType"></param>
		/// <returns></returns>
		private bool Validate(EResFileExt in_eFileType)
		{
			return System.Enum.IsDefined(typeof(EResFileExt), in_eFileType);
		}


		private FileWriter m_oResWriter;
	}
}
