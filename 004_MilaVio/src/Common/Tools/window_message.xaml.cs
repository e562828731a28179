using System.Windows;

namespace MilaVio.Common.Tools
{
	/// <summary>
	/// Interaction logic for Window_Message.xaml
	/// </summary>
	public partial class Window_Message : Window
	{
		/// <summary>
		/// The title and text are set after InitializeComponent, because the named TextBlock exists
		/// only after that call.
		/// </summary>
		public Window_Message(string title, string text)
		{
			InitializeComponent();
			this.Title = title;
			this.textblock.Text = text;
		}
	}
}
