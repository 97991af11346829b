/*
 * Maps an audio element whose present and stereo children are kept as raw text.
 */
using System.Xml.Serialization;

namespace rentevex
{
	[System.Serializable]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
	public class audio {
	    public string present;
	    public string stereo;
	}
}
