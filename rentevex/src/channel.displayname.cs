/*
 * Maps a display-name element, holding its lang attribute and its text content as Value.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("display-name", Namespace="", IsNullable=false)]
	public class displayname {
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string lang;
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	}
}
