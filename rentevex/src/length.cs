/*
 * Maps a length element. The amount stays as text in Value, and units must be seconds, minutes or
 * hours or deserialization fails.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class length {
	    
	    [System.Xml.Serialization.XmlAttributeAttribute()]
	    public lengthUnits units;
	    
	    [System.Xml.Serialization.XmlTextAttribute()]
	    public string Value;
	}

	[System.Serializable]
	public enum lengthUnits {
	    seconds,
	    minutes,
	    hours,
	}
}
