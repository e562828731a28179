/*
 * Overlays square markers on the linked image display for a flat list of found pixels, which
 * SetDataContext supplies. Draw removes the previous markers and requires an integer in the sigma
 * box. It then walks the list in order, flips each pixel's row and registers a light coral marker,
 * stopping once an optional count limit is used up. Pointer moves pick the pixel under the cursor
 * as the data context of the panel, and the find button passes that pixel on through the
 * DisplayPixel event. Link, Unlink and activation attach the tool to a display and show or hide
 * it.
 */
using MilaVio.Algorithms.CMOS.Method2;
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
	public partial class UCWT_CmosCorrections2 : UserControl, IRallazoWorkingTools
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
		/// One marker per display position, registered with the display under the key's ToString()
		/// so it can be removed by that name.
		/// </summary>
		Dictionary<Point, RallazoUCImage_Area> m_tool_pixels = new Dictionary<Point, RallazoUCImage_Area>();
		/// <summary>
		/// Found pixels from SetDataContext, read in list order by Draw and OnMouseMove.
		/// </summary>
		private List<PixelSigmaResult> m_pixelsFound = new List<PixelSigmaResult>();
		private RallazoImageProcess m_source_image = new RallazoImageProcess();
		#endregion

		#region .ctor

		public UCWT_CmosCorrections2()
		{
			m_menu_item = new MenuItem() { Header = GetToolName(), IsCheckable = true };
			m_menu_button = new ToggleButton() { Content = GetToolName() };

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
			return UCWT_CmosCorrections2.ToolName;
		}

		public static string ToolName
		{
			get { return "FreePixels"; }
		}

		public void SetDataContext(object data)
		{
			// A value of any other type, null included, leaves an empty list, so nothing is drawn
			// or picked.
			m_pixelsFound = data as List<PixelSigmaResult>;
			if (m_pixelsFound == null)
				m_pixelsFound = new List<PixelSigmaResult>();
		}

		public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
		{
			WorkingArea = p_WorkingArea;
			Display = p_inDisplay;
			p_inDisplay.RegisterWorkingTool(this, true);
			Display.ImageChanged += m_eh_image;
			// Markers from an earlier Draw are registered on the newly linked display again.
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
			// Removing before adding leaves exactly one subscription, even after Link or a
			// repeated activation.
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


			//convert to sci
			int di_x = (int)Math.Floor(pt.X);
			// Coordinates are used without any shift: pt (9.7, 95.2) matches a pixel stored as (9,
			// 95). The first match becomes this control's DataContext, which the find button reads
			// later.
			int di_y = (int)Math.Floor(pt.Y);
			foreach (PixelSigmaResult p in m_pixelsFound)
			{
				if (p.X == di_x && p.Y == di_y)
				{
					this.DataContext = p;
					break;
				}
			}
		}

		#endregion

		/// <summary>
		/// Called when the Show button is clicked
		/// </summary>
		private void Draw()
		{
			ResetUiPixels();


			int requested_sigma;
			// Drawing requires an integer here, though the level plays no part in which pixels are
			// drawn below.
			if (!Int32.TryParse(this.textbox_sigma_level.Text, out requested_sigma))
				return;

			int display_size;
			if (!Int32.TryParse(this.textbox_display_size.Text, out display_size))
				display_size = 3;

			bool display_exact_sigma = this.checkbox_level_only.IsChecked.Value;

			if (Display.CurrentImage == null)
				return;

			Size img_size = new Size(Display.CurrentImage.Width, Display.CurrentImage.Height);


			// The default of -1 means no limit, because the counter goes -2, -3 and never hits
			// zero. A limit of 5 stops right after the fifth marker, and a typed 0 or negative
			// value also draws every pixel.
			int count_limit = -1;
			int tryLimit;
			if (Int32.TryParse(this.textbox_count_limit.Text, out tryLimit))
			{
				count_limit = tryLimit;
			}


			foreach (PixelSigmaResult pixel in m_pixelsFound)
			{
				// Coordinates are kept as stored and only the row is flipped: with 100 rows, pixel
				// (10, 5) is drawn at (10, 94).
				int disp_y = pixel.Y;
				int disp_x = pixel.X;
				disp_y = Display.CurrentImage.Height - disp_y - 1;
				Brush brush = Brushes.LightCoral;

				AddOrderSight(new Point(disp_x, disp_y), brush, display_size);

				count_limit--;
				if (count_limit == 0)
					return;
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
		/// The square's corner moves toward lower coordinates by (size - 1) / 2, so the default
		/// size 3 centres it on the pixel. A repeated position keeps its first marker and is only
		/// shown again.
		/// </summary>
		private void AddOrderSight(Point position, Brush brush, int size)
		{
			if (!m_tool_pixels.ContainsKey(position))
			{
				int size_div_2 = (size - 1) / 2;
				RallazoUCImage_Area uca = new RallazoUCImage_Area(brush, true);
				uca.WinRect.Opacity = 0.7;
				uca.SetSelectedArea(position.X - size_div_2, position.Y - size_div_2, size, size, false);
				m_tool_pixels.Add(position, uca);

				Display.RegisterImageTool(m_tool_pixels[position], position.ToString());
			}
			m_tool_pixels[position].Show();
		}


		/// <summary>
		/// Only shows or hides the existing markers; Draw shows each marker it adds regardless of
		/// this box.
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

		/// <summary>
		/// Raised by the find button with the pixel last picked by OnMouseMove; the sender is the
		/// button.
		/// </summary>
		public event EventHandler<PixelSigmaResult> DisplayPixel;

		private void button_find_Click(object sender, RoutedEventArgs e)
		{
			// Nothing is raised until a pointer move has set a PixelSigmaResult as DataContext.
			PixelSigmaResult psr = DataContext as PixelSigmaResult;
			if (psr != null)
			{
				DisplayPixel?.Invoke(sender, psr);
			}
		}




	}
}
