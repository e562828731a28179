using System;
using System.Windows.Controls;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Event arguments carrying the user control that raised the event
	/// </summary>
	public class UserControlEventArgs : EventArgs
	{
		public UserControl SOURCE { get; set; }

		//
		// CONSTRUCTOR
		//

		public UserControlEventArgs(UserControl userControl)
		{
			// SOURCE may be null if a null control is passed in.
			this.SOURCE = userControl;
		}
	}
}
