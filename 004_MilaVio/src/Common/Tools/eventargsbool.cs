using System;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Event for boolean value changed
	/// </summary>
	public class EventArgsBool : EventArgs
	{
		/// <summary>
		/// Both constructors set VALUE, and the default is false.
		/// </summary>
		public bool VALUE { get; set; }

		//
		// Constructor
		//

		public EventArgsBool()
		{
			this.VALUE = false;
		}
		public EventArgsBool(bool val)
		{
			this.VALUE = val;
		}
	}
}
