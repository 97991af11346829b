/*
 * Compares two Event objects by their GetName strings with String.CompareTo; a null or non-Event
 * argument throws ArgumentException.
 */
using System;
using System.Collections;

namespace rentevex
{
	/// <summary>
	/// Orders events by name.
	/// </summary>
	public class EventComparer: IComparer
	{
		public int Compare(Object x, Object y)
		{
			if (x is Event && y is Event)
				return ((Event)x).GetName().CompareTo(((Event)y).GetName());
			throw new ArgumentException("Object is not of type Event");
		}
	}
}
