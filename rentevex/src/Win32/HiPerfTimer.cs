using System;

namespace rentevex.Win32
{
	/// <summary>
	/// High resolution timer for timing start-up and long operations.
	/// </summary>
	public class HiPerfTimer
	{
		private long startTime, stopTime;

		public void Start()
		{
			startTime = System.Diagnostics.Stopwatch.GetTimestamp();
		}

		public void Stop()
		{
			stopTime = System.Diagnostics.Stopwatch.GetTimestamp();
		}

		public double DurationInMilliseconds
		{
			get { return (stopTime - startTime) * 1000.0 / System.Diagnostics.Stopwatch.Frequency; }
		}
	}
}
