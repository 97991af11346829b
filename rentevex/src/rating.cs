/*
 * Maps a rating element: the rating text in a value child, optional icons, and a system attribute
 * naming the rating scheme.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class rating {
	    
	    public string value;
	    
	    [System.Xml.Serialization.XmlElementAttribute("icon")]
	    public icon[] icon;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string system;
	}
}
