/*
 * Maps a star-rating element with a value child kept as text and any number of icons.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("star-rating", Namespace="", IsNullable=false)]
	public class starrating {
	    
	    public string value;
	    
	    [System.Xml.Serialization.XmlElementAttribute("icon")]
	    public icon[] icon;
	}
}
