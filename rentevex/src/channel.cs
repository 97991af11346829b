/*
 * Maps a channel element: its id attribute plus any number of display-name, icon and url children,
 * with repeated elements filling unwrapped arrays.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class channel {
	    
	    [System.Xml.Serialization.XmlElementAttribute("display-name")]
	    public displayname[] displayname;
	    
	    [System.Xml.Serialization.XmlElementAttribute("icon")]
	    public icon[] icon;
	    
	    [System.Xml.Serialization.XmlElementAttribute("url")]
	    public string[] url;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string id;
	}
}
