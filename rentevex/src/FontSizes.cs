/*
 * Holds a font list, created empty by the constructor.
 */
using System.Collections;

namespace rentevex
{
	public class FontSizes
	{
		public ArrayList fonts;
		public	FontSizes()
		{
			fonts		= new ArrayList();
		}
	}
}
