/*
 * Reads and writes the wave-out volume through winmm with a null handle; its 32-bit value packs
 * one 16-bit level per channel, low word left. Reading uses the left level only, and a step reads,
 * adds, clamps to 0..100 and writes both channels.
 */
using System;
using System.Runtime.InteropServices;

namespace rentevex
{
	/// <summary>
	/// Sets and steps the system master volume in percent (left and right channel alike).
	/// </summary>
	public class AudioMixerHelper
	{
		[DllImport("winmm.dll")]
		private static extern int waveOutGetVolume(IntPtr hwo, out uint dwVolume);
		[DllImport("winmm.dll")]
		private static extern int waveOutSetVolume(IntPtr hwo, uint dwVolume);

		public static int GetMasterPercentage()
		{
			uint volume;
			waveOutGetVolume(IntPtr.Zero, out volume);
			return (int)Math.Round((volume & 0xFFFF) * 100.0 / 0xFFFF);
		}

		public static void SetMasterPercentage(int percent)
		{
			percent = Math.Max(0, Math.Min(100, percent));
			// For example 50 gives 50*65535/100 = 32767 after integer division.
			uint channel = (uint)(percent * 0xFFFF / 100);
			waveOutSetVolume(IntPtr.Zero, (channel << 16) | channel);
		}

		public static void IncDecMasterPercentage(int step)
		{
			SetMasterPercentage(GetMasterPercentage() + step);
		}
	}
}
