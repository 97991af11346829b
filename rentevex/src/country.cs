/*
 * Maps a country element: an optional lang attribute plus the element text in Value.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("country", Namespace="", IsNullable=false)]
	public class country {
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string lang;
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	}
}
