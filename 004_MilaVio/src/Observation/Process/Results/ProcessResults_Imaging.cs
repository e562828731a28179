/*
 * Holds the results of an imaging run: per-basket stack results, the offset applied during
 * registration, and the status trees that track preprocessing, optional CMOS, registration,
 * stacking and a final step. Stack starts with an Object1 entry and gains entries when XmlRead
 * meets other baskets; Reset empties each entry without removing it. Duplicate copies the offset
 * and every stack entry onto the base copy. XmlWrite stores the offset and one count per basket
 * under a "ProcessResults_Imaging" node inside the shared results header, and XmlRead reads them
 * back.
 */
using System;
using System.Collections.Generic;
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
	public class ProcessResults_Imaging : ProcessResults
	{
		#region Process Output

		/// <summary>
		/// Keyed by basket; only each entry's Count goes to and from XML, not its Img.
		/// </summary>
		public Dictionary<BasketId, ProcessResults_Stack> Stack = new Dictionary<BasketId, ProcessResults_Stack>();

		/// <summary>
		/// The offset correction applied for each image during registration
		/// </summary>
		public RallazoAreaInt RegistrationOffset = new RallazoAreaInt();

		#endregion

		/// <summary>
		/// Name of the child node under the results header that holds this class's data; it is also
		/// passed into the write error message.
		/// </summary>
		public static readonly string s_xmlHeader_procDataImg = "ProcessResults_Imaging";

		public ProcessResults_Imaging()
		{
			Stack.Add( BasketId.Object1, new ProcessResults_Stack() );
		}

		public override void InitStatusManager( bool add_cmos )
		{
			base.InitStatusManager( add_cmos );

			// initialize image status managers
			var imgNode = ProcessStatusNode.CreateImageNode( 1 );
			ProcessStatusNode imgObj = new ProcessStatusNode( EProcessStatusType.Basket, BasketId.Object1, EProcessStatusType.Image, imgNode );
			// Calibration1 takes a duplicate of the image node rather than sharing imgNode with
			// Object1.
			ProcessStatusNode imgCalib = new ProcessStatusNode( EProcessStatusType.Basket, BasketId.Calibration1, EProcessStatusType.Image, imgNode.Duplicate( true ) );

			var stepMaster = new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.master );
			stepMaster.AddChild( BasketId.Object1, imgObj );
			// Cloned before Calibration1 is added, so stepMaster keeps only Object1; each Set
			// takes its own clone relabelled with its step.
			var stepMasterFull = stepMaster.Clone();
			stepMasterFull.AddChild( BasketId.Calibration1, imgCalib );

			STATUS_MGR.Set( ERallazoProcessStep.preprocess, stepMasterFull.Clone( ERallazoProcessStep.preprocess ) );
			// HasCmos is read after the base call; when it is false, no CMOS step node is set.
			if ( HasCmos )
			{
				STATUS_MGR.Set( ERallazoProcessStep.CMOS, stepMasterFull.Clone( ERallazoProcessStep.CMOS ) );
			}
			// Imaging has a registration step in place of geometry and extraction. These steps
			// track both the object and calibration baskets.
			STATUS_MGR.Set( ERallazoProcessStep.registration, stepMasterFull.Clone( ERallazoProcessStep.registration ) );

			// Stack and Final track whole baskets with leaves, not per-image nodes; Final tracks
			// only Object1.
			var stepLeaves = new ProcessStatusNode( EProcessStatusType.Step, ERallazoProcessStep.master, BasketId.Object1, new ProcessStatusLeaf( EProcessStatusType.Basket, BasketId.Object1 ) );
			var stepLeavesFull = stepLeaves.Clone();
			stepLeavesFull.AddChild( BasketId.Calibration1, new ProcessStatusLeaf( EProcessStatusType.Basket, BasketId.Calibration1 ) );
			STATUS_MGR.Set( ERallazoProcessStep.stack, stepLeavesFull.Clone( ERallazoProcessStep.stack ) );
			STATUS_MGR.Set( ERallazoProcessStep.Final, stepLeaves.Clone( ERallazoProcessStep.Final ) );
		}

		public override ProcessResults CreateInstance()
		{
			return new ProcessResults_Imaging();
		}

		/// <summary>
		/// Replaces the offset and each Stack entry on the base copy with duplicates. Assigning by
		/// key adds an entry whenever the copy has none for that basket.
		/// </summary>
		public override ProcessResults Duplicate()
		{
			ProcessResults_Imaging ret = (ProcessResults_Imaging) base.Duplicate();
			ret.RegistrationOffset = RegistrationOffset.Duplicate();
			foreach ( var kv in Stack )
			{
				ret.Stack[kv.Key] = kv.Value.Duplicate();
			}

			return ret;
		}

		public override void Reset()
		{
			base.Reset();

			RegistrationOffset = new RallazoAreaInt();
			// Each basket keeps its entry, with an empty stack, so no count outlives the reset.
			foreach ( BasketId bid in Stack.Keys.ToList() )
			{
				Stack[bid] = new ProcessResults_Stack();
			}
		}

		#region XML R/W

		/// <summary>
		/// A failed base write returns false at once, while a failed offset write only marks the
		/// result false and writing continues. Any exception is logged and returns false.
		/// </summary>
		override public bool XmlWrite( XmlNode p_xmlRootNode )
		{
			var ret = true;
			if ( !base.XmlWrite( p_xmlRootNode ) )
			{
				return false;
			}

			try
			{
				XmlNode xProcDataNode = RallazoXmlTools.FindNode( p_xmlRootNode, ProcessResultsHeader, true );
				if ( xProcDataNode == null )
				{
					return false;
				}

				XmlNode xDataImgNode = RallazoXmlTools.FindNode( xProcDataNode, s_xmlHeader_procDataImg, true );
				if ( xDataImgNode == null )
				{
					return false;
				}
				RallazoXmlTools.SetAttribute( xDataImgNode, "Version", "1.0", true );

				XmlNode xRegNode = RallazoXmlTools.AddNode( xDataImgNode, "RegistrationOffset" );
				if ( !RegistrationOffset.XmlWrite( ref xRegNode, "RegistrationOffset" ) )
				{
					ret = false;
				}

				// The Stack element carries a Version attribute plus one attribute per basket,
				// named by its id string, with the count as value. For example, an Object1 count
				// of 12 is written as "12".
				XmlNode stackNode = RallazoXmlTools.AddElemWithAttribute( xDataImgNode, "Stack", "Version", "1.0" );
				foreach ( BasketId bid in Stack.Keys )
				{
					RallazoXmlTools.SetAttribute( stackNode, bid.ToIdString(), Stack[bid].Count.ToString(), true );
				}
			}
			catch ( Exception ex )
			{
				RallazoLogger.LogError( String.Format( RallazoStrings.RallazoProcessData_XmlWrite_error, s_xmlHeader_procDataImg, ex.Message ), LogLevel.Basic, false );
				return false;
			}
			return ret;
		}

		/// <summary>
		/// Returns true whenever the header lookup succeeds and nothing throws; the base read's
		/// result does not change the return value. A missing RegistrationOffset or Stack node
		/// leaves that value unchanged.
		/// </summary>
		override public bool XmlRead( XmlNode p_xmlNodeRoot )
		{
			base.XmlRead( p_xmlNodeRoot );

			try
			{
				XmlNode xProcDataNode = RallazoXmlTools.FindNode( p_xmlNodeRoot, ProcessResultsHeader, false );
				if ( xProcDataNode == null )
				{
					return false;
				}

				XmlNode xDataImgNode = RallazoXmlTools.FindNode( xProcDataNode, s_xmlHeader_procDataImg, false );
				if ( xProcDataNode == null )
				{
					return false;
				}
				Double version;
				RallazoXmlTools.ReadAttribute( xDataImgNode, "Version", out version );

				XmlNode xRegNode = RallazoXmlTools.FindNode( xDataImgNode, "RegistrationOffset", false );
				if ( xRegNode != null )
				{
					RegistrationOffset.XmlRead( xRegNode, "RegistrationOffset" );
				}
				XmlNode stackNode = RallazoXmlTools.FindNode( xDataImgNode, "Stack", false );
				if ( stackNode != null )
				{
					double stackNodeVersion;
					RallazoXmlTools.ReadAttribute( stackNode, "Version", out stackNodeVersion );

					// The Version attribute passes through this loop too. Only names for which
					// FromIdString gives a non-null basket id are used, and baskets not yet in
					// Stack are added.
					foreach ( XmlNode attr in stackNode.Attributes )
					{
						BasketId bid = BasketId.FromIdString( attr.Name );
						if ( bid != null )
						{
							if ( !Stack.ContainsKey( bid ) )
							{
								Stack.Add( bid, new ProcessResults_Stack() );
							}
							// If the text does not parse, TryParse sets Count to 0: "abc" gives 0,
							// while "7" gives 7.
							Int32.TryParse( attr.Value, out Stack[bid].Count );
						}
					}
				}
			}
			catch ( Exception ex )
			{
				RallazoLogger.LogError( String.Format( RallazoStrings.RallazoProcess_XmlRead_error, ex.Message ), LogLevel.Basic, false );
				return false;
			}
			return true;
		}

		#endregion

		/// <summary>
		/// Per-basket stack result. Duplicate copies Count and assigns the same Img to the new
		/// instance.
		/// </summary>
		[Serializable]
		public class ProcessResults_Stack
		{
			public int Count = 0;

			public ProcessResults_Stack Duplicate()
			{
				return new ProcessResults_Stack { Img = Img, Count = Count };
			}

			public RallazoImageProcess Img = new RallazoImageProcess();
		}
	}
}
