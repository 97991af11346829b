/*
 * Maps a subtitles element with an optional language child and a type attribute.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class subtitles {
	    
	    public language language;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public subtitlesType type;
	    
	    /// <summary>
	    /// The serializer writes type only when this is true and sets it when reading finds the
	    /// attribute; deaf-signed maps to deafsigned.
	    /// </summary>
	    [XmlIgnoreAttribute()]
	    public bool typeSpecified;
	}

	[System.Serializable]
	public enum subtitlesType {
	    teletext,
	    onscreen,
	    [System.Xml.Serialization.XmlEnumAttribute("deaf-signed")]
	    deafsigned,
	}
}
