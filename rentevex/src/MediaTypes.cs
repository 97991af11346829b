/*
 * Keeps an in-memory list of MediaType entries and saves it as a small XML file; each entry is a
 * name, an extension string and an optional Event. The constructor fills the list through FromXML,
 * which appends to what is already there. Add and Remove change the list, and ToXML rewrites the
 * whole file from it.
 */
using System.Xml;
using System.IO;
using System.Text;
using System.Collections;

namespace rentevex
{
	/// <summary>
	/// Summary description for MediaTypes.
	/// </summary>
	public class MediaTypes
	{
		public ArrayList mediaTypes = new ArrayList();

		public MediaTypes(Control control)
		{
			FromXML(control);
		}

		public void Remove(MediaType mt)
		{
			mediaTypes.Remove(mt);
		}

		public void Add(MediaType mt)
		{
			mediaTypes.Add(mt);
		}
	
		public void ToXML()
		{
			string FILENAME = "mediatypes.xml";

			// FileMode.Create truncates any existing file, so every entry must be in the list
			// before saving or it is lost.
			FileStream fs = System.IO.File.Open(Control.GetCurrentDirectory() + "/"+FILENAME,System.IO.FileMode.Create);
			StreamWriter sw = new StreamWriter(fs,System.Text.Encoding.UTF8);

			sw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			sw.WriteLine("<mediatypes>");
			for(int i = 0; i < mediaTypes.Count; i++)
			{
				MediaType mt = (MediaType)mediaTypes[i];
				sw.WriteLine(" <mediatype>");
				sw.WriteLine("  <name>" + System.Security.SecurityElement.Escape(mt.name) + "</name>");
				sw.WriteLine("  <extentions>" + System.Security.SecurityElement.Escape(mt.extentions) + "</extentions>");
				// Entries without an event get no event element; when read back, their event id
				// stays empty and is passed to GetEvent as it is.
				if(mt.runEvent != null)
					sw.WriteLine("  <event>" + mt.runEvent.GetEventId() + "</event>");
				sw.WriteLine(" </mediatype>");
	
			}
			sw.WriteLine("</mediatypes>");

			sw.Close();
			fs.Close();
		}

		public void FromXML(Control control)
		{
			string FILENAME = "mediatypes.xml";
			// The bare file name resolves against the process working directory, while ToXML
			// builds its path from Control.GetCurrentDirectory().
			if(System.IO.File.Exists(FILENAME))
			{
				XmlTextReader xmlRead = new XmlTextReader(FILENAME);
				xmlRead.WhitespaceHandling = WhitespaceHandling.None;;

				while(!xmlRead.EOF)
				{
					xmlRead.Read();
					string tag = xmlRead.Name;
					if(tag == "mediatype")
					{
						xmlRead.Read();
						string name="";
						string extentions="";
						string eventid="";
						// ReadString leaves the reader on each child's end tag, so the loop runs
						// until it reaches the closing mediatype tag.
						while(xmlRead.Name != "mediatype")
						{
							if(xmlRead.Name == "name")
								name=xmlRead.ReadString();
							else if(xmlRead.Name == "extentions")
								extentions=xmlRead.ReadString();
							else if(xmlRead.Name == "event")
								eventid=xmlRead.ReadString();
		
							xmlRead.Read();
						}
						
						MediaType mt = new MediaType(name,extentions,control.eventGroups.GetEvent(eventid));
						mediaTypes.Add(mt);
					}
				}
				xmlRead.Close();
			}
		}
	}

	public class MediaType
	{
		public string name;
		public string extentions = "";
		public Event runEvent;

		public MediaType(string name, string exten, Event runEvent)
		{
			this.name = name;
			this.extentions = exten;
			this.runEvent = runEvent;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
