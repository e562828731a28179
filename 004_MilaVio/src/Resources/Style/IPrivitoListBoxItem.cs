/*
 * List box item that pairs displayed content with a data object; the background takes a Brush, but
 * the foreground takes a Color plus a border flag.
 */
using System.Windows.Media;

namespace MilaVio.Resources.Style
{
	public interface IPrivitoListBoxItem
	{
		object ContentUI { get; set; }
		object Data { get; set; }
		void SetBackgroundBrush( Brush p_inBrush );
		void SetForegroungBrush( System.Windows.Media.Color p_inBrush, bool border);
	}
}
