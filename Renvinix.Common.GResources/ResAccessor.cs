/*
 * Holds one process-wide LocalizedResource behind a lazily created singleton. CreateInstance
 * builds it under a lock on the first call and returns that same instance afterwards, ignoring
 * later arguments; Resource reads the static reader, which stays null until a CreateInstance call
 * has succeeded.
 */
using System;
using System.Drawing.Imaging;
using System.Resources;
using System.Reflection.Emit;
using System.Globalization;
using Renvinix.Common.GTracing;

namespace Renvinix.Common.GResources
{
	public class ResAccessor
	{
		private ResAccessor()
		{		
		}

		/// <param name="in_sBaseName"></param>
		/// <param name="in_sResDir"></param>
		/// <param name="in_oCI"></param>
		private ResAccessor(string in_sBaseName, string in_sResDir, CultureInfo in_oCI)
		{
			m_oResReader = new LocalizedResource(in_sBaseName, in_sResDir, in_oCI);
		}

		
		/// <param name="in_sResDir"></param>
		/// <param name="in_oCI"></param>
		public static ResAccessor CreateInstance(string in_sBaseName, string in_sResDir, CultureInfo in_oCI)
		{
			// If the LocalizedResource constructor throws, m_oInstance stays null and the next
			// call tries again.
			lock(m_oSyncRoot)
			{
				if (m_oInstance == null)
				{
					m_oInstance = new ResAccessor(in_sBaseName, in_sResDir, in_oCI);
				}
				return m_oInstance;
			}
		}

		
		public static LocalizedResource Resource
		{
			get
			{
				return m_oResReader;
			}
		}


		private static volatile 
			ResAccessor m_oInstance = null;

		private static Object m_oSyncRoot = new Object();

		private static LocalizedResource 
			m_oResReader = null;
	}
}
