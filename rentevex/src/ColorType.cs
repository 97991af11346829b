/*
 * Pairs a display name with a color parsed from a hex string through `rentevex.Menu`. `GetHex`
 * converts the color back to hex, and `ToString` returns the name.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using System.Net.NetworkInformation;
using System.Management;

using XPluginSDK;
namespace rentevex
{
  public class ColorType
  {
    public string name="";
    public System.Drawing.Color color=System.Drawing.Color.Empty;

    public ColorType(string hex,string name)
    {
      this.name=name;
      color=rentevex.Menu.HexToColor(hex);
    }
    public string GetHex()
    {
      return rentevex.Menu.ColorToHex(color);      
    }

    public override string ToString()
    {
      return name;
    }
  }
	

}
