/*
 * Checks a machine's memory against a set of requirements. Main loads each required value and its
 * comparison operator from memdetect.xml, then reads measured values from the sysreco.xml report
 * and checks them one at a time, stopping at the first failure. The return value is the outcome: 0
 * when every check passes, 1 when the requirements cannot be read, 2 when the report cannot be
 * read or a value fails to parse, and 3 through 10 for the check that failed. Numeric checks go
 * through compare, and module sizes given in GB pass through toMB first so they can be summed in
 * MB.
 */
namespace memoryDetection
{
	using System;
	using System.Xml;

	internal class memDetect
	{
		[STAThread]
		private static int Main(string[] args) 
		{
			
			//declarations specific to memdetect.xml
			string totalmemrq,totalmemcomp,totalsocketsrq,totalsocketscomp,freememrq,freememcomp,freesocketsrq,freesocketscomp,memtypereq;
			string installedmemrq,installedmemcomp,usedmemrq,usedmemcomp,freememutilrq,freememutilcomp;
			//declarations specific to sysreco.xml
			string totalmemact,numberslotact,usedmemutilact;
			int usedmemact =0;
			int freememAct = 0;
			string memtypeact;
			int totsize;
			//general declarations
			string file,inputfile, singmodsizeM;

			//requirements file
			file = "memdetect.xml";

			//get the requirements from memdetect.xml
			try
			{
				XmlTextReader reader = new XmlTextReader (file);
				// With no resolver, external resources that the XML refers to are not fetched
				// while loading.
				reader.XmlResolver = null;
				XmlDocument document = new XmlDocument();
				document.Load(reader);
				reader.Close();

				XmlElement root = document.DocumentElement;
				//Memory Controller tag
				totalmemrq = root.SelectSingleNode("/Parameters/MemoryController/TotalMemory").InnerText.Trim();
				totalmemcomp = root.SelectSingleNode("/Parameters/MemoryController/TotalMemory").Attributes["operator"].InnerText.Trim();
				freememrq = root.SelectSingleNode("/Parameters/MemoryController/FreeMemory").InnerText.Trim();
				freememcomp = root.SelectSingleNode("/Parameters/MemoryController/FreeMemory").Attributes["operator"].InnerText.Trim();
				totalsocketsrq = root.SelectSingleNode("/Parameters/MemoryController/TotalSockets").InnerText.Trim();
				totalsocketscomp = root.SelectSingleNode("/Parameters/MemoryController/TotalSockets").Attributes["operator"].InnerText.Trim();
				freesocketsrq = root.SelectSingleNode("/Parameters/MemoryController/FreeSockets").InnerText.Trim();
				freesocketscomp = root.SelectSingleNode("/Parameters/MemoryController/FreeSockets").Attributes["operator"].InnerText.Trim();
				memtypereq = root.SelectSingleNode("/Parameters/MemoryController/MemoryType").InnerText.Trim();
				//Memory Utilization tag
				installedmemrq = root.SelectSingleNode("/Parameters/MemoryUtilization/MemoryInstalled").InnerText.Trim();
				installedmemcomp = root.SelectSingleNode("/Parameters/MemoryUtilization/MemoryInstalled").Attributes["operator"].InnerText.Trim();
				usedmemrq = root.SelectSingleNode("/Parameters/MemoryUtilization/MemoryUsed").InnerText.Trim();
				usedmemcomp = root.SelectSingleNode("/Parameters/MemoryUtilization/MemoryUsed").Attributes["operator"].InnerText.Trim();
				freememutilrq = root.SelectSingleNode("/Parameters/MemoryUtilization/MemoryFree").InnerText.Trim();
				freememutilcomp = root.SelectSingleNode("/Parameters/MemoryUtilization/MemoryFree").Attributes["operator"].InnerText.Trim();
				
			}
			catch(Exception e)
			{
				Console.WriteLine("ERROR: " + e.Message);
				return 1;
			}
			
			//get actuals from sysreco.xml

			inputfile = "../../egather/sysreco.xml";

			try
			{
				// The path is relative, so it resolves against the process working directory, not
				// the executable's folder.
				XmlTextReader reader2 = new XmlTextReader (inputfile);
				reader2.XmlResolver = null;
				XmlDocument document2 = new XmlDocument();
				document2.Load(reader2);
				reader2.Close();
				XmlNode root2 = document2.DocumentElement;

				memtypeact = root2.SelectSingleNode("//SECTION[@ID='SMBIOS INFORMATION']" 
					+ "/TABLE[@ID='Memory Controller Information']"
					+ "/ROW[@ID='1']" 
					+ "/STR[@ID='Supported Types']").InnerText.Trim();
				
				// The memory type must match the required text exactly, including case, because
				// Equals compares ordinally.
				if (!memtypereq.Equals(memtypeact))
					return 3;
				
				numberslotact = root2.SelectSingleNode("//SECTION[@ID='SMBIOS INFORMATION']" 
					+ "/TABLE[@ID='Memory Controller Information']"
					+ "/ROW[@ID='1']" 
					+ "/DEC[@ID='Number of slots']").InnerText.Trim();

				if (!compare(totalsocketsrq,numberslotact,totalsocketscomp) )
					return 4;

				int free = 0;
				
				/* loop through the memory slots, read in the size for each and
				 * count the slot as free if it is reported as not installed */
				for (int i =1; i <= int.Parse(numberslotact);i++)
				{
					// Module rows are numbered from 1 up to the reported slot count, so every slot
					// needs a matching ROW. A missing one throws and Main returns 2.
					string path = "//SECTION[@ID='SMBIOS INFORMATION']"
						+ "/TABLE[@ID='Memory Module Information']"
						+ "/ROW[@ID='" 
						+ i 
						+ "']/STR[@ID='Installed Size']";


					// For example, "2 GB" becomes "2048 MB" and then 2048. "Not Installed" passes
					// through both steps unchanged and counts as a free slot. Substring needs at
					// least two characters, so a one-character size throws.
					inputfile = root2.SelectSingleNode(path).InnerText.Trim();

					//convert any GB stuff to MB
					if (inputfile.Substring(inputfile.Length-2,2).Equals("GB"))
						inputfile = toMB(inputfile);

					inputfile = inputfile.Replace("MB","").Trim();

					if(!inputfile.Equals("Not Installed"))
					{
						usedmemact += int.Parse(inputfile);
					} 
					else
					{
						free++;
					}
						
				}

				// TotalMemory is checked against the sum of the installed module sizes in MB, not
				// against the operating system total read further down.
				if (!compare(totalmemrq,usedmemact.ToString(),totalmemcomp))
					return 5;
					
				
				if (!compare(freesocketsrq,free.ToString(),freesocketscomp))
					return 6;

				singmodsizeM = root2.SelectSingleNode("//SECTION[@ID='SMBIOS INFORMATION']" 
					+ "/TABLE[@ID='Memory Controller Information']"
					+ "/ROW[@ID='1']" 
					+ "/STR[@ID='Max module size']").InnerText.Trim();
				
				//convert any GB stuff to MB, then MB to integer value
				if (singmodsizeM.EndsWith("GB"))
					singmodsizeM = toMB(singmodsizeM);
				singmodsizeM = singmodsizeM.Replace("MB","").Trim();	
				
				//total available size = number of slots x maximum module size
				totsize = int.Parse(numberslotact) * int.Parse(singmodsizeM);
							
				// For example, 4 slots with a 2 GB maximum give 4 × 2048 = 8192 MB of capacity;
				// with 3072 MB installed, 5120 MB remains. The result is negative if the installed
				// modules exceed this product.
				freememAct = totsize - usedmemact;

				if (!compare(freememrq,freememAct.ToString(),freememcomp))
					return 7;
				
				/*code to check memory utilization */
					
			    totalmemact = root2.SelectSingleNode("//SECTION[@ID='MEMORY INFORMATION']/TABLE[@ID='Memory Statistics']/ROW[@ID='PHYSICAL_MEMORY']/ASC[@ID='Total']").InnerText.Trim();

				// These utilization values go to compare as read, without GB conversion, so each
				// must be a plain integer once MB or GB is stripped.
				if (!compare(installedmemrq,totalmemact,installedmemcomp))
					return 8;
				
				usedmemutilact= root2.SelectSingleNode("//SECTION[@ID='MEMORY INFORMATION']/TABLE[@ID='Memory Statistics']/ROW[@ID='PHYSICAL_MEMORY']/ASC[@ID='Used']").InnerText.Trim();
				if (!compare(usedmemrq,usedmemutilact,usedmemcomp))
					return 9;
				
				inputfile = root2.SelectSingleNode("//SECTION[@ID='MEMORY INFORMATION']/TABLE[@ID='Memory Statistics']/ROW[@ID='PHYSICAL_MEMORY']/ASC[@ID='Free']").InnerText.Trim();
				if (!compare(freememutilrq,inputfile,freememutilcomp))
					return 10;
				 
			}
			catch(System.Exception e)
			{
				System.Console.WriteLine("ERROR: " + e.Message);
				return 2;
			}


			return 0;
		}

		/// <summary>
		/// Strips MB and GB from both values without scaling, then parses them as integers, so text
		/// that does not parse throws to the caller. GT passes when actual is at least the required
		/// value and LT when it is at most that value, both inclusive. Any other operator,
		/// including an empty one, demands equality.
		/// </summary>
		private static bool compare(string required, string actual, string comptype)
		{

			actual = actual.Replace("MB","").Trim();
			required = required.Replace("MB","").Trim();
			actual = actual.Replace("GB","").Trim();
			required = required.Replace("GB","").Trim();
			
			switch(comptype)
			{
				case "GT":
					if (int.Parse(actual) >= int.Parse(required))
						return true;
					else
						return false;

				case "LT":
					if (int.Parse(actual) <= int.Parse(required))
						return true;
					else
						return false;
					
				default:
					if (int.Parse(actual) == int.Parse(required))
						return true;
					else
						return false;
			}
		}

		/// <summary>
		/// For example, "3 GB" parses to 3 and returns "3072 MB". The result keeps the MB suffix so
		/// callers strip it the same way as values that were already in MB.
		/// </summary>
		private static String toMB(String sizeGB)
		{
			int numGB = int.Parse(sizeGB.Replace("GB","").Trim());
			int numMB = numGB * 1024;
			return numMB.ToString() + " MB";
		}

	}
}
