/*
 * Maps the root tv element. All channel and programme children land in two flat arrays, programmes
 * link to channels only by string, and the date, source and generator metadata stay plain string
 * attributes. Deserializing a document with XmlSerializer for this type yields the whole schedule
 * at once.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class tv {
	    
	    [System.Xml.Serialization.XmlElementAttribute("channel")]
	    public channel[] channel;
	    
	    [System.Xml.Serialization.XmlElementAttribute("programme")]
	    public programme[] programme;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string date;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("source-info-url")]
	    public string sourceinfourl;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("source-info-name")]
	    public string sourceinfoname;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("source-data-url")]
	    public string sourcedataurl;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("generator-info-name")]
	    public string generatorinfoname;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("generator-info-url")]
	    public string generatorinfourl;
	}
}
