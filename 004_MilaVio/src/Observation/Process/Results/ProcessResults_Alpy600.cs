/*
 * Holds the outputs of a spectral reduction run and builds the per-step status trees that report
 * its progress. The outputs are a calibration image array kept in the shared Images map, plus
 * separate results for X calibration, IR calibration, and the object and calibration spectra.
 * InitStatusManager must run first so that InitStatusImageCount finds the step nodes it sizes from
 * a basket array. Duplicate and Reset rebuild the type-specific fields after the base class has
 * handled its own. XmlWrite and XmlRead add an "Alpy" node under the shared results header, in
 * which only CalibrationX is stored.
 */
using System;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Units;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Results
{
	[Serializable]
	public class ProcessResults_Alpy600 : ProcessResults
	{
		#region Process Output

		/// <summary>
		/// Backed by the Images entry for Calibration1 rather than by a field. The getter gives
		/// null while no entry exists, and the setter replaces an existing entry or adds one.
		/// </summary>
		[field:NonSerializedAttribute]
		public RallazoImageProcess[ ] MasterCalibration
		{
			get
			{
				if (Images.ContainsKey( BasketId.Calibration1 ))
				{
					return Images[BasketId.Calibration1];
				}
				return null;
			}
			set
			{
				if (Images.ContainsKey( BasketId.Calibration1 ))
				{
					Images[BasketId.Calibration1] = value;
				}
				else
				{
					Images.Add( BasketId.Calibration1, value );
				}
			}
		}

		/// <summary>
		/// Of the outputs declared here, only this one is written to and read from XML, under the
		/// Alpy node.
		/// </summary>
		public ProcessStepResults_CalibrationX_SingleOrder CalibrationX = new ProcessStepResults_CalibrationX_SingleOrder();

		public RallazoImageProcess CalibrationIR = new RallazoImageProcess();

		public RallazoImageProcess SpectrumObject = new RallazoImageProcess();

		/// <summary>
		/// The projection of the callibrator
		/// </summary>
		public RallazoImageProcess SpectrumCalibration = new RallazoImageProcess();

		#endregion

		public ProcessResults_Alpy600()
		{
		}

		/// <summary>
		/// Builds one status tree per processing step and registers it under that step. Per-image
		/// steps track both baskets image by image, stack tracks both baskets as whole-basket
		/// leaves, and the steps from calibX onward track only Object1.
		/// </summary>
		public override void InitStatusManager( bool add_cmos )
		{
			base.InitStatusManager( add_cmos );

			// initialize image status managers
			var imgNode = ProcessStatusNode.CreateImageNode( 1 );
			ProcessStatusNode imgObj = new ProcessStatusNode( EProcessStatusType.Basket, BasketId.Object1, EProcessStatusType.Image, imgNode );
			// Calibration1 gets a duplicate of the image node instead of sharing imgNode with
			// Object1.
			ProcessStatusNode imgCalib = new ProcessStatusNode( EProcessStatusType.Basket, BasketId.Calibration1, EProcessStatusType.Image, imgNode.Duplicate( true ) );

			var stepMaster = new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.master );
			stepMaster.AddChild( BasketId.Object1, imgObj );
			// Cloned before Calibration1 is added, so stepMaster keeps only Object1 while
			// stepMasterFull holds both baskets. Each Set below takes its own clone, relabelled
			// with that step.
			var stepMasterFull = stepMaster.Clone();
			stepMasterFull.AddChild( BasketId.Calibration1, imgCalib );

			STATUS_MGR.Set( ERallazoProcessStep.preprocess, stepMasterFull.Clone( ERallazoProcessStep.preprocess ) );
			// HasCmos is read after the base call; when it is false, no CMOS step node is set.
			if ( HasCmos )
			{
				STATUS_MGR.Set( ERallazoProcessStep.CMOS, stepMasterFull.Clone( ERallazoProcessStep.CMOS ) );
			}
			STATUS_MGR.Set( ERallazoProcessStep.geometry, stepMasterFull.Clone( ERallazoProcessStep.geometry ) );
			STATUS_MGR.Set( ERallazoProcessStep.extraction, stepMasterFull.Clone( ERallazoProcessStep.extraction ) );

			// Stack and the later steps track whole baskets with leaves instead of per-image
			// nodes.
			var noStackObjLeaf = new ProcessStatusLeaf( EProcessStatusType.Basket, BasketId.Object1 );
			var noStackCalLeaf = new ProcessStatusLeaf( EProcessStatusType.Basket, BasketId.Calibration1 );
			var stepNoStack = new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.master );
			stepNoStack.AddChild( BasketId.Object1, noStackObjLeaf );
			var stepNoStackFull = stepNoStack.Clone();
			stepNoStackFull.AddChild( BasketId.Calibration1, noStackCalLeaf );

			STATUS_MGR.Set( ERallazoProcessStep.stack, stepNoStackFull.Clone( ERallazoProcessStep.stack ) );
			// From calibX onward only Object1 is tracked, because these steps clone stepNoStack,
			// which never received the Calibration1 leaf.
			STATUS_MGR.Set( ERallazoProcessStep.calibX, stepNoStack.Clone( ERallazoProcessStep.calibX ) );
			STATUS_MGR.Set( ERallazoProcessStep.calibIR, stepNoStack.Clone( ERallazoProcessStep.calibIR ) );
			STATUS_MGR.Set( ERallazoProcessStep.Scale, stepNoStack.Clone( ERallazoProcessStep.Scale ) );
			STATUS_MGR.Set( ERallazoProcessStep.Crop, stepNoStack.Clone( ERallazoProcessStep.Crop ) );
			STATUS_MGR.Set( ERallazoProcessStep.Final, stepNoStack.Clone( ERallazoProcessStep.Final ) );
		}

		/// <summary>
		/// Sizes the per-image children of the preprocess, CMOS, geometry and extraction trees to
		/// the image count of each basket. For example, an Object1 basket with five images gives
		/// FillBasketWithImages(5) on the Object1 node of every one of those steps that exists.
		/// </summary>
		public override void InitStatusImageCount( RallazoBasketArray basket_array )
		{
			base.InitStatusImageCount( basket_array );

			ProcessStatusNode[] img_nodes =
			{
				STATUS_MGR.Get( ERallazoProcessStep.preprocess ),
				STATUS_MGR.Get( ERallazoProcessStep.CMOS ),
				STATUS_MGR.Get( ERallazoProcessStep.geometry ),
				STATUS_MGR.Get( ERallazoProcessStep.extraction )
			};

			foreach ( ProcessStatusNode status_node in img_nodes )
			{
				// Steps with no registered node are skipped.
				if ( status_node != null )
				{
					// An exception is logged and ends only the current step's basket loop; the
					// remaining steps are still filled.
					try
					{
						foreach ( BasketId bid in status_node.Children.Keys )
						{
							// Baskets present in the tree but absent from the array keep their
							// current image children.
							if ( basket_array.ContainsKey( bid ) )
							{
								ProcessStatusNode basket_node = status_node[bid] as ProcessStatusNode;
								if ( basket_node != null )
								{
									basket_node.FillBasketWithImages( basket_array[bid].Count );
								}
							}
						}
					}
					catch ( Exception e )
					{
						RallazoLogger.LogError( e.Message );
					}
				}
			}
		}

		public override ProcessResults CreateInstance()
		{
			return new ProcessResults_Alpy600();
		}

		/// <summary>
		/// On the copy returned by base.Duplicate, CalibrationX and SpectrumCalibration are
		/// replaced with new duplicates built from this instance.
		/// </summary>
		public override ProcessResults Duplicate()
		{
			ProcessResults_Alpy600 ret = (ProcessResults_Alpy600) base.Duplicate();

			ret.CalibrationX = CalibrationX.Duplicate();
			ret.SpectrumCalibration = new RallazoImageProcess( SpectrumCalibration );
			return ret;
		}

		public override void Reset()
		{
			base.Reset();

			// Assigning through the property adds the Calibration1 entry if none is present, so
			// afterwards MasterCalibration returns an empty array rather than null.
			MasterCalibration = new RallazoImageProcess[0];
			CalibrationX = new ProcessStepResults_CalibrationX_SingleOrder();
			CalibrationIR = new RallazoImageProcess();
			SpectrumObject = new RallazoImageProcess();
			SpectrumCalibration = new RallazoImageProcess();
		}

		#region XML R/W

		/// <summary>
		/// A failed base write is remembered but does not stop the Alpy part. A missing node, a
		/// failed CalibrationX write or any exception returns false at once, and exceptions are
		/// logged.
		/// </summary>
		override public bool XmlWrite( XmlNode p_xmlRootNode )
		{
			bool ret = true;
			if ( !base.XmlWrite( p_xmlRootNode ) )
			{
				ret = false;
			}

			try
			{
				XmlNode xProcDataNode = RallazoXmlTools.FindNode( p_xmlRootNode, ProcessResultsHeader, true );
				if ( xProcDataNode == null )
				{
					return false;
				}

				XmlNode xInst_Alpy = RallazoXmlTools.FindNode( xProcDataNode, "Alpy", true );
				if ( xInst_Alpy == null )
				{
					return false;
				}
				RallazoXmlTools.SetAttribute( xInst_Alpy, "Version", "1.0", true );
				if ( !CalibrationX.XmlWrite( xInst_Alpy ) )
				{
					return false;
				}
			}
			catch ( Exception ex )
			{
				RallazoLogger.LogError( String.Format( RallazoStrings.RallazoProcessData_XmlWrite_error, ex.Message ), LogLevel.Basic, false );
				return false;
			}
			return ret;
		}

		/// <summary>
		/// Reads back what XmlWrite stores. Failures set the result to false but reading continues,
		/// and an absent Alpy node leaves CalibrationX as it was. Any exception is logged and
		/// returns false.
		/// </summary>
		override public bool XmlRead( XmlNode p_xmlNodeRoot )
		{
			bool ret = true;
			if ( !base.XmlRead( p_xmlNodeRoot ) )
			{
				ret = false;
			}
			try
			{
				XmlNode xProcDataNode = RallazoXmlTools.FindNode( p_xmlNodeRoot, ProcessResultsHeader, false );
				if ( xProcDataNode == null )
				{
					ret = false;
				}

				XmlNode xInst_Alpy = RallazoXmlTools.FindNode( xProcDataNode, "Alpy", false );
				if ( xInst_Alpy != null )
				{
					double version;
					RallazoXmlTools.ReadAttribute( xInst_Alpy, "Version", out version );

					// grab the custom class from alpy here.
					if ( !CalibrationX.XmlRead( xInst_Alpy ) )
					{
						ret = false;
					}
				}
			}
			catch ( Exception ex )
			{
				RallazoLogger.LogError( String.Format( RallazoStrings.RallazoProcessData_XmlWrite_error, ex.Message ), LogLevel.Basic, false );
				return false;
			}
			return ret;
		}

		#endregion
	}
}
