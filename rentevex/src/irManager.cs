namespace rentevex
{
	using System;
	using System.Collections;//arraylist
	using System.IO;//fileinfo, etc
 	using System.Xml;
	using XPluginSDK;
    using System.Diagnostics;

	public class IR
	{        
		public XPlugin currentPlugin = null;    // we need to know the current plugin
        DateTime last = DateTime.Now;

		/// <summary>
		/// Set to true while a triggered command is being processed, so further requests are held
		/// until it completes.
		/// </summary>
		public bool wait = false;//when a irid is triggered, we set this to true, and wait till the command is completed to processes more requests
		public ArrayList plugins = new ArrayList();
		public ArrayList irdevices = new ArrayList();

		/// <summary>
		/// Once true it stays true until exit, even if the plugin is later disabled.
		/// </summary>
		public bool pluginloaded = false;//once this is true, even if we disable the plugin, it stays loaded till app closes
		public Process pluginProcess = null;

		public Setup setup = null;
		public string codedir = "";//places where the ir codes should be looking for
		
		Control control = null;
		
		public IR(Control c)
		{
			control = c;

			string currentDir = Control.GetCurrentDirectory();
			// Every *.xml file in ir/codes under the current directory becomes one device, in
			// directory listing order.
			codedir = currentDir + "/ir/codes" + "/";
			if(Directory.Exists(codedir))
			{
				string[] files = Directory.GetFiles(codedir);
				for(int i=0;i<files.Length;i++)
				{
					string path = files[i];
					FileInfo fi = new FileInfo(path);
					if(fi.Extension.ToUpper().EndsWith(".XML"))
					{
						IRDevice device = new IRDevice(fi);
						irdevices.Add(device);
					}
				}
			}

		}

		public void SaveChanges()
		{
			for(int i=0;i<irdevices.Count;i++)
			{
				IRDevice ird = (IRDevice)irdevices[i];
				ird.SaveToXml();
			}
		}

		public string GetAliasCommand(string irid)
		{
			string ret = "";
			for(int i=0;i<irdevices.Count;i++)
			{
				IRDevice ird = (IRDevice)irdevices[i];
				for( int q=0;q<ird.irCommands.Count;q++)
				{
					IRCommand irc = (IRCommand)ird.irCommands[q];
					if(irc.irid == irid)
					{
						// Result is "alias:name". The break leaves only the inner loop, so a later
						// device with the same irid overwrites the result.
						ret = ird.alias + ":" + irc.name;
						break;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Transmits the first matching command of every device with this alias; a name that
		/// matches nothing does nothing.
		/// </summary>
		public void Blast(string alias, string command)
		{
			for(int i=0;i<irdevices.Count;i++)
			{
				IRDevice ird = (IRDevice)irdevices[i];
				if(ird.alias == alias)
				{
					for( int q=0;q<ird.irCommands.Count;q++)
					{
						IRCommand irc = (IRCommand)ird.irCommands[q];
						if(irc.name == command)
						{
							irc.Transmit(this);
						    break;
                        }
					}
				}
			}
		}
        
        public void ShutdownPlugins()
		{
				
		}

		public int GetAntiRepeat(string irid)
		{
			// 200 ms applies when no device knows the irid; a device's own default is 500 ms.
			int ret = 200;
			for(int i=0;i<irdevices.Count;i++)
			{
				IRDevice ird = (IRDevice)irdevices[i];
				if(ird.HasIrid(irid))
				{
					ret = ird.antiRepeat;
					break;
				}
			}
			return ret;
		}

		public void ProcessCommand(string line)
		{
			if(line.StartsWith("irid:"))//new irid (either from irtrans plugin, or learning)
            {
                DateTime now = DateTime.Now;
            
				string irid = line.Replace("irid:","");
				int antirepeat = GetAntiRepeat(irid);
                // An irid arriving within the anti-repeat window of the last accepted one is
                // dropped.
                if(last.AddMilliseconds(antirepeat) > now)line = "";
				else
				{
	                // SetIRID returns true while learning, which keeps the code from triggering an
	                // action.
	                if(!setup.SetIRID (irid))//setup will tell us if in learning mode, our just do a new blast
	                {
	                    setup.SetLabel23 (irid);
	                    control.TriggerNoThread("ir:irid:" + irid);
	                    // Only triggered codes reset the window; learned or dropped ones do not.
	                    last = now;
	                }
				}
			}
			else if(line.StartsWith("progress:"))//used for learning
            {
				setup.SetProgressbar2 (line);
			}
			else if(line.StartsWith("ircode:"))//result of learning
				{
				line = line.Replace("ircode:" , "");
				setup.SetIRCode (line);
			}
			else if(line.StartsWith("ERROR:"))
			{
				line = line.Replace("ERROR:" , "");
				setup.SetLabel23 (line);
			}
		}
        
        public void IRListenerOUT()
        {
        }
        
		public void IRListener()
        {
            // Gives the plugin process time to start before its output is read.
            System.Threading.Thread.Sleep (2000);
			try
			{
				if(this.pluginProcess != null)
				{
					string line = this.pluginProcess.StandardOutput.ReadLine();
					// ReadLine returns null once the plugin closes stdout, which ends the loop.
					while(line != null)
					{
						if(line.StartsWith("info:"))
						{
							line = line.Replace("info:" , "");
							setup.SetLabel23 (line);
						}
						else if(line.StartsWith("ERROR:"))
						{
							setup.SetLabel23 (line);
						}
	
						line = this.pluginProcess.StandardOutput.ReadLine();
					}
				}
			}
			catch(Exception e)
			{
				string asd = e.ToString();
				System.Console.WriteLine( asd );
			}
		}

	}//end IR Manager

	//holds device alias, brand, the device type (amp, receiver, etc), and model
	public class IRDevice
	{
		public string alias = "";
		public int antiRepeat = 500;
		public bool edited = false;//if edited we will save to file as well
		public string brand = "";
		public string device = "";
		public string model = "";
		public FileInfo fileInfo = null;
		public ArrayList irCommands = new ArrayList();//each command the device hold

		public IRDevice(FileInfo fi)
		{
			fileInfo = fi;

			//file name will be the full name of the device (ex: "(dvd)_Panasonic_DVD_DMR-EX78.xml")
			string fileName = fi.Name.Replace(fi.Extension,"");//name without extension
			this.LoadDeviceName(fileName);//fills in the brand,device, and model variables

			//now parse in the commands
			this.LoadXMLDeviceCommands(fi.FullName);
		}

		public void SaveToXml()
		{
			FileStream fs = File.Open(fileInfo.FullName, FileMode.Create);
			System.IO.StreamWriter textWriter = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);
			textWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			// Names and codes are written with XML escaping.
			textWriter.WriteLine("<irdevice" + " antirepeat=\"" + this.antiRepeat + "\">");
			
			for(int i=0;i<irCommands.Count;i++)
			{
				IRCommand fp = (IRCommand)irCommands[i];
				
				textWriter.WriteLine(" <ircommand>");
				textWriter.WriteLine("  <name>" + System.Security.SecurityElement.Escape(fp.name) + "</name>");
				textWriter.WriteLine("  <format>" + System.Security.SecurityElement.Escape(fp.format) + "</format>");
				textWriter.WriteLine("  <repeat>" + System.Security.SecurityElement.Escape(fp.repeat) + "</repeat>");
				textWriter.WriteLine("  <irid>" + System.Security.SecurityElement.Escape(fp.irid) + "</irid>");
				textWriter.WriteLine("  <ircode>" + System.Security.SecurityElement.Escape(fp.ircode) + "</ircode>");
				textWriter.WriteLine(" </ircommand>");
			}
			
			textWriter.WriteLine("</irdevice>");
			
			textWriter.Close();
			fs.Close();
		}


		/*****XML PARSING******/
		public void LoadXMLDeviceCommands(string path)
		{
			string xmlFile = path;
			if(File.Exists(xmlFile))
			{
				System.IO.FileStream fs = new System.IO.FileStream(xmlFile, System.IO.FileMode.Open);
				XmlTextReader textReader = new XmlTextReader(fs);
				textReader.XmlResolver = null;
				textReader.WhitespaceHandling = WhitespaceHandling.None;
				while(!textReader.EOF)
				{
					// The loop checks Name before the first Read, so the first element is only
					// reached after one empty pass.
					if(textReader.Name == "irdevice")
					{
						string repeatstr = textReader.GetAttribute("antirepeat");
						if(repeatstr != null)
						{
							// A non-numeric antirepeat attribute throws out of the constructor.
							this.antiRepeat = Int32.Parse(repeatstr);
						}
					}
					
					//reading a command
					else if(textReader.Name == "ircommand")
					{
						// "error" stays as the name if the file has no <name> tag.
						IRCommand irc = new IRCommand("error");

						textReader.Read();

						while(textReader.Name != "ircommand")
						{
							if(textReader.Name == "name")
							{
								irc.name = textReader.ReadString();
							}
							else if(textReader.Name == "format")
							{
								irc.format = textReader.ReadString();
							}
							else if(textReader.Name == "irid")
							{
								irc.irid = textReader.ReadString();
							}
							else if(textReader.Name == "ircode")
							{
								irc.ircode = textReader.ReadString();
							}
							else if(textReader.Name == "repeat")
							{
								
								irc.repeat = textReader.ReadString();
							}

							textReader.Read();
						}
						
						this.irCommands.Add(irc);
					}

					textReader.Read();
				}
				textReader.Close();
				fs.Close();
			}

		}


		public bool HasIrid(string irid)
		{
			bool ret = false;
			for(int i=0;i<irCommands.Count;i++)
			{
				IRCommand irc = (IRCommand)irCommands[i];
				if(irc.irid == irid)
				{
					ret = true;
					break;
				}
			}
			return ret;
		}

		//loads in the brand,device, and model
		public void LoadDeviceName(string filename)
		{
			// Needs exactly four '_' parts; otherwise alias, brand, device and model remain empty.
			string[] split = filename.Split(new char[]{'_'});
			if(split.Length == 4)
			{
				this.alias = split[0].Replace(")", "").Replace("(","");//ex: "(dvd)" -> "dvd"
				this.brand = split[1];
				this.device = split[2];
				this.model = split[3];
			}
		}

		public override string ToString()
		{
			return "(" + alias + ") " + brand + " - " + device + " - " + model;
		}


	}//end IR Device

	//holds individual command
	public class IRCommand
	{
		public string name = "";//ex: Open/Close
		public string format = "";//ex: NEC1
		public string ircode = "";//ex: "b24dd1cdf"
		public string irid = "";
        public string repeat = "1";
		
		public IRCommand(string name)
		{
			this.name = name;
		}
		
		public override string ToString()
		{
			return name;
		}

		public void Transmit(IR ir)
		{
		    // A repeat that does not parse falls back to 5; a missing field defaults to "1".
		    int r = 5;
		    try
		    {
		        r = Int32.Parse (this.repeat);
		    }
		    catch(Exception)
		    {
		        r = 5;
		    }

			if(ir.currentPlugin != null)
			{
				// Sent as "transmit:format:repeat:code"; nothing is sent with no plugin selected.
				ir.currentPlugin.Execute("transmit:" + this.format + ":" + r + ":" + this.ircode);
			}
		}
	}

	

}//end namespace
