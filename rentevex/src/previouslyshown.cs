/*
 * Maps a previously-shown element whose start and channel attributes are kept as raw strings and
 * are not parsed.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("previously-shown", Namespace="", IsNullable=false)]
	public class previouslyshown {
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string start;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string channel;
	}
}
