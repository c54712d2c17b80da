using System.Drawing;
using System.IO;
using Renvinix.Common.GResources;
using Xunit;

namespace Renvinix.Tests
{
	public class ResourcesTests
	{
		private readonly string m_sDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		[Fact]
		public void NameIsThePathOfTheFileWritten()
		{
			using (ResFileWriter writer = new ResFileWriter(EResFileExt.resx, "Strings", m_sDir, "de-DE"))
			{
				writer.Add("Hallo", "hello");
				writer.Generate();
				Assert.Equal(m_sDir + @"\Strings.de-DE.resx", writer.Name);
				Assert.True(File.Exists(writer.Name));
			}
		}
	}
}
