/*
 * Serializable holder that pairs a value of any type with a timestamp.
 */
using System;

namespace PriroRo.Organizer.CloudDataAccess
{
	[Serializable]
	public class DateWrapper<T>
	{
		public T Object { get; set; }
		public DateTime Timestamp { get; set; }
	}
}
