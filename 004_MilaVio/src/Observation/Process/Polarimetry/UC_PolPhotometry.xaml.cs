/*
 * Shows one item per pre-processed basket of the observation held in DataContext. It lets the user
 * run spot photometry on a basket or image, or open an image in the shared 2D workspace. A compute
 * request disables every item's buttons and starts the observation's process. The work then runs
 * on a BackgroundWorker, and the UI-thread handler copies the new spot intensities back into the
 * items and saves the observation. The file also defines SpotsIntensity, a two-spot ADU pair with
 * XML read and write, and PolarimetryResult, which holds rate, theta and Stokes parameters.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Globalization;
using System.Collections.Generic;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using System.Windows.Markup;

namespace MilaVio.Observation.Process.Polarimetry
{
	public partial class UC_PolPhotometry : UserControl
	{
		/// <summary>
		/// Host frame into which button_edit_Click places the 2D image workspace;
		/// uc_imageindex_IndexChanged also reads its content.
		/// </summary>
		public UserControl_FreeDesk ClientFrame { get; set; }

		//
		private ObsProcess_Polarimetry m_process = null;


		//
		private RallazoObservation OBSERVATION { get { return DataContext as RallazoObservation; } }
		//
		private ProcessParams_Polarimetry POLARIMETRY_PARAMS { get { if (OBSERVATION != null) { return OBSERVATION.ProcessParams as ProcessParams_Polarimetry; } return null; } }
		/// <summary>
		/// Each accessor in this chain gives null as soon as DataContext is not an observation or
		/// its params are not polarimetry params.
		/// </summary>
		private ProcessStepParams_Photometry PHOTOMETRY_PARAMS { get { if (POLARIMETRY_PARAMS != null) { return POLARIMETRY_PARAMS.PHOTOMETRY; } return null; } }

		// observation accessibility
		AccessEventHandler m_ehObsAccess;

		//
		public UC_PolPhotometry()
		{
			// acces event
			m_ehObsAccess = OnObservationAccessibilityChanged;
			InitializeComponent();

			LoadStrings();
		}

		private void UserControl_Initialized(object sender, EventArgs e)
		{
		}

		void LoadStrings()
		{
		}

		public override string ToString()
		{
			return RallazoStrings.UC_Process_HeaderPhotometry;
		}

		//
		private UC_PolPhotometryBasket SELECTED_UC { get { return listbox_main.SelectedItem as UC_PolPhotometryBasket; } }
		private RallazoBasket SELECTED_BASKET { get { if (SELECTED_UC != null) { return SELECTED_UC.BASKET; } return null; } }

	
		public void SetDataContext(RallazoObservation observation)
		{
			// Unhooks the previous observation before DataContext is replaced, so only the current
			// observation's accessibility drives the buttons.
			if (OBSERVATION != null)
			{
				OBSERVATION.ACCESSIBILITY.AccessibilityChanged -= m_ehObsAccess;
			}

			DataContext = observation;

			OBSERVATION.ACCESSIBILITY.AccessibilityChanged += m_ehObsAccess;

			InitUI();
		}

		/// <summary>
		/// Rebuilds the list from scratch, so calling it again for the same observation does not
		/// duplicate items.
		/// </summary>
		private void InitUI()
		{
			if (OBSERVATION == null) { return; }

			listbox_main.Items.Clear();

			foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBasket_PreProcess())
			{
				UC_PolPhotometryBasket item = new UC_PolPhotometryBasket();
				item.SetDataContext(OBSERVATION, basket);

				ProcessResults_Polarimetry res = OBSERVATION.ProcessResults as ProcessResults_Polarimetry;

				// Items for baskets that have no stored photometry result get only the basket
				// context and show no intensities.
				if (res.DIC_PHOTOMETRY_RESULTS.ContainsKey(basket.Header.Id))
				{
					item.SetDataContext(res.DIC_PHOTOMETRY_RESULTS[basket.Header.Id].IMAGES_SPOTS_RESULTS);
				}
				
				item.Compute += button_compute_Click;
				// Compute and ComputeAll share one handler; which images are processed is carried
				// by the BasketImageId in the event args.
				item.ComputeAll += button_compute_Click;
				item.EditParams += button_edit_Click;

				item.IndexChanged += uc_imageindex_IndexChanged;
				
				listbox_main.Items.Add(item);
			}
		}

		/// <summary>
		/// A basket item changed its selected image: refresh that item's intensities and, if the 2D
		/// editor is showing this observation, load the newly selected image.
		/// </summary>
		private void uc_imageindex_IndexChanged(object sender, Basket.BasketImageEventArgs e)
		{
			//Update only the concerned spotmeasb usercontrol 
			foreach (UC_PolPhotometryBasket bucket in listbox_main.Items)
			{
				if (bucket.BASKET.Header.Id == e.ID.BASKET_ID)
				{
					int ind = e.ID.IMAGE_NUMBER;
					ProcessResults_Polarimetry res = OBSERVATION.ProcessResults as ProcessResults_Polarimetry;
					// The result list must hold an entry for the new index; for example, index 3
					// needs at least 4 entries, otherwise the item keeps its current data.
					if (res != null && res.DIC_PHOTOMETRY_RESULTS != null && res.DIC_PHOTOMETRY_RESULTS.ContainsKey(bucket.BASKET.Header.Id) && res.DIC_PHOTOMETRY_RESULTS[bucket.BASKET.Header.Id].IMAGES_SPOTS_RESULTS.Count > ind)
					{
						bucket.SetDataContext(res.DIC_PHOTOMETRY_RESULTS[bucket.BASKET.Header.Id].IMAGES_SPOTS_RESULTS);
					}

					//open the new image if edition mode is active
					if (ClientFrame.GetContent() != null && ClientFrame.GetContent().Equals(RallazoRunningContext.Instance.IMAGE_WS_2D))
					{
						if (RallazoRunningContext.Instance.IMAGE_WS_2D.ObservationContext.Name == OBSERVATION.Name)
						{
							button_edit_Click(sender, e);
						}
					}
					// Basket ids identify a single item, so the search stops at the first match.
					break;
				}
			}
		}

		/// <summary>
		/// Every item's buttons are disabled before starting, so a second run cannot be launched;
		/// they are re-enabled here only if StartProcess refuses.
		/// </summary>
		private void button_compute_Click(object sender, Basket.BasketImageEventArgs e)
		{
			foreach (object o in listbox_main.Items)
			{
				UC_PolPhotometryBasket item = o as UC_PolPhotometryBasket;
				item.SetButtonEnabledState(false);
			}

			//use process
			ObsProcess process = OBSERVATION.GetComputeProcess(true);
			// The process gets the value returned by Duplicate rather than the event's own ID
			// object.
			process.ProcessParam.BASKET_IMAGE_ID = e.ID.Duplicate();

			if (!process.StartProcess())
			{
				foreach (object o in listbox_main.Items)
				{
					UC_PolPhotometryBasket item = o as UC_PolPhotometryBasket;
					item.SetButtonEnabledState(true);
				}
				return;
			}

			BackgroundWorker worker = new BackgroundWorker();
			worker.DoWork += new DoWorkEventHandler(Compute);
			worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProcessFinished);
			// The process object is the worker argument; Compute reads it back from e.Argument on
			// the worker thread.
			worker.RunWorkerAsync(process);
		}

		//
		public void Compute(object sender, DoWorkEventArgs e)
		{
			// Worker threads do not take the UI culture, so it is set here to make localized
			// messages and number formatting follow the configured language.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = RallazoConfig.INSTANCE.Language;

			m_process = e.Argument as ObsProcess_Polarimetry;
			
			try
			{
				// The bool stored in e.Result is what ProcessFinished later casts and branches on;
				// an exception also yields false.
				if (!m_process.ComputePhotometryOnBasket(m_process.ProcessParam.BASKET_IMAGE_ID))
				{
					e.Result = false;
				}
				else
				{
					e.Result = true;
				}
			}
			catch (Exception ex)
			{
				m_process.OBSERVATION.ProcessResults.TRACER.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(ERallazoProcessStep.photometry), ex.Message), LogLevel.Basic, true);
				e.Result = false;
			}

			// Runs after success, failure and caught exceptions alike, closing the process opened
			// by StartProcess.
			m_process.EndProcess();
		}

		//
		public void ProcessFinished(object sender, RunWorkerCompletedEventArgs e)
		{
			// Queues the UI refresh on this control's Dispatcher, because the refresh touches the
			// list items.
			Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
			{
				ProcessFinished((bool)e.Result);
			}));
		}

		//
		private void ProcessFinished(bool p_result)
		{
			//
			if (p_result)
			{
				try
				{
					foreach (UC_PolPhotometryBasket uc_basket in listbox_main.Items)
					{
						// Reads the results held by the process that just ran, not
						// OBSERVATION.ProcessResults as InitUI does.
						Dictionary<BasketId, PolarimetryBasketResults> dic_spmsres = m_process.DATA_POLARIMETRY.DIC_PHOTOMETRY_RESULTS;

						if (dic_spmsres.ContainsKey(uc_basket.BASKET.Header.Id))
						{
							List<SpotsIntensity> list_spmsres = dic_spmsres[uc_basket.BASKET.Header.Id].IMAGES_SPOTS_RESULTS;
							uc_basket.SetDataContext(list_spmsres);
						}
					}
				}
				catch (Exception)
				{
				}
			}

			// Saves the observation whether the computation succeeded or not; on failure the item
			// views keep their previous data.
			OBSERVATION.Save();
		}

		public void OnObservationAccessibilityChanged(object sender, AccessEventArgs args)
		{
			if (IsInitialized)
			{
				// The accessibility event can arrive from any thread, so the enable or disable of
				// every item's buttons is queued on the Dispatcher.
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
				{
					foreach (object o in listbox_main.Items)
					{
						UC_PolPhotometryBasket item = o as UC_PolPhotometryBasket;
						item.SetButtonEnabledState(args.Accessible);
					}
					
				}));
			}
		}

		private void PhotometryTool_ValuesChanged(object sender, EventArgs e)
		{
		}

		//
		void button_edit_Click(object sender, Basket.BasketImageEventArgs e)
		{
			// Does nothing while this control is hidden, so index changes in a hidden panel do not
			// switch the frame's content.
			if (!IsVisible) { return; }

			// on récupère l'image
			RallazoImageAcq inputImg = null;
			FileInfo fInfo = null;
			int imgIndex = e.ID.IMAGE_NUMBER;
			RallazoBasket basket = OBSERVATION.Baskets[e.ID.BASKET_ID];

			// A valid index loads that pre-processed image by file name; any other index, for
			// example 5 in a 5-image basket, shows an empty image with an empty file name in the
			// title.
			if (imgIndex >= 0 && imgIndex < basket.Count)
			{
				fInfo = RallazoProcessStep.GetFileInfo(OBSERVATION.Name, basket.Header, ERallazoProcessStep.preprocess, imgIndex);
				// If the library cannot supply the image, the workspace and frame are left
				// unchanged.
				if (!RallazoImageLibrary.Instance.GetImage(fInfo.Name, out inputImg))
				{
					return;
				}
			}
			else
			{
				inputImg = new RallazoImageAcq();
			}

			RallazoRunningContext.Instance.IMAGE_WS_2D.SetCurrentImage(inputImg);
			// The context set here is the observation that uc_imageindex_IndexChanged compares by
			// name before reloading the editor.
			RallazoRunningContext.Instance.IMAGE_WS_2D.SetContext(OBSERVATION);

			ClientFrame.SetContent(RallazoRunningContext.Instance.IMAGE_WS_2D, String.Format(RallazoStrings.FreeDesk_PolarimetryPhotometryEdit, OBSERVATION.Name, (fInfo == null ? "" : fInfo.Name)));
		}
	}

	//
	public class SpotsIntensity
	{
		/// <summary>
		/// XML element name that XmlWrite creates and XmlRead looks for.
		/// </summary>
		public static readonly string s_xmlHeader = "SpotsIntensity";

		public double SpotA_ADU { get; set; }
		public double SpotB_ADU { get; set; }

		//
		public SpotsIntensity Duplicate()
		{
			return new SpotsIntensity
			{
				SpotA_ADU = this.SpotA_ADU,
				SpotB_ADU = this.SpotB_ADU
			};
		}

		/// <summary>
		/// Scales both spots by one ratio so their sum becomes p_intensity while their proportions
		/// are kept: A=30 and B=10 with p_intensity 80 give ratio 2, so A=60 and B=20. A zero sum
		/// gives an infinite or NaN ratio.
		/// </summary>
		public void Normalize(double p_intensity)
		{
			double tot_spotsI = SpotA_ADU + SpotB_ADU;
			double ratio = p_intensity / tot_spotsI;

			SpotA_ADU *= ratio;
			SpotB_ADU *= ratio;
		}

		//
		public bool XmlWrite(System.Xml.XmlNode p_xmlRootNode)
		{
			bool res = true;

			try
			{
				System.Xml.XmlNode xmlHeader = RallazoXmlTools.AddNode(p_xmlRootNode, SpotsIntensity.s_xmlHeader);

				if (xmlHeader == null) { return false; }

				// algorithm version
				RallazoXmlTools.SetAttribute(xmlHeader, "Version", "1.0", true);

				//
				RallazoXmlTools.SetAttribute(xmlHeader, "SpotA", SpotA_ADU.ToString(CultureInfo.InvariantCulture), true);
				RallazoXmlTools.SetAttribute(xmlHeader, "SpotB", SpotB_ADU.ToString(CultureInfo.InvariantCulture), true);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, e.Message), LogLevel.Basic, false);
				return false;
			}

			return res;
		}

		//
		public bool XmlRead(System.Xml.XmlNode p_root)
		{
			bool res = true;

			try
			{
				System.Xml.XmlNode xmlHeader = p_root; 
			
				// Accepts either the SpotsIntensity node itself or a parent to search in.
				if (p_root.Name != SpotsIntensity.s_xmlHeader)
				{
					xmlHeader = RallazoXmlTools.FindNode(p_root, SpotsIntensity.s_xmlHeader, false);
				}

				// check version
				double ver = 0;
				RallazoXmlTools.ReadAttribute(xmlHeader, "Version", out ver);
				// Without a positive Version attribute, both spot values keep their current
				// values; a missing SpotA or SpotB attribute likewise leaves that field unchanged.
				if (ver > 0)
				{
					//
					double dval;

					if (RallazoXmlTools.ReadAttribute(xmlHeader, "SpotA", out dval))
					{
						SpotA_ADU = dval;
					}

					//
					if (RallazoXmlTools.ReadAttribute(xmlHeader, "SpotB", out dval))
					{
						SpotB_ADU = dval;
					}
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error, e.Message), LogLevel.Basic, false);
				return false;
			}

			return res;
		}
	}

	public class PolarimetryResult
	{
		/// <summary>
		/// Created in the constructor, so Duplicate and the XML methods can call it without a null
		/// check.
		/// </summary>
		public StockesParams STOCKES { get; set; }

		//
		public double Rate { get; set; }
		public double Theta { get; set; }

		//
		public PolarimetryResult()
		{
			STOCKES = new StockesParams();

			Rate = 0;
			Theta = 0;
		}

		public PolarimetryResult Duplicate()
		{
			return new PolarimetryResult
			{
				STOCKES = STOCKES.Duplicate(),

				Rate = Rate,
				Theta = Theta,
			};
		}

		//
		public bool XmlWrite(System.Xml.XmlNode p_xmlRootNode)
		{
			bool res = true;

			try
			{
				// Rate, Theta and the Stokes parameters are all written under one "Polarimetry"
				// element; XmlRead looks for that same name.
				System.Xml.XmlNode xmlHeader = RallazoXmlTools.AddNode(p_xmlRootNode, "Polarimetry");
				if (xmlHeader == null) { return false; }

				// algorithm version
				RallazoXmlTools.SetAttribute(xmlHeader, "Version", "1.0", true);

				//
				RallazoXmlTools.SetAttribute(xmlHeader, "Rate", Rate, true);
				RallazoXmlTools.SetAttribute(xmlHeader, "Theta", Theta, true);

				//
				if (!STOCKES.XmlWrite(xmlHeader)) { res = false; }
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcessData_XmlWrite_error + " (polarimetry result)", e.Message), LogLevel.Basic, false);
				return false;
			}

			return res;
		}

		//
		public bool XmlRead(System.Xml.XmlNode p_xmlNodeRoot)
		{
			double ver;
			bool res = true;

			try
			{
				//
				System.Xml.XmlNode xmlHeader = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Polarimetry", false);
				// Returns false when no "Polarimetry" node exists; Rate and Theta then keep their
				// current values.
				if (xmlHeader == null) { return false; }

				// check version
				RallazoXmlTools.ReadAttribute(xmlHeader, "Version", out ver);

				double dval;
				if (RallazoXmlTools.ReadAttribute(xmlHeader, "Rate", out dval))
				{
					Rate = dval;
				}

				if (RallazoXmlTools.ReadAttribute(xmlHeader, "Theta", out dval))
				{
					Theta = dval;
				}

				//
				STOCKES.XmlRead(xmlHeader);
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(String.Format(RallazoStrings.RallazoProcess_XmlRead_error + " (polarimetry result)", e.Message), LogLevel.Basic, false);
				return false;
			}

			return res;
		}
	}
}
