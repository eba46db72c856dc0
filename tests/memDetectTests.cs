namespace memoryDetection.Tests
{
	using System;
	using System.IO;
	using System.Reflection;
	using Xunit;

	// Runs the program's own entry point in a temporary folder laid out as its users have it:
	// memdetect.xml in the working folder and the report at ../../egather/sysreco.xml.
	public class memDetectTests
	{
		private static int run(string file, string from, string to)
		{
			string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			string work = Path.Combine(root, "out", "memdetect");
			Directory.CreateDirectory(work);
			Directory.CreateDirectory(Path.Combine(root, "egather"));
			string requirements = Path.Combine(work, "memdetect.xml");
			string report = Path.Combine(root, "egather", "sysreco.xml");
			File.Copy(Path.Combine(AppContext.BaseDirectory, "memdetect.xml"), requirements);
			File.Copy(Path.Combine(AppContext.BaseDirectory, "egather", "sysreco.xml"), report);

			if (file != null)
			{
				string changed = file == "memdetect.xml" ? requirements : report;
				if (from == null)
					File.Delete(changed);
				else
				{
					string text = File.ReadAllText(changed);
					Assert.Contains(from, text);
					File.WriteAllText(changed, text.Replace(from, to));
				}
			}

			string before = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(work);
			try
			{
				MethodInfo main = Assembly.Load("memDetect").EntryPoint;
				return (int)main.Invoke(null, new object[] { new string[0] });
			}
			finally
			{
				Directory.SetCurrentDirectory(before);
				Directory.Delete(root, true);
			}
		}

		[Fact]
		public void shippedRequirementsAreMetByStandInReport()
		{
			Assert.Equal(0, run(null, null, null));
		}

		[Theory]
		[InlineData("memdetect.xml", ">DDR4<", ">DDR5<", 3)]
		[InlineData("memdetect.xml", ">4</TotalSockets>", ">8</TotalSockets>", 4)]
		[InlineData("memdetect.xml", "\"GT\">4096 MB</TotalMemory>", "\"GT\">8192 MB</TotalMemory>", 5)]
		[InlineData("memdetect.xml", ">1</FreeSockets>", ">3</FreeSockets>", 6)]
		[InlineData("memdetect.xml", ">8192 MB</FreeMemory>", ">30000 MB</FreeMemory>", 7)]
		[InlineData("memdetect.xml", ">4096 MB</MemoryInstalled>", ">8192 MB</MemoryInstalled>", 8)]
		[InlineData("memdetect.xml", ">4096 MB</MemoryUsed>", ">2048 MB</MemoryUsed>", 9)]
		[InlineData("memdetect.xml", ">1024 MB</MemoryFree>", ">4096 MB</MemoryFree>", 10)]
		// 4 GB alone must count as 4096 MB, at least the 4096 MB required, and a third
		// Not Installed slot as free: a broken rule gives 5 or 2.
		[InlineData("sysreco.xml", ">2048 MB<", ">Not Installed<", 0)]
		// A max module size of 8 GB must count as 8192 MB: unconverted it gives 2 or 7.
		[InlineData("sysreco.xml", ">8192 MB<", ">8 GB<", 0)]
		public void firstFailingCheckGivesItsExitCode(string file, string from, string to, int expected)
		{
			Assert.Equal(expected, run(file, from, to));
		}

		[Theory]
		[InlineData("memdetect.xml", null, null, 1)]
		[InlineData("memdetect.xml", "<FreeSockets operator=\"GT\">", "<FreeSockets>", 1)]
		[InlineData("sysreco.xml", null, null, 2)]
		[InlineData("sysreco.xml", ">2048 MB<", ">two MB<", 2)]
		public void unreadableFileGivesItsExitCode(string file, string from, string to, int expected)
		{
			Assert.Equal(expected, run(file, from, to));
		}
	}
}
