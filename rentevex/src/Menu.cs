using System;
using System.Drawing;

namespace rentevex
{
	public class Menu
	{
		#region hex colors

		/// <summary>
		/// the opposite of ColorToHex
		/// take the 6 digit (or 8 for the transparent) hex number and make it a color
		/// </summary>
		/// <param name="hexString">the string containing the hex number</param>
		public static Color HexToColor(string hexString) 
		{
			Color col;
			int r,g,b;
			int alpha = 255;
			r = 0;
			g = 0;
			b = 0;

			// A leading '#' is optional, so "#FF0000" and "FF0000" both give red.
			if (hexString.StartsWith("#"))
				hexString = hexString.Remove(0, 1);

			// Six digits give an opaque color, and eight digits carry alpha first, as ColorToHex
			// writes them. Any other length falls back to white, and a digit pair that is not hex
			// reads as 0.
			if (hexString.Length==6) 
			{
				r = HexToInt(hexString.Substring(0,2));
				g = HexToInt(hexString.Substring(2,2));
				b = HexToInt(hexString.Substring(4,2));
				col = Color.FromArgb(alpha,r,g,b);
			} 
			else if (hexString.Length==8) 
			{
				alpha = HexToInt(hexString.Substring(0,2));
				r = HexToInt(hexString.Substring(2,2));
				g = HexToInt(hexString.Substring(4,2));
				b = HexToInt(hexString.Substring(6,2));
				col = Color.FromArgb(alpha,r,g,b);
			} 
			else 
			{
				/// bogus color... just send back white
				col = Color.White;
			}
			return col;
		}


		/// <summary>
		/// This method is the inverse of HexToColor.
		/// Take a System.Drawing.Color value and convert it to a hex number (as string)
		/// the hex number has 6 digits, or 8 (alpha first) when the color is not fully opaque
		/// </summary>
		/// <param name="actColor">a color value</param>
		public static string ColorToHex(Color actColor) 
		{
			// Opaque colors drop the alpha pair, so red gives "#FF0000" and red with A=128 gives
			// "#80FF0000".
			if (!((int)actColor.A==255)) 
			{
				return "#" + IntToHex((int)actColor.A,2) + IntToHex((int)actColor.R,2) + IntToHex((int)actColor.G,2) + IntToHex((int)actColor.B,2);
			} 
			else
				return "#" + IntToHex((int)actColor.R,2) + IntToHex((int)actColor.G,2) + IntToHex((int)actColor.B,2);
		}

		/// <summary>
		/// Convert an integer to the hexadecimal representation.
		/// any integer value could be converted, " nummer/(16^n)>15 "
		/// it will generate hex values of different lengths depending on the size of the number
		/// </summary>
		/// <param name="hexint">the integer containing the int value</param>
		public static string IntToHex(int hexint) 
		{
			int worknumber = 1;
			int tempval;
			string hexString = "";

			// Digits come out least significant first and are reversed at the end, so 255 yields
			// "F", "F" and returns "FF". Adding 48 maps 0-9 to '0'-'9', and adding 55 maps 10-15
			// to 'A'-'F'.
			while (hexint+15 > System.Math.Pow(16,(worknumber-1))) 
			{
				tempval = (int) (hexint % System.Math.Pow(16,worknumber));				
				tempval = (int) (tempval/System.Math.Pow(16,(worknumber-1)));
				if (tempval <= 9)
					hexString = hexString + (char)(tempval+48);
				else
					hexString = hexString + (char)(tempval+55);
				hexint -= tempval;
				worknumber++;
			}
			return ReverseString(hexString);
		}

		public static string ReverseString(string inStr)
		{
			string retStr = "";
			for (int i=inStr.Length-1; i>=0; i--) 
			{
				retStr = retStr + inStr[i];
			}
			return retStr;
		}

		public static string IntToHex(int hexint, int length)
		{
			string val = IntToHex(hexint);
			string retVal = "";
			// Pads on the left only. A longer value is returned whole, so IntToHex(10,2) is "0A"
			// and IntToHex(256,2) is "100".
			if (val.Length<length) 
			{
				/// gotta pad it
				for (int i=0; i<length-val.Length; i++) 
				{
					retVal = retVal+"0";
				}
			}
			return retVal+val;
		}

		/// <summary>
		/// take a 6 digit hex number, an return it as int
		/// String to HEX (base 10 conversion)
		/// 3A0FF3 results in 3805171
		/// </summary>
		/// <param name="hexstr">string with our hexnumber</param>
		public static int HexToInt(string hexstr)
		{
			int intval;
			int retVal = 0;

			// Upper-casing makes "ff" and "FF" both read as 255.
			hexstr = hexstr.ToUpper();
			char[] stringarray = hexstr.ToCharArray();
			/// first convert the string to a char array...
			for (intval = stringarray.Length-1; intval>=0; intval--) 
			{
				/// go through every char
				if ((stringarray[intval] >= '0') && (stringarray[intval] <= '9'))
				{
					// Each digit is weighted by its distance from the right end. In "3A", A counts
					// 10 and 3 counts 3*16, giving 58.
					retVal += (stringarray[intval]-48)*((int)System.Math.Pow(16, stringarray.Length-1-intval));
				} 
				else 
				{
					if ((stringarray[intval] >= 'A') && (stringarray[intval] <= 'F')) 
					{
						retVal += (stringarray[intval]-55)*((int)System.Math.Pow(16, stringarray.Length-1-intval));
					} 
					else 
					{
						/// wrong number format, return 0
						retVal = 0;
						// Any non-hex character discards what was summed so far, so the result is
						// 0. An empty string also gives 0.
						break;
					}
				}
			}
			return retVal;
		}

		#endregion

	}
}
