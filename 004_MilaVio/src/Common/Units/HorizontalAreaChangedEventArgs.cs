/*
 * Event data carrying the RallazoHorizontalArea<T> that changed.
 */
using System;

namespace MilaVio.Common.Units
{
	public class HorizontalAreaChangedEventArgs<T> : EventArgs
	{
		public RallazoHorizontalArea<T> HorizontalArea { get; set; }

		public HorizontalAreaChangedEventArgs(RallazoHorizontalArea<T> hArea)
		{
			HorizontalArea = hArea;
		}
	}
}
