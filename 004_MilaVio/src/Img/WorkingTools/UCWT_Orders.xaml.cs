/*
 * Shows and edits the echelle order detection of an observation as overlays on an image display.
 * SetDataContext takes a duplicate of the observation's eShel process, and all parameter edits,
 * renumbering and detection runs act on that duplicate. Link registers the overlay tools with a
 * display and subscribes to its ImageChanged event. Draw then turns ResultsOrdersDetection into
 * curves, labels, detected-point pixels and an optional profile plot. Parameter edits,
 * reference-order changes and detection runs all end in Draw, and button_validate_Click raises
 * DataUpdated so other code can pick up the edited parameters.
 */
using FITS;
using MilaVio.Common.Units;
using MilaVio.Img.GraphicalInterface;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.OrdersDetection;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MilaVio.Img.WorkingTools
{
	public partial class UCWT_Orders : UserControl, IRallazoWorkingTools
	{
		#region RequestMouseMoveEvent functions interface

		public bool RequestMouseMoveEvent
		{
			get
			{
				return false;
			}
		}

		public void OnMouseMove(Point pt, MouseEventArgs e)
		{
		}

		#endregion RequestMouseMoveEvent functions interface

		#region Event data update

		public event EventHandler DataUpdated;
		#endregion Event data update

		#region Image Load Request
		public event RallazoImageClassEventHandler RequestImageLoad;
		#endregion

		#region Private Fields

		/// <summary>
		/// Held as one delegate instance so that the same handler can be added and removed from
		/// Display.ImageChanged in Link, Unlink, OnActivated and OnDesactivated.
		/// </summary>
		private RallazoImageEventHandler m_eventHandlerImage;

		private RallazoAreaInt WorkingArea { get; set; }

		private UserControl_DisplayImage Display { get; set; }

		/// <summary>
		/// The point and polynomial checkboxes are collapsed in the constructor, so by default
		/// curves are drawn and detected points are not.
		/// </summary>
		private bool ShowDetectedPoints { get; set; }
		private bool ShowPolynomialCurves { get; set; } = true;
		private bool ShowOrdersProfil { get; set; }

		/// <summary>
		/// Overlay tools keyed by name. Order curves use the order number plus "OrderL" or
		/// "OrderR", and labels use the order number plus "OrderT". Draw relies on this layout to
		/// parse the order back out of a key.
		/// </summary>
		private Dictionary<string, RallazoUCImage_Text> m_dicToolText = new Dictionary<string, RallazoUCImage_Text>();
		private Dictionary<string, RallazoUCImage_Sight> m_dicToolLine = new Dictionary<string, RallazoUCImage_Sight>();
		private Dictionary<string, RallazoUCImage_Geometry> m_dicToolOrder = new Dictionary<string, RallazoUCImage_Geometry>();

		/// <summary>
		/// Blue path that Draw fills with the orders profile when ShowOrdersProfil is set.
		/// </summary>
		private RallazoUCImage_Geometry
			m_toolOrderProfil = new RallazoUCImage_Geometry(Brushes.Blue, 1.0);

		/// <summary>
		/// Bitmap overlay that holds the detected-point pixels. Draw gives it a new bitmap on every
		/// call.
		/// </summary>
		private RallazoUCImage_Image m_toolImage = new RallazoUCImage_Image(new TransformGroup());

		private RallazoImageProcess m_imgSrc = new RallazoImageProcess();


		private MenuItem m_menuItem;
		private ToggleButton m_menuButton;
		public RallazoObservation Observation { get; set; }
		public ObsProcess_eShel ProcessEshel { get; set; }
		/// <summary>
		/// The setter writes only when detection parameters already exist in ProcessEshel.
		/// Otherwise the assignment is silently ignored.
		/// </summary>
		public ProcessStepParams_OrdersDetectionAuto ParamsOrdersDetection
		{
			get
			{
				return ProcessEshel?.ParamsEshel?.Orders?.Detection;
			}
			set
			{
				if (ParamsOrdersDetection != null)
				{
					ProcessEshel.ParamsEshel.Orders.Detection = value;
				}
			}
		}
		public ProcessResults_Echelle ResultsEshel
		{
			get
			{
				return ProcessEshel?.Results as ProcessResults_Echelle;
			}
		}
		public ProcessStepResults_Orders ResultsOrdersDetection
		{
			get
			{
				return ResultsEshel?.Orders;
			}
		}


		#endregion Private fields

		/// <summary>
		/// Menu item and toggle button are built before InitializeComponent, and both carry the
		/// localized tool name.
		/// </summary>
		public UCWT_Orders()
		{
			m_menuItem = new MenuItem() { Header = GetToolName(), IsCheckable = true };
			m_menuButton = new ToggleButton() { Content = GetToolName() };
			m_eventHandlerImage = new RallazoImageEventHandler(this.OnImageChanged);

			InitializeComponent();

			LoadStrings();


			// The tool starts hidden and only becomes visible through OnActivated.
			Visibility = Visibility.Collapsed;

			// Hide unimplemented data
			checkbox_showPoints.Visibility = Visibility.Collapsed;
			checkbox_showPoly.Visibility = Visibility.Collapsed;


			// Initialize Orders detection parameters
			uc_parameters.ParamsChanged += OnParametersChanged;
			uc_parameters.SetTextBrush(Brushes.WhiteSmoke, Brushes.Aquamarine);

			// Basket combobox
			List<ERallazoImageClass> baskets = new List<ERallazoImageClass>(3)
			{
				new ERallazoImageClass(EnumRallazoImageClass.Calibration),
				new ERallazoImageClass(EnumRallazoImageClass.Object),
				new ERallazoImageClass(EnumRallazoImageClass.Flat)
			};
			// Each basket item keeps its ERallazoImageClass in DataContext, which
			// combobox_basket_SelectionChanged reads back to request an image load.
			combobox_basket.Items.Clear();
			foreach (var basket in baskets)
			{
				combobox_basket.Items.Add(new ComboBoxItem() { Content = ERallazoImageClass.GetUIName(basket.Value), DataContext = basket });
			}

			// Selecting index 0 can raise SelectionChanged, but that handler does nothing until
			// the control reports IsInitialized.
			combobox_basket.SelectedIndex = 0;
		}

		private void LoadStrings()
		{
			label_auto_detect.Content = RallazoStrings.UCWT_OrdersDetection_AutoDetect;
			label_display.Content = RallazoStrings.UCWT_Polarimetry_display;
			button_validate.Content = RallazoStrings.UCWT_Polarimetry_validate;
			label_reference_order.Content = RallazoStrings.UcCalibXeShelTool_ReferenceOrder;
			button_process.Content = RallazoStrings.UCWT_Tilt_buttonDetect;
			checkbox_showPoints.Content = RallazoStrings.UCWT_OrdersDetection_ShowPoints;
			checkbox_showPoly.Content = RallazoStrings.UCWT_OrdersDetection_ShowPolyCurve;
			label_showOrdersProfil.Content = RallazoStrings.UCWT_OrdersDetection_ShowOrdersProfiles;
			

		}

		public bool UseToggleButton()
		{
			return true;
		}

		public string GetToolName()
		{
			return ToolName;
		}

		public static string ToolName
		{
			get
			{
				return RallazoStrings.UCWT_OrdersDetection_ToolName;
			}
		}

		/// <summary>
		/// Returns early, leaving the UI untouched, when the process is not eShel or when it has no
		/// orders or detection parameters.
		/// </summary>
		public void SetDataContext(object data)
		{
			Observation = data as RallazoObservation;
			if (!(Observation.Process is ObsProcess_eShel process_eShel))
			{
				return;
			}
			// Later edits and detection runs act on this duplicate instead of on
			// Observation.Process.
			this.ProcessEshel = process_eShel.Duplicate(true, true) as ObsProcess_eShel;
			if (this.ProcessEshel.ParamsEshel.Orders == null)
			{
				return;
			}
			if (ParamsOrdersDetection == null)
			{
				return;
			}
			m_imgSrc = ProcessEshel.Results.Master_Flat;
			uc_parameters.SetSource(this.ParamsOrdersDetection);
			// Parameters are loaded into uc_parameters first, but the text box, button and image
			// request need the control to be initialized.
			if (!this.IsInitialized)
			{
				return;
			}
			// Setting the text fires Textbox_order_identification_TextChanged, which does nothing
			// here because the text equals the current reference order.
			textbox_order_reference.Text = this.ParamsOrdersDetection.OrderReference.Order.ToString();
			this.button_validate.Background = Brushes.Transparent;
			this.UpdatePhysicalOrderParametersFromObs();
			// Called with null args to re-request the image of the selected basket for the new
			// data.
			this.combobox_basket_SelectionChanged(this, null);
		}

		

		void UpdatePhysicalOrderParametersFromObs()
		{
			
		}

		/// <summary>
		/// Any tools already held in the dictionaries are registered too, so tools created by an
		/// earlier Draw carry over when the control is linked to a display again.
		/// </summary>
		public void Link(RallazoAreaInt p_WorkingArea, UserControl_DisplayImage p_inDisplay)
		{
			WorkingArea = p_WorkingArea;
			Display = p_inDisplay;
			p_inDisplay.RegisterWorkingTool(this, true);
			Display.ImageChanged += m_eventHandlerImage;
			foreach (string s in m_dicToolLine.Keys)
			{
				Display.RegisterImageTool(m_dicToolLine[s], s);
			}
			foreach (string s in m_dicToolText.Keys)
			{
				Display.RegisterImageTool(m_dicToolText[s], s);
			}
			foreach (string s in m_dicToolOrder.Keys)
			{
				Display.RegisterImageTool(m_dicToolOrder[s], s);
			}
			Display.RegisterImageTool(m_toolOrderProfil, "toolOrderProfil");
			Display.RegisterImageTool(m_toolImage, "toolImageCurve");
		}

		public void Unlink(UserControl_DisplayImage p_inDisplay)
		{
			p_inDisplay.UnregisterTool(this);
			Display.ImageChanged -= m_eventHandlerImage;
			foreach (string s in m_dicToolLine.Keys)
			{
				Display.UnregisterTool(s);
			}
			foreach (string s in m_dicToolText.Keys)
			{
				Display.UnregisterTool(s);
			}
			foreach (string s in m_dicToolOrder.Keys)
			{
				Display.UnregisterTool(s);
			}
			Display.UnregisterTool("toolOrderProfil");
			Display.UnregisterTool("toolAngle");
			Display.UnregisterTool("toolImageCurve");
		}

		public void OnWorkingAreaChanged(object sender, EventArgs args)
		{
		}

		public void OnActivated(object sender, RoutedEventArgs args)
		{
			// Link already subscribes this handler. It is removed first so that only one
			// subscription exists.
			Display.ImageChanged -= m_eventHandlerImage;
			Display.ImageChanged += m_eventHandlerImage;
			Visibility = Visibility.Visible;
			m_menuButton.IsChecked = m_menuItem.IsChecked = Visibility == Visibility.Visible;
		}

		/// <summary>
		/// Unsubscribing stops image changes from triggering Draw while the tool is hidden.
		/// </summary>
		public void OnDesactivated(object sender, RoutedEventArgs args)
		{
			Visibility = Visibility.Collapsed;
			Display.ImageChanged -= m_eventHandlerImage;
			m_menuButton.IsChecked = m_menuItem.IsChecked = Visibility == Visibility.Visible;
		}

		/// <summary>
		/// Every overlay is re-initialized to the new image size before Draw rebuilds its content.
		/// </summary>
		public void OnImageChanged(object sender, RallazoImageEventArgs args)
		{
			System.Windows.Size size = new System.Windows.Size(args.Image.Width, args.Image.Height);
			foreach (var curve in m_dicToolLine.Values)
			{
				curve.Init(size);
			}
			foreach (var arg in m_dicToolText.Values)
			{
				arg.Init(size);
			}
			foreach (var arg in m_dicToolOrder.Values)
			{
				arg.Init(size);
			}
			m_toolOrderProfil.Init(size);
			m_toolImage.Init(size);
			Draw();
		}

		/// <summary>
		/// Rebuilds all overlays from the current results. Nothing is drawn until results exist and
		/// the display holds an image with a nonzero width.
		/// </summary>
		private void Draw()
		{
			if (ResultsOrdersDetection == null || Display.CurrentImage.Width == 0)
			{
				return;
			}
			// Orders profil
			if (ShowOrdersProfil)
			{
				RallazoImageProcess imgOrdre = new RallazoImageProcess();

				// The profile file is the ordersDetection output for the Flat1 basket, looked up
				// through Observation.Process rather than the duplicate.
				string filename = Observation.Process.GetFilename(BasketId.Flat1, ERallazoProcessStep.ordersDetection, -1, -1);
				imgOrdre.Load(filename, true);
				if (imgOrdre.DATA.Length != 0)
				{
					double threshold = 0;
					// The THRESHOR header value is drawn as a vertical line. It defaults to 0 when
					// the key is absent.
					if (imgOrdre.m_header.GetKey("THRESHOR", out FitsKey key))
					{
						threshold = key.KEYVAL_DOUBLE;
					}
					PolyBezierSegment segment = new PolyBezierSegment();
					int width = Display.CurrentImage.Width;
					int width_2 = width / 2;
					// The min and max over all samples set the horizontal scale of the profile.
					double max = imgOrdre.DATA[0];
					double min = max;
					foreach (double data in imgOrdre.DATA)
					{
						if (max < data)
						{
							max = data;
						}
						if (min > data)
						{
							min = data;
						}
					}
					double range = max - min;
					// Maps a profile value to x starting from the image's middle. For example, a
					// width of 2000 and values from 0 to 500 give mult = 1000 / 500 * 100 = 200,
					// so a value of 5 lands at 1000 + 1000 = 2000. Math.Min caps x at the image
					// width.
					double mult = width_2 / range * 100;
					for (int i = 0; i < imgOrdre.Width; i++)
					{
						double value = imgOrdre.DATA[i] - min;
						double x = Math.Min(width_2 + value * mult, width);
						// Sample i is plotted from the bottom row upward, so the profile runs
						// along the image height.
						double y = Display.CurrentImage.Height - i - 1;
						segment.Points.Add(new Point(x, y));
					}
					// These two threshold points are appended to the same Bezier segment, after
					// the last profile point.
					segment.Points.Add(new Point(width_2 + (threshold - min) * mult, 0));
					segment.Points.Add(new Point(width_2 + (threshold - min) * mult, Display.CurrentImage.Height - 1));
					// Render in 1rst part of the screen
					if (segment.Points.Count > 0)
					{
						PathFigure figure = new PathFigure();
						figure.StartPoint = segment.Points[0];
						figure.Segments.Add(segment);

						PathGeometry pathGeometry = new PathGeometry();
						pathGeometry.Figures.Clear();
						pathGeometry.Figures.Add(figure);

						m_toolOrderProfil.SetGeometry(pathGeometry, 1);
					}
					m_toolOrderProfil.Show();
				}
				else
				{
					m_toolOrderProfil.Hide();
				}
			}
			else
			{
				m_toolOrderProfil.Hide();
			}

			System.Windows.Size size = new System.Windows.Size(Display.CurrentImage.Width, Display.CurrentImage.Height);
			// Bgra32 with all bytes zero means fully transparent pixels, so only the pixels
			// written for detected points appear over the image.
			var bit = new WriteableBitmap((int)size.Width, (int)size.Height, RallazoConstants_Units.defaultPPP, RallazoConstants_Units.defaultPPP, PixelFormats.Bgra32, null);
			m_toolImage.BitmapImage = bit;

			// Create the byte array for the contrast image
			int stride = bit.BackBufferStride;
			byte[] dataWriteBitmaps = new byte[(int)(stride * bit.Height) * (bit.Format.BitsPerPixel / 8)];
			// Initialize the array : all color to black
			for (int i = 0; i < dataWriteBitmaps.Length; i++)
			{
				dataWriteBitmaps[i] = 0;
			}


			// Show Detected points
			List<int> ordersLine = new List<int>(ResultsOrdersDetection.Count);
			foreach (int ord in ResultsOrdersDetection.Keys)
			{
				// The reference order stands out with SandyBrown points and a Gold curve. Every
				// other order uses DarkGoldenrod points and a Sienna curve.
				Color color = (ord == ParamsOrdersDetection.OrderReference.Order) ? Brushes.SandyBrown.Color : Brushes.DarkGoldenrod.Color;
				Brush brush = (ord == ParamsOrdersDetection.OrderReference.Order) ? Brushes.Gold : Brushes.Sienna;
				string ord_str = ord.ToString();
				// Plot detected points.
				ProcessStepResults_OrderDetection res = ResultsOrdersDetection[ord];
				// Only orders that get a curve go into ordersLine. Tools for any other order are
				// removed further down.
				if (ShowPolynomialCurves)
				{
					ordersLine.Add(ord);
					AddCurve(size, ord_str + "Order", res, brush, 0.66, 5, 14);
				}

				m_toolImage.Init(size);

				int bitpixels = bit.Format.BitsPerPixel / 8;
				if (ShowDetectedPoints)
				{
					foreach (OrderPoint op in res.OrderPoints)
					{
						// Byte offset of the point in the bitmap. Rows are flipped so that Y
						// counts from the bottom: for example, with a height of 100, a stride of
						// 8000 and a point at (10, 20), idx = 10 * 4 + 79 * 8000.
						int idx = (int)op.X * bitpixels + ((int)bit.Height - (int)op.Y - 1) * stride;
						// Blue
						dataWriteBitmaps[idx++] = color.B;
						// Green
						dataWriteBitmaps[idx++] = color.G;
						// Red
						dataWriteBitmaps[idx++] = color.R;
						// Alpha
						dataWriteBitmaps[idx] = 170;
					}
				}

				//Hide un wanted curves
				List<int> ordersToHide = new List<int>();
				// Orders to drop are collected first and removed in a second loop, because
				// removing entries from a Dictionary while enumerating it throws.
				foreach (string id in m_dicToolOrder.Keys)
				{
					// Strips the six trailing characters "OrderL" or "OrderR", so "12OrderL"
					// yields 12.
					int idt = int.Parse(id.Substring(0, id.Length - 6));
					if (!ordersLine.Contains(idt))
					{
						ordersToHide.Add(idt);
					}
				}
				// This runs inside the per-order loop, so ordersLine holds only the orders handled
				// so far. Tools of later orders are removed here and re-created by AddCurve when
				// their turn comes. Removing a missing key from a dictionary is harmless.
				foreach (int idt in ordersToHide)
				{
					string str = idt.ToString();
					string s = str + "max";
					Display.UnregisterTool(s);
					m_dicToolLine.Remove(s);
					s = str + "OrderL";
					Display.UnregisterTool(s);
					m_dicToolOrder.Remove(s);
					s = str + "OrderR";
					Display.UnregisterTool(s);
					m_dicToolOrder.Remove(s);
					s = str + "OrderT";
					Display.UnregisterTool(s);
					m_dicToolText.Remove(s);
				}
			}
			// Write the byte array to the writablebitmap
			bit.WritePixels(new Int32Rect(0, 0, bit.PixelWidth, bit.PixelHeight), dataWriteBitmaps, stride, 0);
			m_toolImage.Show();
		}

		/// <summary>
		/// Samples the polynomial at each integer x from `from` to `to` inclusive and flips y
		/// against the image height. When `from` is greater than `to`, it returns an empty
		/// geometry.
		/// </summary>
		private PathGeometry GeneratePath(double[] polynomial, int from, int to)
		{
			PathGeometry pathGeometry = new PathGeometry();
			PolyBezierSegment segment = new PolyBezierSegment();
			int height = Display.CurrentImage.Height;
			for (int x = from; x <= to; x++)
			{
				double y = CalibX_auto.polynome(x, polynomial);
				segment.Points.Add(new Point(x, height - y));
			}
			if (segment.Points.Count > 0)
			{
				PathFigure figure = new PathFigure();
				figure.StartPoint = segment.Points[0];
				figure.Segments.Add(segment);
				pathGeometry.Figures.Clear();
				pathGeometry.Figures.Add(figure);
			}
			return pathGeometry;
		}

		/// <summary>
		/// Splits an order's curve into left and right parts, leaving a gap around the image middle
		/// where the order label is drawn.
		/// </summary>
		private void AddCurve(System.Windows.Size size, string id, ProcessStepResults_OrderDetection res, Brush brush, double opacity, int thickness, int font_size)
		{
			// Gap bounds, for example: with a width of 2000, a font size of 14 and a thickness of
			// 5, the left part ends at 981 and the right part starts at 1019, each clipped to MinX
			// and MaxX.
			int middle = Display.CurrentImage.Width / 2;
			PathGeometry leftCurve = GeneratePath(res.Polynomial, res.MinX, Math.Min(res.MaxX, middle - font_size - thickness));
			PathGeometry rightCurve = GeneratePath(res.Polynomial, Math.Max(res.MinX, middle + font_size + thickness), res.MaxX);
			// Draw
			SetUiTool_PathGeometry(id + "L", size, brush, opacity, thickness, leftCurve);
			SetUiTool_PathGeometry(id + "R", size, brush, opacity, thickness, rightCurve);

			SetUiTool_Text(id + "T", res.VerticalPosition, size, brush, opacity, font_size, res.Order.ToString());
		}

		/// <summary>
		/// Creates and registers the tool on first use of an id. Later calls reuse it and update
		/// its brush, opacity and geometry.
		/// </summary>
		private void SetUiTool_PathGeometry(string id, System.Windows.Size size, Brush brush, double opacity, int thickness, PathGeometry path)
		{
			if (!m_dicToolOrder.ContainsKey(id))
			{
				m_dicToolOrder.Add(id, new RallazoUCImage_Geometry(brush, opacity));
				Display.RegisterImageTool(m_dicToolOrder[id], id);
			}
			m_dicToolOrder[id].Init(size);
			m_dicToolOrder[id].Brush = brush;
			m_dicToolOrder[id].Opacity = opacity;
			m_dicToolOrder[id].SetGeometry(path, thickness);
			m_dicToolOrder[id].Show();
		}

		private void SetUiTool_Text(string id, PointD position, System.Windows.Size size, Brush brush, double opacity, int font_size, string text)
		{
			if (!m_dicToolText.ContainsKey(id))
			{
				var uiTxt = new RallazoUCImage_Text(brush, 1.0);
				m_dicToolText.Add(id, uiTxt);
				Display.RegisterImageTool(m_dicToolText[id], id);
			}
			// Moves the label left by font_size + 1 from the order's vertical position.
			PointD pos = new PointD(position.X - (font_size + 1), position.Y);
			m_dicToolText[id].Init(size);
			m_dicToolText[id].SetText(pos, text, font_size, -(font_size + 1), false);
			m_dicToolText[id].Show();
		}

		/// <summary>
		/// Marks the parameters as not yet validated by colouring the validate button. It then
		/// renumbers the results to match the reference order typed in the text box, syncs the
		/// reference position with the results, and redraws.
		/// </summary>
		private void OnParametersChanged(object sender, EventArgs e)
		{
			button_validate.Background = Brushes.LightCoral;
			ParamsOrdersDetection = uc_parameters.GetParameters();
			// If the text box does not hold an integer, nothing is renumbered or redrawn.
			if (!int.TryParse(textbox_order_reference.Text, out int order))
			{
				return;
			}
			// Update orders.
			if (ParamsOrdersDetection.OrderReference.Order != order)
			{
				// Shifts every order number by the same amount. For example, a reference of 10
				// with 12 typed gives shift 2, so 10 becomes 12 and 11 becomes 13.
				int shift = order - ParamsOrdersDetection.OrderReference.Order;
				ParamsOrdersDetection.OrderReference.Order = order;
				ProcessStepResults_Orders orders = new ProcessStepResults_Orders();
				foreach (int val in ResultsEshel.Orders.Keys)
				{
					int _order = val + shift;
					orders[_order] = ResultsEshel.Orders[val];
					orders[_order].Order = _order;
				}
				ResultsEshel.Orders = orders;
			}
			// Update reference order y position.
			if (ResultsEshel.Orders.ContainsKey(order) && ParamsOrdersDetection.OrderReference.PositionY != (int)ResultsEshel.Orders[order].VerticalPosition_Y)
			{
				// When the reference position no longer matches the typed order, this finds the
				// order whose Y equals the reference PositionY and shifts all numbers so that
				// order takes the typed number. Shift stays 0 when no order matches.
				int shift = 0;
				foreach (int val in ResultsEshel.Orders.Keys)
				{
					if (ParamsOrdersDetection.OrderReference.PositionY == (int)ResultsEshel.Orders[val].VerticalPosition_Y)
					{
						shift = order - val;
						break;
					}
				}
				if (shift != 0)
				{
					ProcessStepResults_Orders orders = new ProcessStepResults_Orders();
					foreach (int val in ResultsEshel.Orders.Keys)
					{
						int _order = val + shift;
						orders[_order] = ResultsEshel.Orders[val];
						orders[_order].Order = _order;
					}
					ResultsEshel.Orders = orders;
				}
			}
			// Update Y position in parameters from Y position in results.
			if (ResultsOrdersDetection.ContainsKey(ParamsOrdersDetection.OrderReference.Order))
			{
				// Copies the reference order's detected X and Y into the parameters, so the
				// parameters always point at the reference order's current position.
				ParamsOrdersDetection.OrderReference.PositionX = (int)ResultsOrdersDetection[ParamsOrdersDetection.OrderReference.Order].VerticalPosition_X;
				ParamsOrdersDetection.OrderReference.PositionY = (int)ResultsOrdersDetection[ParamsOrdersDetection.OrderReference.Order].VerticalPosition_Y;
			}
			Draw();
		}

		/// <summary>
		/// Stores the edited parameters in ProcessEshel and notifies DataUpdated listeners. The
		/// transparent background marks them as validated.
		/// </summary>
		private void button_validate_Click(object sender, RoutedEventArgs e)
		{
			ProcessEshel.ParamsEshel.Orders.Detection = ParamsOrdersDetection;
			if (DataUpdated != null)
			{
				DataUpdated(this, new EventArgs());
			}
			this.button_validate.Background = Brushes.Transparent;
		}

		/// <summary>
		/// The display checkbox only shows or hides the existing overlays. Nothing is rebuilt.
		/// </summary>
		private void checkbox_display_Checked(object sender, RoutedEventArgs e)
		{
			foreach (var curve in m_dicToolLine.Values)
			{
				curve.Show();
			}
			foreach (var item in m_dicToolText.Values)
			{
				item.Show();
			}
			foreach (var item in m_dicToolOrder.Values)
			{
				item.Show();
			}
			m_toolImage.Show();
		}

		private void checkbox_display_Unchecked(object sender, RoutedEventArgs e)
		{
			foreach (var curve in m_dicToolLine.Values)
			{
				curve.Hide();
			}
			foreach (var item in m_dicToolText.Values)
			{
				item.Hide();
			}
			foreach (var item in m_dicToolOrder.Values)
			{
				item.Hide();
			}
			m_toolImage.Hide();
		}

		public MenuItem GetMenuItem()
		{
			return m_menuItem;
		}

		public ButtonBase GetMenuButton()
		{
			return m_menuButton;
		}

		/// <summary>
		/// Runs the orders detection step on the flat basket of the duplicated process with the
		/// current parameters, keeping obsolete files, then redraws from the new results.
		/// </summary>
		private void button_process_Click(object sender, RoutedEventArgs e)
		{
			if (ProcessEshel == null)
			{
				return;
			}
			m_imgSrc = ProcessEshel.Results.Master_Flat;
			ProcessExecContext context = ProcessExecContext.GetContext(ERallazoProcessStep.ordersDetection, EnumRallazoImageClass.Flat, -1);
			context.DeleteProcessObsoletesFiles = false;
			ProcessEshel.ParamsEshel.Orders.Detection = ParamsOrdersDetection;
			ProcessEshel.ProcessStep(context);
			UpdatePhysicalOrderParametersFromObs();
			Draw();
		}

		private void checkbox_showPoints_Click(object sender, RoutedEventArgs e)
		{
			ShowDetectedPoints = checkbox_showPoints.IsChecked.Value;
			Draw();
		}

		private void checkbox_showPoly_Click(object sender, RoutedEventArgs e)
		{
			ShowPolynomialCurves = checkbox_showPoly.IsChecked.Value;
			Draw();
		}

		private void textbox_int_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			// Rejects any typed text that is not an integer. A lone "-" fails to parse, so a minus
			// sign cannot be typed.
			e.Handled = !int.TryParse(e.Text, out int resInt);
		}

		/// <summary>
		/// Moves the reference position to the order numbered one lower and relies on
		/// OnParametersChanged to renumber by position. This works provided the parameters read
		/// back from uc_parameters carry this position.
		/// </summary>
		private void Button_order_reference_up_Click(object sender, RoutedEventArgs e)
		{
			int min = int.MaxValue;
			int max = -1;
			// With no detected orders, min stays int.MaxValue, so the branch below never runs.
			foreach (int key in ResultsOrdersDetection.Keys)
			{
				if (min > key)
					min = key;
				if (max < key)
					max = key;
			}
			// The lookups below need order Order - 1 to be present in the results. The enabled
			// states of the buttons are checked against the reference order before any
			// renumbering.
			if (ParamsOrdersDetection.OrderReference.Order > min)
			{
				ParamsOrdersDetection.OrderReference.PositionX = (int)ResultsOrdersDetection[ParamsOrdersDetection.OrderReference.Order - 1].VerticalPosition_X;
				ParamsOrdersDetection.OrderReference.PositionY = (int)ResultsOrdersDetection[ParamsOrdersDetection.OrderReference.Order - 1].VerticalPosition_Y;
				if (ParamsOrdersDetection.OrderReference.Order < (max - 1))
				{
					button_order_reference_down.IsEnabled = true;
				}
				if (ParamsOrdersDetection.OrderReference.Order <= (min - 1))
				{
					button_order_reference_up.IsEnabled = false;
				}
				OnParametersChanged(sender, e);
			}
		}

		/// <summary>
		/// Same as the up button, but with the order numbered one higher, bounded by the highest
		/// detected order.
		/// </summary>
		private void Button_order_reference_down_Click(object sender, RoutedEventArgs e)
		{
			int min = int.MaxValue;
			int max = -1;
			foreach (int key in ResultsOrdersDetection.Keys)
			{
				if (min > key)
					min = key;
				if (max < key)
					max = key;
			}
			if (ParamsOrdersDetection.OrderReference.Order < max)
			{
				ParamsOrdersDetection.OrderReference.PositionX = (int)ResultsOrdersDetection[ParamsOrdersDetection.OrderReference.Order + 1].VerticalPosition_X;
				ParamsOrdersDetection.OrderReference.PositionY = (int)ResultsOrdersDetection[ParamsOrdersDetection.OrderReference.Order + 1].VerticalPosition_Y;
				if (ParamsOrdersDetection.OrderReference.Order > (min + 1))
				{
					button_order_reference_up.IsEnabled = true;
				}
				if (ParamsOrdersDetection.OrderReference.Order >= (max + 1))
				{
					button_order_reference_down.IsEnabled = false;
				}
				OnParametersChanged(sender, e);
			}
		}

		private void Checkbox_showOrdersProfil_Click(object sender, RoutedEventArgs e)
		{
			ShowOrdersProfil = checkbox_showOrdersProfil.IsChecked.Value ? true : false;
			Draw();
		}

		/// <summary>
		/// Only a parsed value that differs from the current reference order triggers renumbering,
		/// so text set from the parameters themselves causes no changes.
		/// </summary>
		private void Textbox_order_identification_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (ParamsOrdersDetection == null)
			{
				return;
			}
			if (int.TryParse(textbox_order_reference.Text, out int order) && order != ParamsOrdersDetection.OrderReference.Order)
			{
				OnParametersChanged(sender, e);
			}
		}

		/// <summary>
		/// Asks the host, through RequestImageLoad, to load an image of the selected class. Nothing
		/// happens until the control is initialized and an item is selected.
		/// </summary>
		private void combobox_basket_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (!this.IsInitialized)
				return;

			ComboBoxItem cbItem = combobox_basket.SelectedItem as ComboBoxItem;
			if (cbItem == null)
				return;

			if (RequestImageLoad != null)
			{
				RequestImageLoad(this, new RallazoImageClassEventArgs(((ERallazoImageClass)cbItem.DataContext).Value));
			}
		}
	}
}
