/*
 * Maps an icon element whose src, width and height attributes are kept as strings, so sizes are
 * never parsed or checked as numbers.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class icon {
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string src;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string width;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string height;
	}
}
