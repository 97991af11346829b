/*
 * Imports the Win32 DestroyIcon function, which frees an icon handle.
 */
using System;
using System.Runtime.InteropServices;

namespace IconHelper
{
  public class User32
  {
    [DllImport("User32.dll", CharSet=CharSet.Unicode)]
    public static extern 
      int DestroyIcon (IntPtr hIcon);
  }
}
