/*
 * Overlays square markers on the linked image display for pixels taken from a map of sigma-level
 * results, which SetDataContext supplies. Draw removes the previous markers, reads the sigma
 * level, marker size and level-only option from the UI, and keeps either the levels equal to the
 * requested one or those at or above it. For each pixel it shifts both coordinates down by one,
 * flips the row and registers a half-transparent marker with the display under the position's
 * string. Image changes redraw the markers, and pointer moves look up the pixel under the cursor
 * and make it the data context of the panel. Link and Unlink attach the tool to a display, and
 * activation shows or hides it while keeping the menu item and toggle button in step.
 */
using MilaVio.Algorithms.CMOS.Method1;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Img.GraphicalInterface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
namespace MilaVio.Img.WorkingTools
{
	/// <summary>
	/// Free pixels display tool
	/// </summary>
	public partial class UCWT_CmosCorrections : UserControl, IRallazoWorkingTools
	{
		#region Properties
		public bool RequestMouseMoveEvent { get { return true; } }

		private RallazoAreaInt WorkingArea { get; set; }
		private UserControl_DisplayImage Display { get; set; }

		MenuItem m_menu_item;
		ToggleButton m_menu_button;

		RallazoImageEventHandler m_eh_image;
		#endregion

		#region Members
		/// <summary>
		/// One marker per display position; the key's ToString() is also the name the marker is
		/// registered under, so ResetUiPixels and Unlink can remove it by that name.
		/// </summary>
		Dictionary<Point, RallazoUCImage_Area> m_tool_pixels = new Dictionary<Point, RallazoUCImage_Area>();
		private Dictionary<int, ImageSigmaResults> m_level_map = new Dictionary<int, ImageSigmaResults>();
		private RallazoImageProcess m_source_image = new RallazoImageProcess();
		#endregion

		#region .ctor

		public UCWT_CmosCorrections()
		{
			m_menu_item = new MenuItem() { Header = GetToolName(), IsCheckable = true };
			m_menu_button = new ToggleButton() { Content = GetToolName() };

			// Kept in a field so the same delegate instance can later be removed from
			// ImageChanged.
			m_eh_image = new RallazoImageEventHandler(OnImageChanged);
			InitializeComponent();

			LoadStrings();

			Visibility = Visibility.Collapsed;
		}

		private void LoadStrings()
		{
			label_title.Content = "Free Pixels";
		#endregion
		}
		#region Working Tools interface implementation

		public bool UseToggleButton()
		{
			return true;
		}

		public string GetToolName()
		{
			return UCWT_CmosCorrections.ToolName;
		}

		public static string ToolName { 
			get { return "FreePixels"; }
		}

		public void SetDataContext(object data)
		{
			// Anything that is not a dictionary of this type, null included, leaves an empty map,
			// so Draw and OnMouseMove then find no pixels.
			m_level_map = data as Dictionary<int, ImageSigmaResults>;
			if (m_level_map == null)
				m_level_map = new Dictionary<int, ImageSigmaResults>();
		}

		public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
		{
			WorkingArea = p_WorkingArea;
			Display = p_inDisplay;
			p_inDisplay.RegisterWorkingTool(this, true);
			Display.ImageChanged += m_eh_image;
			// Markers left from an earlier Draw are registered again, so they reappear on the
			// newly linked display.
			foreach (Point p in m_tool_pixels.Keys)
			{
				Display.RegisterImageTool(m_tool_pixels[p], p.ToString());
			}
		}

		public void Unlink(UserControl_DisplayImage p_inDisplay)
		{
			p_inDisplay.UnregisterTool(this);
			Display.ImageChanged -= m_eh_image;
			foreach (Point p in m_tool_pixels.Keys)
			{
				Display.UnregisterTool(p.ToString());
			}
		}

		public void OnWorkingAreaChanged(object sender, EventArgs args)
		{

		}

		public void OnActivated(object sender, RoutedEventArgs args)
		{
			// Removing before adding leaves exactly one subscription, even when Link has already
			// subscribed or the tool is activated twice.
			Display.ImageChanged -= m_eh_image;
			Display.ImageChanged += m_eh_image;

			Visibility = Visibility.Visible;
			m_menu_button.IsChecked = m_menu_item.IsChecked = (Visibility == System.Windows.Visibility.Visible);
		}

		public void OnDesactivated(object sender, RoutedEventArgs args)
		{
			Visibility = Visibility.Collapsed;
			Display.ImageChanged -= m_eh_image;
			m_menu_button.IsChecked = m_menu_item.IsChecked = (Visibility == System.Windows.Visibility.Visible);
		}

		public void OnImageChanged(object sender, RallazoImageEventArgs args)
		{
			// Existing markers are resized to the new image before Draw unregisters them and
			// builds fresh ones.
			Size img_size = new Size(args.Image.Width, args.Image.Height);
			foreach (RallazoUCImage_Area area in m_tool_pixels.Values)
			{
				area.Init(img_size);
			}
			Draw();
		}

		public void OnMouseMove(Point pt, MouseEventArgs e)
		{
			if (!this.IsInitialized || Display.CurrentImage?.Width == 0)
				return;

			//convert to sci: pt is already row-flipped by the caller, so only Draw's shift by one
			//is undone on both axes.
			int di_x = (int)Math.Floor(pt.X) + 1;
			int di_y = (int)Math.Floor(pt.Y) + 1;
			// Example: pt (9.7, 94.2) becomes (10, 95), the result pixel that Draw placed at
			// display x 9. The first match sets this control's DataContext to the pixel and the
			// sigma label's DataContext to its level; a miss leaves both unchanged.
			foreach (int key in m_level_map.Keys)
			{
				ImageSigmaResults info = m_level_map[key];
				foreach (PixelSigmaResult p in info.Pixels)
				{
					if (p.X == di_x && p.Y == di_y)
					{
						this.DataContext = p;
						label_sigma_level.DataContext = info;
						return;
					}
				}
			}
		}

		#endregion

		/// <summary>
		/// Called when the Show button is clicked
		/// </summary>
		private void Draw()
		{
			// Old markers go first, so a changed level or size leaves nothing stale; a non-integer
			// sigma box then leaves the overlay empty.
			ResetUiPixels();


			int requested_sigma;
			if (!Int32.TryParse(this.textbox_sigma_level.Text, out requested_sigma))
				return;

			// An unreadable marker size falls back to 3 pixels.
			int display_size;
			if (!Int32.TryParse(this.textbox_display_size.Text, out display_size))
				display_size = 3;

			bool display_exact_sigma = this.checkbox_level_only.IsChecked.Value;

			if (Display.CurrentImage == null)
				return;

			Size img_size = new Size(Display.CurrentImage.Width, Display.CurrentImage.Height);

			// With the level-only box checked, only levels equal to the requested one are drawn;
			// otherwise every level at or above it is drawn.
			foreach (int key in m_level_map.Keys)
			{
				if (display_exact_sigma)
				{
					if (m_level_map[key].SigmaLevel != requested_sigma)
						continue;
				}
				else
				{
					if (m_level_map[key].SigmaLevel < requested_sigma)
						continue;
				}


				foreach (PixelSigmaResult pixel in m_level_map[key].Pixels)
				{
					// Example with an image 100 rows high: result pixel (10, 5) becomes x 9, y 4,
					// then the row is flipped to 100 - 4 - 1 = 95.
					int disp_y = pixel.Y - 1;
					int disp_x = pixel.X - 1;
					disp_y = Display.CurrentImage.Height - disp_y - 1;
					Brush brush = Brushes.Blue;
					// Pixels of the requested level are yellow, and those of higher levels are
					// light coral.
					if (m_level_map[key].SigmaLevel == requested_sigma)
					{
						brush = Brushes.Yellow;
					}
					else
					{
						brush = Brushes.LightCoral;
					}

					AddOrderSight(new Point(disp_x, disp_y), brush, display_size);
				}


			}
		}



		private void ResetUiPixels()
		{
			foreach (Point p in m_tool_pixels.Keys)
			{
				Display.UnregisterTool(p.ToString());
			}
			m_tool_pixels.Clear();
		}

		/// <summary>
		/// Puts a square of side size whose corner is moved toward lower coordinates by (size - 1)
		/// / 2; size 3 at (9, 95) covers x 8..10 and y 94..96, while size 4 still moves by 1 and so
		/// reaches one pixel further on the high side. A position already present keeps its first
		/// marker and brush and is only shown again.
		/// </summary>
		private void AddOrderSight(Point position, Brush brush, int size)
		{
			if (!m_tool_pixels.ContainsKey(position))
			{
				int size_div_2 = (size - 1) / 2;
				RallazoUCImage_Area uca = new RallazoUCImage_Area(brush, true);
				uca.WinRect.Opacity = 0.5;
				uca.SetSelectedArea(position.X - size_div_2, position.Y - size_div_2, size, size, false);
				m_tool_pixels.Add(position, uca);

				Display.RegisterImageTool(m_tool_pixels[position], position.ToString());
			}
			m_tool_pixels[position].Show();
		}


		/// <summary>
		/// Only shows or hides the existing markers; Draw shows each marker it adds, whatever this
		/// box holds.
		/// </summary>
		private void checkbox_display_Checked(object sender, RoutedEventArgs e)
		{
			foreach (RallazoUCImage_Area area in m_tool_pixels.Values)
			{
				area.Show();
			}
		}

		private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
		{
			foreach (RallazoUCImage_Area area in m_tool_pixels.Values)
			{
				area.Hide();
			}
		}

		public MenuItem GetMenuItem()
		{
			return m_menu_item;
		}

		public ButtonBase GetMenuButton()
		{
			return m_menu_button;
		}

		private void Button_show_Click(object sender, RoutedEventArgs e)
		{
			Draw();
		}



	}
}
