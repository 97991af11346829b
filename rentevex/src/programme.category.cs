/*
 * Maps a category element: an optional lang attribute plus the category text in Value.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("category", Namespace="", IsNullable=false)]
	public class category {
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string lang;
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	}
}
