/*
 * Maps a programme element, the schedule entry held by tv. Fields without an XmlElement attribute
 * use their own name as the element name, and children are serialized in declaration order, so
 * reordering fields changes the output. Repeatable children are arrays filled by repeated
 * elements; single fields take one element and stay null if it is absent.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class programme {
	    
	    [System.Xml.Serialization.XmlElementAttribute("title")]
	    public title[] title;
	    
	    [System.Xml.Serialization.XmlElementAttribute("sub-title")]
	    public subtitle[] subtitle;
	    
	    [System.Xml.Serialization.XmlElementAttribute("desc")]
	    public desc[] desc;
	    
	    public credits credits;
	    
	    public string date;
	    
	    [System.Xml.Serialization.XmlElementAttribute("category")]
	    public category[] category;
	    
	    public language language;
	    
	    [System.Xml.Serialization.XmlElementAttribute("orig-language")]
	    public origlanguage origlanguage;
	    
	    public length length;
	    
	    [System.Xml.Serialization.XmlElementAttribute("icon")]
	    public icon[] icon;
	    
	    [System.Xml.Serialization.XmlElementAttribute("url")]
	    public string[] url;
	    
	    [System.Xml.Serialization.XmlElementAttribute("country")]
	    public country[] country;
	    
	    [System.Xml.Serialization.XmlElementAttribute("episode-num")]
	    public episodenum episodenum;
	    
	    public video video;
	    
	    public audio audio;
	    
	    [System.Xml.Serialization.XmlElementAttribute("previously-shown")]
	    public previouslyshown previouslyshown;
	    
	    public premiere premiere;
	    
	    [System.Xml.Serialization.XmlElementAttribute("last-chance")]
	    public lastchance lastchance;
	    
	    /// <summary>
	    /// The @ prefix only lets the keyword new be used as a name; both the element and its type
	    /// are named new.
	    /// </summary>
	    public @new @new;
	    
	    [System.Xml.Serialization.XmlElementAttribute("subtitles")]
	    public subtitles[] subtitles;
	    
	    [System.Xml.Serialization.XmlElementAttribute("rating")]
	    public rating[] rating;
	    
	    [System.Xml.Serialization.XmlElementAttribute("star-rating")]
	    public starrating starrating;
	    
	    /// <summary>
	    /// Start and stop times are kept exactly as written; nothing here parses or orders them.
	    /// </summary>
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string start;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string stop;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("pdc-start")]
	    public string pdcstart;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute("vps-start")]
	    public string vpsstart;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string showview;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string videoplus;
	    
	    /// <summary>
	    /// Names the channel by string only; nothing here checks it against a channel id in tv.
	    /// </summary>
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public string channel;
	    
	    /// <summary>
	    /// The serializer leaves clumpidx out when it is 0/1, and the initializer supplies 0/1 when
	    /// the attribute is missing.
	    /// </summary>
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    [DefaultValueAttribute("0/1")]
	    public string clumpidx = "0/1";
	}
}
