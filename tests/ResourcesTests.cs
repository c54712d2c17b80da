/*
 * Covers ResFileWriter, ResFileReader, LocalizedResource and ResAccessor. Writers create .resx or
 * .resources files named from a base name, a directory and a culture. Readers enumerate them entry
 * by entry with typed getters. LocalizedResource looks up a key in the specific culture's file and
 * falls back through its parent cultures to the neutral file. ResAccessor holds a single shared
 * instance.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using Renvinix.Common.GResources;
using Xunit;

namespace Renvinix.Tests
{
	public class ResourcesTests
	{
		/// <summary>
		/// Each test gets its own empty folder, because xUnit builds a new class instance for every
		/// test.
		/// </summary>
		private readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		/// <summary>
		/// Arguments come in name, text pairs, for example ("greeting", "Hello"); Add takes the
		/// value first and the name second.
		/// </summary>
		private void WriteTexts(string in_sNameCI, params string[] in_aNamesAndTexts)
		{
			using (ResFileWriter writer = new ResFileWriter(EResFileExt.resources, "Strings", m_sDir, in_sNameCI))
			{
				for (int i = 0; i < in_aNamesAndTexts.Length; i += 2)
					writer.Add(in_aNamesAndTexts[i + 1], in_aNamesAndTexts[i]);
				writer.Generate();
			}
		}

		[Fact]
		public void NameIsThePathOfTheFileWritten()
		{
			using (ResFileWriter writer = new ResFileWriter(EResFileExt.resx, "Strings", m_sDir, "de-DE"))
			{
				writer.Add("Hallo", "hello");
				writer.Generate();
				// The file path is the directory, then base name, culture and extension joined by
				// dots.
				Assert.Equal(m_sDir + @"\Strings.de-DE.resx", writer.Name);
				Assert.True(File.Exists(writer.Name));
			}
		}

		[Theory]
		[InlineData(EResFileExt.resx)]
		[InlineData(EResFileExt.resources)]
		public void WrittenEntriesAreReadBackOneByOne(EResFileExt in_eFileType)
		{
			// An empty culture writes the neutral file, here Mixed.resx or Mixed.resources.
			using (ResFileWriter writer = new ResFileWriter(in_eFileType, "Mixed", m_sDir, ""))
			{
				writer.Add("Hello", "text");
				writer.Add(new Bitmap(3, 2), "bitmap");
				writer.Add(new byte[] { 1, 2, 3 }, "blob");
				writer.Add(new MemoryStream(new byte[] { 4, 5 }), "stream");
				writer.Generate();
			}

			List<string> names = new List<string>();
			using (ResFileReader reader = new ResFileReader(in_eFileType, "Mixed", m_sDir, ""))
			{
				while (reader.MoveNext())
				{
					string sText;
					Bitmap bitmap;
					byte[] aBytes;
					// Each GetCurrent overload returns the entry name and sets its out value only
					// when the entry has that type; otherwise the out value is null.
					string sName = reader.GetCurrent(out sText);
					names.Add(sName);
					Assert.Equal(sName == "text" ? "Hello" : null, sText);
					Assert.Equal(sName, reader.GetCurrent(out bitmap));
					Assert.Equal(sName == "bitmap" ? 3 : 0, bitmap == null ? 0 : bitmap.Width);
					// Byte arrays and streams both read back as byte arrays; a stream comes back
					// as its contents.
					reader.GetCurrent(out aBytes);
					if (sName == "blob" || sName == "stream")
						Assert.Equal(sName == "blob" ? new byte[] { 1, 2, 3 } : new byte[] { 4, 5 }, aBytes);
				}

				// Reset rewinds to before the first entry, so MoveNext succeeds again.
				reader.Reset();
				Assert.True(reader.MoveNext());
			}

			// Sorted because the test does not rely on the order the entries come back in.
			names.Sort();
			Assert.Equal(new[] { "bitmap", "blob", "stream", "text" }, names);
		}

		[Fact]
		public void LookupsFallBackFromTheSpecificCultureToTheNeutralFile()
		{
			WriteTexts("fr", "greeting", "Bonjour");
			WriteTexts("", "greeting", "Hello", "only", "neutral");

			// fr-FR has no file of its own, so lookups go to Strings.fr first and then to the
			// neutral Strings file.
			LocalizedResource resource = new LocalizedResource("Strings", m_sDir, new CultureInfo("fr-FR"));

			Assert.Equal("Bonjour", resource.GetText("greeting"));
			Assert.Equal("neutral", resource.GetText("only"));
			Assert.Null(resource.GetText("missing"));
			// A text entry is not binary, so GetBinary returns null instead of converting it.
			Assert.Null(resource.GetBinary("greeting"));
		}

		[Fact]
		public void ResAccessorKeepsItsFirstInstance()
		{
			WriteTexts("", "greeting", "Hello");

			ResAccessor first = ResAccessor.CreateInstance("Strings", m_sDir, CultureInfo.InvariantCulture);
			// The second call's arguments are ignored; it returns the instance the first call
			// created.
			ResAccessor second = ResAccessor.CreateInstance("Other", Path.GetTempPath(), null);

			Assert.Same(first, second);
			Assert.Equal("Hello", ResAccessor.Resource.GetText("greeting"));
		}
	}
}
