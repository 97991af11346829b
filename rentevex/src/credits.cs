/*
 * Maps a credits element in which every role is a string array filled by repeated children of the
 * same name, such as several actor elements. When serialized, roles are written in the order the
 * fields are declared, directors first and guests last.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class credits {
	    
	    [System.Xml.Serialization.XmlElementAttribute("director")]
	    public string[] director;
	    
	    [System.Xml.Serialization.XmlElementAttribute("actor")]
	    public string[] actor;
	    
	    [System.Xml.Serialization.XmlElementAttribute("writer")]
	    public string[] writer;
	    
	    [System.Xml.Serialization.XmlElementAttribute("adapter")]
	    public string[] adapter;
	    
	    [System.Xml.Serialization.XmlElementAttribute("producer")]
	    public string[] producer;
	    
	    [System.Xml.Serialization.XmlElementAttribute("presenter")]
	    public string[] presenter;
	    
	    [System.Xml.Serialization.XmlElementAttribute("commentator")]
	    public string[] commentator;
	    
	    [System.Xml.Serialization.XmlElementAttribute("guest")]
	    public string[] guest;
	}
}
