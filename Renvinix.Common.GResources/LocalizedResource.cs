/*
 * Serves images, bitmaps, icons, strings and byte arrays from .resources files in a directory
 * through a file-based ResourceManager, in the culture fixed when the object is built. A
 * constructor stores the base name, directory and culture, then creates the manager. Each getter
 * locks the manager, looks the name up with the stored culture and casts the result, so a missing
 * name or an entry of another type yields null. Lookup exceptions are traced and also turned into
 * null.
 */
using System;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;
using System.Threading;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Globalization;
using Renvinix.Common.GTracing;

namespace Renvinix.Common.GResources
{
	public class LocalizedResource : IDisposable
	{
		private string m_sResBaseName;
		private string m_sResDir;
		private CultureInfo m_oCI;
		private ResourceManager m_oResMgr;

		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		public LocalizedResource(string in_sBaseName, string in_sResDir)
		{
			m_sResBaseName = in_sBaseName;
			m_sResDir = in_sResDir;
			// The culture is read once here, so later changes to the thread's culture do not
			// affect lookups.
			m_oCI = Thread.CurrentThread.CurrentCulture;
			// The null argument makes the manager use the default ResourceSet type.
			m_oResMgr = ResourceManager.CreateFileBasedResourceManager(m_sResBaseName, m_sResDir, null);
		}


		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_oCI"></param>
		public LocalizedResource(string in_sBaseName, string in_sResDir, CultureInfo in_oCI)
		{
			// A null culture passes validation and falls back to the thread culture below; a
			// specific culture that GetCultures does not list is rejected with its name as the
			// message.
			if (!Validate(in_oCI))
			{
				throw new ArgumentException(in_oCI.Name);
			}

			m_sResBaseName = in_sBaseName;
			m_sResDir = in_sResDir;          
			m_oCI = (in_oCI == null) ? Thread.CurrentThread.CurrentCulture : in_oCI;
			m_oResMgr = ResourceManager.CreateFileBasedResourceManager(m_sResBaseName, m_sResDir, null);
		}

		
		private LocalizedResource()
		{
		}

		
		public void Dispose()
		{
			lock (this)
			{
				// After this the manager field is null, so a later getter's lock throws inside its
				// try and the getter logs and returns null.
				m_oResMgr.ReleaseAllResources();
				m_oResMgr = null;
			}
		}


		/// <param name="in_sName"></param>
		/// <returns></returns>
		public Image GetImage(string in_sName)
		{
			try
			{
				lock (m_oResMgr)
				{
					// GetObject searches the stored culture and then its parents; the as cast
					// turns an entry of another type into null rather than an exception.
					return m_oResMgr.GetObject(in_sName, m_oCI) as Image;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading image by ID = " + in_sName + " has failed due to :" + oE.Message);
				return null;
			}
		}



		/// <param name="in_sName"></param>
		/// <returns></returns>
		public Bitmap GetBitmap(string in_sName)
		{
			try
			{
				lock (m_oResMgr)
				{
					return m_oResMgr.GetObject(in_sName, m_oCI) as Bitmap;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading bitmap by ID = " + in_sName + " has failed due to :" + oE.Message);
				return null;
			}
		}



		/// <param name="in_sName"></param>
		/// <returns></returns>
		public Icon GetIcon(string in_sName)
		{
			try
			{
				lock (m_oResMgr)
				{
					return m_oResMgr.GetObject(in_sName, m_oCI) as Icon;
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceError, "Reading icon by ID = " + in_sName + " has failed due to :" + oE.Message);
				return null;
			}
		}


		/// <param name="in_sName"></param>
		/// <returns></returns>
		public string GetText(string in_sName)
		{
			try
			{
				lock (m_oResMgr)
				{
					// GetString throws InvalidOperationException when the entry is not a string;
					// that failure, like any other, is traced at warning level and gives null.
					return m_oResMgr.GetString(in_sName, m_oCI);
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceWarning, "Reading string by name =" + in_sName + " has failed due to: " + oE.Message); 
				return null;
			}
		}


		/// <param name="in_sName"></param>
		/// <returns></returns>
		public byte[] GetBinary(string in_sName)
		{
			try
			{
				lock (m_oResMgr)
				{
					return m_oResMgr.GetObject(in_sName, m_oCI) as byte[];
				}
			}
			catch (Exception oE)
			{
				Trace.WriteLineIf(TraceConfig.TraceWarning, "Reading string by name =" + in_sName + " has failed due to: " + oE.Message); 
				return null;
			}
		}



		/// <param name="in_oCI"></param>
		/// <returns></returns>
		private static bool Validate(CultureInfo in_oCI)
		{
			// Neutral CIs have no date or time formats.
			// If we create a resource with culture name in a form of "lang-culture", 
			// ResourceManager does not try to apply date or time  format params
			// that belong to the neutral culture. If no, InvalidCastExc is thrown.
			bool bRes = true;
			// Null and neutral cultures return true without a search; otherwise every culture
			// GetCultures reports is compared, stopping at the first equal one.
			if (in_oCI != null && !in_oCI.IsNeutralCulture)
			{
				CultureInfo[] arrCi = CultureInfo.GetCultures(CultureTypes.AllCultures);
				bRes = false;
				foreach(CultureInfo ci in arrCi)
				{
					bRes = ci.Equals(in_oCI);
					if (bRes)
						break;
				}  
			}
			return bRes;  
		}
	}
}
