/*
 * Maps an episode-num element with a system attribute. DefaultValue leaves system out of the
 * output when it is onscreen, and the initializer restores onscreen when the attribute is absent
 * on reading.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute("episode-num", Namespace="", IsNullable=false)]
	public class episodenum {
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    [DefaultValueAttribute("onscreen")]
	    public string system = "onscreen";
	}
}
