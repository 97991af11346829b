/*
 * Maps a video element whose present, colour and aspect children are kept as raw text.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class video {
	    public string present;
	    
	    public string colour;
	    
	    public string aspect;
	}
}
