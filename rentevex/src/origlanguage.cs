/*
 * Maps an orig-language element: a lang attribute plus the element text in Value.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("orig-language", Namespace="", IsNullable=false)]
	public class origlanguage {
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string lang;
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	}
}
