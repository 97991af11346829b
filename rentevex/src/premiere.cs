/*
 * Maps a premiere element, holding a lang attribute and its text as Value.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("premiere", Namespace="", IsNullable=false)]
	public class premiere {
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string lang;
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	}
}
