using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;


using MilaVio.Algorithms.CMOS;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using static MilaVio.Common.Tools.Window_progressInfo;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Resources.Localization;

using static MilaVio.Observation.Process.Params.ProcessStepParams_CMOS;

namespace MilaVio.Observation.Process
{
	/// <summary>
	/// Class that represent an observation process
	/// </summary>
	public class ObsProcess
	{
		//####################################################################

		/// <summary>
		/// Worker count
		/// </summary>
		protected int m_nbWorker = RallazoConfig.INSTANCE.ThreadPoolCapacity;
		/// <summary>
		/// Worker queue
		/// </summary>
		protected Queue<System.ComponentModel.BackgroundWorker> m_queueAvailableWorker;

		/// <summary>
		/// Observation
		/// </summary>
		public RallazoObservation OBSERVATION { get; set; }

		/// <summary>
		/// Different steps list
		/// </summary>
		protected List<ERallazoProcessStep> m_lstProcessStep = new List<ERallazoProcessStep>();
		/// <summary>
		/// Get step list
		/// </summary>
		public List<ERallazoProcessStep> PROCESS_STEP
		{
			get { return m_lstProcessStep; }
		}

		/// <summary>
		/// Checks if the observation includes the CMOS step
		/// </summary>
		/// <returns>True, if CMOS step is included in the observation. Otherwise False</returns>
		public bool IsCMOS
		{
			get { return m_lstProcessStep.Contains(ERallazoProcessStep.CMOS); }
		}
		/// <summary>
		/// Process identifier
		/// </summary>
		public RallazoProcessId ProcessIdentifier = new RallazoProcessId();
		/// <summary>
		/// Process parameters
		/// </summary>
		public ProcessParams Params = new ProcessParams();
		/// <summary>
		/// Process results
		/// </summary>
		public ProcessResults Results = new ProcessResults();

		/// <summary>
		/// Object tracer
		/// </summary>
		public LogFileTracer ProcessTracer = new LogFileTracer();

		/// <summary>
		/// Header line of the tracer content
		/// </summary>
		public string TracerHeaderLine
		{
			get
			{
				return "DateTime;Type;Step;Message";
			}
		}

		/// <summary>
		/// XML node name
		/// </summary>
		private static string s_nodeName = "Process";

        /// <summary>
        /// Flags if the flat master is computed with a median
        /// </summary>
        protected bool m_bFlat_UseMedian = true;

		/// <summary>
		/// Flags if subfolder must be used to store temporary files
		/// (used when parent process is not null)
		/// </summary>
		public bool UseSubfolderForTemporaryFiles = true;
		//####################################################################
		/// <summary>
		/// Constructor
		/// </summary>
		public ObsProcess(RallazoObservation p_observation, RallazoProcessId process_id)
		{
			ProcessIdentifier = process_id.Duplicate();
			m_lstProcessStep.Add(ERallazoProcessStep.master);
			m_lstProcessStep.Add(ERallazoProcessStep.preprocess);

			// The CMOS step is added only for CMOS sensors. IsCMOS and the status manager depend
			// on this list.
			if (p_observation.Context.Instrument.Camera.Sensor == Device.Camera.SensorType.CMOS)
			{
				m_lstProcessStep.Add(ERallazoProcessStep.CMOS);
			}
			m_queueAvailableWorker = new Queue<System.ComponentModel.BackgroundWorker>(m_nbWorker);
			for (int i = 0; i < m_nbWorker; i++)
			{
				m_queueAvailableWorker.Enqueue(new System.ComponentModel.BackgroundWorker());
			}
			OBSERVATION = p_observation;
		}

		/// <summary>
		/// Convert a process to a readable string
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} {1}", ProcessIdentifier, OBSERVATION.Name);
		}

		/// <summary>
		/// Checks if a step is a sub (commom) step
		/// </summary>
		/// <param name="step">Process step</param>
		/// <returns>True if the step is a sub step</returns>
		public virtual bool IsSubStep(ERallazoProcessStep step)
		{
			switch (step)
			{
				case ERallazoProcessStep.master:
				case ERallazoProcessStep.preprocess:
				case ERallazoProcessStep.CMOS:
					return true;
			}
			return false;
		}
			
		//-------------------------------------

		/// <summary>
		/// Create an instance of observation process. This method intended to be override for new
		/// instance type
		/// </summary>
		/// <returns>Created 'ObsProcess' instance</returns>
		public virtual ObsProcess CreateInstance()
		{
			return new ObsProcess(OBSERVATION, ProcessIdentifier);
		}

		//-------------------------------------
		/// <summary>
		/// Duplicate current process
		/// </summary>
		/// <param name="duplicateParams">True to copy parameters, False not to copy it</param>
		/// <returns>Duplicated observation process</returns>
		public virtual ObsProcess Duplicate(bool duplicateParams, bool copy_useSubFolderConfiguration = true)
		{
			ObsProcess dest = CreateInstance();
			// The worker count is copied but the queue is not. The new instance keeps the queue
			// its constructor built.
			dest.m_nbWorker = m_nbWorker;

			dest.ProcessIdentifier = this.ProcessIdentifier.Duplicate();
			if (duplicateParams)
			{
				dest.Params = this.Params.Duplicate();
			}
			dest.Results = this.Results.Duplicate();

			dest.m_bFlat_UseMedian = this.m_bFlat_UseMedian;
			// When copy_useSubFolderConfiguration is false, the new instance keeps the constructor
			// default of true.
			if (copy_useSubFolderConfiguration) dest.UseSubfolderForTemporaryFiles = this.UseSubfolderForTemporaryFiles;

			return dest;
		}
		#region Accessors
		//-------------------------------------

		//-------------------------------------

		/// <summary>
		/// Update all master status to status
		/// </summary>
		public void UpdateStatus(ERallazoProcessStep step, RallazoBasket basket, bool result, bool reset_followers = true)
		{
			// A successful result takes the configured status for the step. Any failure is stored
			// as failureFinished.
			ERallazoStatus status = result ? Params.GetStatus(step) : ERallazoStatus.failureFinished;


			this.Results.STATUS_MGR.Update(step, basket.Header.Id, status, DateTime.Now, reset_followers);
			// The observation is saved after every status change, so progress survives a crash but
			// each update costs a write.
			this.OBSERVATION.Save();
		}

		//-------------------------------------
		/// <summary>
		/// Update all master status to status
		/// </summary>
		public void UpdateStatus(ERallazoProcessStep step, RallazoBasket basket, int image_num, bool result, bool reset_followers = true)
		{
			ERallazoStatus status = result ? Params.GetStatus(step) : ERallazoStatus.failureFinished;

			this.Results.STATUS_MGR.Update(step, basket.Header.Id, image_num, status, DateTime.Now, reset_followers);
			this.OBSERVATION.Save();
		}

		//-------------------------------------
		/// <summary>
		/// Update all master status to status
		/// </summary>
		public void UpdateStatus(ERallazoProcessStep step, BasketId basket_id, bool result, bool reset_followers = true)
		{
			ERallazoStatus status = result ? Params.GetStatus(step) : ERallazoStatus.failureFinished;
			this.Results.STATUS_MGR.Update(step, basket_id, status, DateTime.Now, reset_followers);
			this.OBSERVATION.Save();
		}
		//-------------------------------------
		/// <summary>
		/// Update all master status to status
		/// </summary>
		public void UpdateStatus(ERallazoProcessStep step, BasketId basket_id, int image_num, bool result, bool reset_followers = true)
		{
			ERallazoStatus status = result ? Params.GetStatus(step) : ERallazoStatus.failureFinished;

			this.Results.STATUS_MGR.Update(step, basket_id, image_num, status, DateTime.Now, reset_followers);
			this.OBSERVATION.Save();
		}

		//-------------------------------------

		/// <summary>
		/// Update all master status to status
		/// </summary>
		public virtual void UpdateStatus(int order, ERallazoProcessStep step, BasketId basket_id, bool result, bool reset_followers = true)
		{
			ERallazoStatus status = result ? Params.GetStatus(step, order) : ERallazoStatus.failureFinished;
			this.Results.STATUS_MGR.Update(order, step, basket_id, status, DateTime.Now, reset_followers);
			this.OBSERVATION.Save();
		}
		//-------------------------------------
		/// <summary>
		/// Update all master status to status
		/// </summary>
		public virtual void UpdateStatus(int order, ERallazoProcessStep step, BasketId basket_id, int image, bool result, bool reset_followers = true)
		{
			ERallazoStatus status = result ? Params.GetStatus(step, order) : ERallazoStatus.failureFinished;

			this.Results.STATUS_MGR.Update(order, step, basket_id, image, status, DateTime.Now, reset_followers);
			this.OBSERVATION.Save();
		}
		//-------------------------------------
		/// <summary>
		/// Get global status
		/// </summary>
		/// <returns>Global status</returns>
		public ERallazoStatus GetStatus()
		{
			return Results.STATUS_MGR.GetStatus();
		}

		public virtual ERallazoStatus GetStatus(ERallazoProcessStep step)
		{
			return Results.STATUS_MGR.GetStatus(step);
		}
		#endregion
		//-------------------------------------
		#region UiChainging
		//-------------------------------------

		//-------------------------------------
		/// <summary>
		/// Update UI: start process execution
		/// </summary>
		/// <returns>True is UI is fully accessible - otherwise false</returns>
		public bool StartProcess()
		{
			// Returns false when another user of the observation already holds edit access.
			// EndProcess must be called only after this returned true.
			if (!RallazoRunningContext.Instance.UiGlobalContext[OBSERVATION.Name].Access.TryEnterEdit()) return false;
			return true;
		}

		//-------------------------------------
		/// <summary>
		/// Update UI: end process execution
		/// </summary>
		public void EndProcess()
		{
			RallazoRunningContext.Instance.UiGlobalContext[OBSERVATION.Name].Access.Exit();
		}
		#endregion
		#region Files accessors
		//-------------------------------------

		/// <summary>
		/// Returns a file name for a given basket and process step
		/// </summary>
		/// <param name="basket_id">Basket identifier</param>
		/// <param name="process_step">Process step</param>
		/// <param name="image_index">Image index (-1 by default)</param>
		/// <param name="order">Order (-1 by default)</param>
		/// <returns>Observation generic filename</returns>
		public string GetFilename(BasketId basket_id, ERallazoProcessStep process_step, int image_index = -1, int order = -1)
		{
			FileInfo fi;
			if (process_step == ERallazoProcessStep.Final || process_step == ERallazoProcessStep.echelleFinal)
			{
				GetFinalFilename(order, out fi);
			}
			else
			{
				// Sub steps go into a subfolder only when UseSubfolderForTemporaryFiles is set.
				// Projects read from older formats clear that flag.
				bool isSubStep = UseSubfolderForTemporaryFiles ? IsSubStep(process_step) : false;
				fi = RallazoProcessStepId.GetFileInfo(process_step, OBSERVATION.Name, basket_id, image_index, isSubStep, order);
			}
			return fi.FullName;
		}

		/// <summary>
		/// Get list of all images (step and final) associated to the process
		/// </summary>
		/// <param name="include_step_files">True to get step files, False otherelse</param>
		/// <param name="include_final_files">True to get final files, False otherelse</param>
		/// <returns>List of files associated to the processning</returns>
		virtual public List<Duplicate_FileInfo> GetAllFiles(bool include_step_files, bool include_final_files)
		{
			List<Duplicate_FileInfo> lst = new List<Duplicate_FileInfo>();

			if (include_step_files)
			{
				// Step files are collected from the first step, so the list covers every
				// intermediate file.
				lst.AddRange(GetFromStepFiles(m_lstProcessStep.First()));
			}
			if (include_final_files)
			{
				lst.Add(new Duplicate_FileInfo(FindFinalFile(), false));
			}

			return lst;
		}

		/// <summary> 
		/// Get the list of processed files (reference and path)  
		/// from given step
		/// </summary>
		/// <param name="fromStep">Least step to start iteration</param>
		/// <returns>List of processed files</returns>
		public List<Duplicate_FileInfo> GetFromStepFiles(ERallazoProcessStep fromStep)
		{
			return GetFromStepFiles(fromStep, new BasketImageId(), OrderTarget.Full);
		}

		/// <summary> 
		/// Get the list of processed files (reference and path)  
		/// from given step
		/// </summary>
		/// <param name="fromStep">Least step to start iteration</param>
		/// <returns>List of processed files</returns>
		virtual public List<Duplicate_FileInfo> GetFromStepFiles(ERallazoProcessStep fromStep, BasketImageId basketImgId, OrderTarget orderTarget)
		{
			List<Duplicate_FileInfo> orderedlst = new List<Duplicate_FileInfo>();
			List<ERallazoProcessStep> steps = new List<ERallazoProcessStep>(m_lstProcessStep.Count);

			bool enabled = false;
			foreach (ERallazoProcessStep step in m_lstProcessStep)
			{
				if (!enabled)
				{
					// A request that starts from flat has no flat entry in the step list. The flat
					// is therefore inserted in place of master, and master itself is skipped, so
					// dark and offset files are kept.
					if (fromStep == ERallazoProcessStep.flat && step == ERallazoProcessStep.master)
					{
						enabled = true;
						steps.Add(ERallazoProcessStep.flat);
						continue;
					}
					if (step != fromStep) continue;
					enabled = true;
				}
				steps.Add(step);
			}

			foreach (ERallazoProcessStep step in steps)
			{
				// The basket and image filter applies only to the starting step. Every later step
				// is taken in full.
				orderedlst.AddRange(GetStepFiles(step, (step == fromStep) ? basketImgId : new BasketImageId(), orderTarget));

				//
				// HotPixels.txt
				if (step == ERallazoProcessStep.master)
				{
					// The hot pixel list is tied to the master step, so deleting from master also
					// removes it.
					orderedlst.Add(new Duplicate_FileInfo(ProcessStep_Master.GetHotPixelsFilename(OBSERVATION), false));
				}
			}

			return orderedlst;
		}
		//-------------------------------------

		/// <summary>
		/// Gets a list of processed files (reference and path)
		/// </summary>
		/// <param name="step">considered step</param>
		/// <returns>List of processed files</returns>
		virtual public List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step)
		{
			return GetStepFiles(step, new BasketImageId());
		}
		/// <summary>
		/// Gets a list of processed files (reference and path)
		/// </summary>
		/// <param name="step">considered step</param>
		/// <returns>List of processed files</returns>
		virtual public List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basket_image_id)
		{
			List<Duplicate_FileInfo> lstReturn = new List<Duplicate_FileInfo>();
			if (step == ERallazoProcessStep.master)
			{
				//get files
				IEnumerable<RallazoBasket> thermalBasket = OBSERVATION.Baskets.GetBaskets_Thermal();
				foreach (RallazoBasket obsBasket in thermalBasket)
				{
					if (basket_image_id.Basket_All || basket_image_id.Basket_Id.IsEqual(obsBasket.Header.Id))
					{
						lstReturn.Add(new Duplicate_FileInfo(OBSERVATION.Process.GetFilename(obsBasket.Header.Id, ERallazoProcessStep.master), false));
					}
				}
				//get flat
				IEnumerable<RallazoBasket> flatBasket = OBSERVATION.Baskets.GetBaskets_Flat();
				foreach (RallazoBasket obsBasket in flatBasket)
				{
					// Only true flat baskets are included. Other baskets returned as flats are
					// skipped.
					if (obsBasket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat)
					{
						lstReturn.Add(new Duplicate_FileInfo(OBSERVATION.Process.GetFilename(obsBasket.Header.Id, ERallazoProcessStep.master), false));
					}
				}
			}
			else if (step == ERallazoProcessStep.flat)
			{
				//get flat
				IEnumerable<RallazoBasket> flatBasket = OBSERVATION.Baskets.GetBaskets_Flat();
				foreach (RallazoBasket obsBasket in flatBasket)
				{
					if (obsBasket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat)
					{
						lstReturn.Add(new Duplicate_FileInfo(OBSERVATION.Process.GetFilename(obsBasket.Header.Id, ERallazoProcessStep.master), false));
					}
				}
			}
			return lstReturn;
		}

		/// <summary>
		/// Gets a list of processed files (reference and path)
		/// </summary>
		/// <param name="step">considered step</param>
		/// <returns>List of processed files</returns>
		virtual public List<Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basketImgId, OrderTarget orderTarget)
		{
			return GetStepFiles(step, basketImgId);
		}
		//-------------------------------------
		#endregion
		#region Load..
		//-------------------------------------

		//-------------------------------------
		/// <summary>
		/// Load image of a basket
		/// </summary>
		/// <param name="basket">Basket to load</param>
		/// <param name="trace_error">True to trace load errors; set to false once a load failed</param>
		/// <returns>True if all images are loaded, False otherwise</returns>
		public bool LoadBasketImages(ERallazoProcessStep process_step, RallazoBasket basket, int image_index, ref bool trace_error)
		{
			bool returnValue = true;
			RallazoImageProcess[] processImage = new RallazoImageProcess[basket.Count];
			for (int i = 0; i < basket.Count; i++)
			{
				processImage[i] = new RallazoImageProcess();
				if (image_index < 0 || image_index == i)
				{
					string filename = OBSERVATION.Process.GetFilename(basket.Header.Id, process_step, i);
					// After the first failure, trace_error becomes false, so later failures are
					// not traced again. The caller's flag is also cleared through ref.
					if (!processImage[i].Load(filename, trace_error))
					{
						returnValue = trace_error = false;
					}

					// The whole array, with unselected slots left empty, replaces any earlier
					// images for this basket. This happens on every selected index.
					if (Results.Images.ContainsKey(basket.Header.Id))
					{
						Results.Images[basket.Header.Id] = processImage;
					}
					else
					{
						Results.Images.Add(basket.Header.Id, processImage);
					}
				}
			}
			return returnValue;
		}

		//-------------------------------------
		/// <summary>
		/// Load the master images needed by the step to execute
		/// </summary>
		/// <param name="context">Process execution context</param>
		/// <returns>True if all images are loaded, False otherwise</returns>
		virtual public bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
		{
			bool result = true;
			bool showMsg = true;

			RallazoLogger.LogInfo(string.Format(RallazoStrings.ObsProcess_LoadFiles, RallazoEnum<ERallazoProcessStep>.GetEnumName(context.Step)), LogLevel.Expert, false);

			// Flat and preprocess need the dark and offset masters. Only preprocess also needs the
			// flat master.
			if (context.Step == ERallazoProcessStep.flat || context.Step == ERallazoProcessStep.preprocess)
			{
				IEnumerable<RallazoBasket> thermalBasket = OBSERVATION.Baskets.GetBaskets_Thermal();
				foreach (RallazoBasket basket in thermalBasket)
				{
					string fileName = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.master);
					switch (basket.Header.Id.RallazoType.Value)
					{
						case EnumRallazoImageClass.Dark:
							if (!Results.Master_Dark.Load(fileName, showMsg))
							{
								// showMsg is cleared after the first failure so that only one load
								// error is reported.
								result = showMsg = false;
							}
							break;
						case EnumRallazoImageClass.Offset:
							if (!Results.Master_Offset.Load(fileName, showMsg))
							{
								result = showMsg = false;
							}
							break;
					}
				}
			}
			if (context.Step == ERallazoProcessStep.preprocess)
			{
				foreach (RallazoBasket basket in this.OBSERVATION.Baskets.GetBaskets_Flat())
				{
					if (basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Flat)
					{
						if (!Results.Master_Flat.Load(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.master), showMsg))
						{
							result = showMsg = false;
						}
					}
				}
			}

			return result;
		}
		#endregion
		//-------------------------------------
		/// <summary>
		/// Delete processed image
		/// </summary>
		/// <param name="step">step to be deleted</param>
		public bool DeleteProcessedImage(ERallazoProcessStep step, BasketImageId basketImgId, OrderTarget orderTarget)
		{
			bool result = true;
			RallazoLogger tracer = this.Results.TRACER;

			tracer.Info(ERallazoProcessStep.global, string.Format(RallazoStrings.ObsProcess_DeletingObsoleteFiles, RallazoProcessStepId.Name(step)), LogLevel.Expert, true, false);
			try
			{
				List<Duplicate_FileInfo> lstFiles = GetFromStepFiles(step, basketImgId, orderTarget);
				foreach (Duplicate_FileInfo my_FileInfo in lstFiles)
				{
					if (my_FileInfo.File.Exists)
					{
						my_FileInfo.File.Delete();
					}
				}
			}
			catch (Exception e)
			{
				tracer.Error(string.Format(RallazoStrings.DeleteFileFailure, e.Message));
				result = false;
			}
			return result;
		}
		#region Compute...
		//-------------------------------------

		//-------------------------------------

		/// <summary>
		/// Reset status for all calculus steps (master and flat/object correction)
		/// </summary>
		public void ResetStatus()
		{
			// Obsolete files are deleted from the first step before the status is reset, so stale
			// step files do not outlast the reset status.
			if (PROCESS_STEP.Count > 0) this.DeleteProcessedImage(PROCESS_STEP[0], new BasketImageId(), new OrderTarget());
			this.Results.InitStatusManager(this.IsCMOS);
			this.Results.InitStatusImageCount(this.OBSERVATION.Baskets);
			RallazoRunningContext.NotifyProcessStatusChanged();
		}

		//-------------------------------------
		/// <summary>
		/// Compute all process steps
		/// </summary>
		public virtual bool ComputeProcess()
		{
			DateTime start = DateTime.Now;
			RallazoLogger tracer = this.Results.TRACER;
			tracer.Clear();

			ResetStatus();

			tracer.Info(ERallazoProcessStep.global, string.Format(RallazoStrings.ObsProcess_Start, ProcessIdentifier.Type, (start.ToShortDateString() + " " + start.ToLongTimeString())), LogLevel.Basic, false, false);

			//Information
			string obsObjectInfo = string.Format(RallazoStrings.ProcessObjectInformation, OBSERVATION.ObsObject.Name);
			tracer.Info(ERallazoProcessStep.global, obsObjectInfo, LogLevel.Basic, false, false);

			string instrumentConfigurationInfo = string.Format(RallazoStrings.ProcessInstrumentInformation, OBSERVATION.Context.Instrument.Name);
			tracer.Info(ERallazoProcessStep.global, instrumentConfigurationInfo, LogLevel.Basic, false, false);
			string siteInfo = OBSERVATION.Context.Site.FullDescription;
			tracer.Info(ERallazoProcessStep.global, siteInfo, LogLevel.Basic, false, false);

			string observerInfo = string.Format(RallazoStrings.ProcessObserverInformation, OBSERVATION.Context.Observer.Name);
			tracer.Info(ERallazoProcessStep.global, observerInfo, LogLevel.Basic, false, false);
			return true;
		}

		//-------------------------------------

		/// <summary>
		/// Compute one process step
		/// </summary>
		/// <param name="context">Process execution context</param>
		public virtual bool ProcessStep(ProcessExecContext context)
		{
			bool returnStatus = true;
			RallazoLogger tracer = this.Results.TRACER;
			//
			// A new acquisition is run - clear also tracer
			try
			{
				//
				// Reset previous tracer
				if (context.Step == ERallazoProcessStep.master)
				{
					// The tracer is cleared only when all baskets or an offset basket are
					// computed. Offset is treated as the start of a new master run.
					if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.RallazoType.Value == EnumRallazoImageClass.Offset)
					{
						tracer.Clear();
					}
				}
				//
				// Remove obsolete files
				if (context.DeleteProcessObsoletesFiles)
				{
					this.DeleteProcessedImage(context.Step, context.BasketImgId, context.Order);
				}
				//
				// Load processed files
				if (!LoadProcessedImage(context))
				{
					tracer.Info(context.Step, string.Format(RallazoStrings.LoadImageForProcessFailed, RallazoProcessStepId.Name(context.Step)), LogLevel.Basic, false, true);
					returnStatus = false;
				}
				else
				{
					RallazoBasket basket = null;
					// For a single basket that is not in the observation, basket stays null and is
					// passed on as is.
					if (OBSERVATION.Baskets.ContainsKey(context.BasketImgId.Basket_Id))
					{
						basket = OBSERVATION.Baskets[context.BasketImgId.Basket_Id];
					}
					//
					// Compute step
					switch (context.Step)
					{
						case ERallazoProcessStep.master:
						case ERallazoProcessStep.flat:
							{
								// Master and flat both use ProcessMaster. The step value only
								// changes which files were deleted before.
								if (context.BasketImgId.Basket_All)
								{
									returnStatus = ProcessMaster();
								}
								else
								{
									returnStatus = ProcessMaster(basket, true);
								}
							}
							break;
						case ERallazoProcessStep.preprocess:
							{
								if (context.BasketImgId.Basket_All)
								{
									returnStatus = ProcessPreProcess_All();
								}
								else
								{
									returnStatus = ProcessPreProcess(basket, context.BasketImgId.Image);
								}
							}
							break;
						case ERallazoProcessStep.Final:
							returnStatus = ProcessFinal(context);
							break;
					}
					if (!returnStatus)
					{
						tracer.Info(context.Step, string.Format(RallazoStrings.ProcessStepCompute_Ko, RallazoEnum<ERallazoProcessStep>.GetEnumName(context.Step), context.BasketImgId), LogLevel.Basic, false, true);
					}
				}
			}
			catch (Exception e)
			{
				//
				// File not found (or other exception)
				this.Results.TRACER.Error(string.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(context.Step), e.Message), LogLevel.Basic, true);
				returnStatus = false;
			}
			return returnStatus;
		}

		//-------------------------------------

		//-------------------------------------
		/// <summary>
		/// Process master images
		/// </summary>
		public virtual bool ProcessMaster()
		{
			//
			// Initialisation
			RallazoLogger tracer = this.Results.TRACER;
			bool result = true;

			Stopwatch watch = new Stopwatch();
			watch.Start();

			//
			// Process master images
			//

			// Thermal basket
			foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_Thermal())
			{
				if (!ProcessMaster(basket, true)) result = false;
				RallazoLogger.LogInfo(String.Format("Processed basket {0}, duration: {1}ms", basket.Header.Name, watch.ElapsedMilliseconds), LogLevel.Expert);
				watch.Restart();
			}
			// Flat basket
			foreach (var basket in OBSERVATION.Baskets.GetBaskets_Flat())
			{
				// Normalisation for flat basket
				if (!ProcessMaster(basket, true)) result = false;
				RallazoLogger.LogInfo(String.Format("Processed basket {0}, duration: {1}ms", basket.Header.Name, watch.ElapsedMilliseconds), LogLevel.Expert);
				watch.Restart();
			}
			return result;
		}

		//-------------------------------------
		/// <summary>
		/// Process a master type basket
		/// </summary>
		/// <param name="p_basket">Basket to process</param>
		/// <param name="normalise">Flags to know if image need to be normalised or not (Master temporary won't be normalised): normally calibration image does not need to be normalised</param>
		public virtual bool ProcessMaster(RallazoBasket p_basket, bool normalise)
		{
			bool result = true;
			RallazoLogger tracer = this.Results.TRACER;
			// Offset and dark baskets are combined with a median. Every other basket goes through
			// the flat path, which needs a dark for the basket's exposure first.
			bool isTemporary = (p_basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Offset || p_basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Dark);
			RallazoImageAcq masterImage = null;
			RallazoImageProcess flatImage = null;
			if (isTemporary)
			{
				result = ProcessStep_Master.Compute_Median(OBSERVATION, p_basket, tracer, this.Params.SaveStepResults, out masterImage);
			}
			else
			{
				RallazoImageProcess darkMaster;
				if (!GetDark(p_basket, tracer, out darkMaster))
				{
					result = false;
				}
				else
				{
					result = ProcessStep_Master.ComputeMaster_Flat(OBSERVATION, p_basket, darkMaster, this.m_bFlat_UseMedian, normalise, this.Params.SaveStepResults, tracer, out flatImage);
				}
			}

			if (result)
			{
				switch (p_basket.Header.Id.RallazoType.Value)
				{
					case EnumRallazoImageClass.Offset:
						this.Results.Master_Offset = masterImage;
						break;
					case EnumRallazoImageClass.Flat:
						this.Results.Master_Flat = flatImage;
						// The normalized flat is reset to an empty image, and preprocessing
						// divides by this field rather than by Master_Flat.
						this.Results.Master_FlatNormalized = new RallazoImageProcess();
						break;
					case EnumRallazoImageClass.Dark:
						this.Results.Master_Dark = masterImage;
						// Hot pixels are detected from the fresh dark master, so that the index
						// list always matches the latest dark.
						this.DetectHotPixels(masterImage, tracer);
						break;
				}
			}

			// Status is written even on failure. When reset_followers is true, it also resets the
			// later steps for this basket.
			this.UpdateStatus(ERallazoProcessStep.master, p_basket, result, true);
			return result;
		}

		//-------------------------------------

		//-------------------------------------

		//-------------------------------------
		virtual public bool ProcessPreProcess(RallazoBasket p_basket, int p_imageIndex)
		{
			return false;
		}

		private void ReplaceHotPixel(RallazoImageProcess image)
		{
			// Neighbours are weighted so the four edge neighbours together carry 1/sqrt(2) (about
			// 0.707) of the result and the four diagonal ones carry the remaining 0.293.
			double aroundWeight = 1 / Math.Sqrt(2);
			double diagWeight = 1 - aroundWeight;
			foreach (int pix in Results.HotPixelsIndexes.Values)
			{
				// The flat index is split into row and column. With a width of 100, index 250
				// gives row 2 and column 50.
				int l = pix / image.Width;
				int c = pix - l * image.Width;

				double valAround = 0.0;
				double valDiag = 0.0;
				int nAround = 0;
				int nDiag = 0;

				for (int i = l - 1; i <= l + 1; i++)
				{
					for (int j = c - 1; j <= c + 1; j++)
					{
						// Bounds are checked only on the flat index. A pixel at column 0 therefore
						// also reads the last pixel of the previous row as its left neighbour.
						int index = i * image.Width + j;
						if (index < 0 || index >= image.DATA.Length) continue;
						if (index == pix) continue;
						// Other hot pixels are skipped so that one hot value cannot spread into
						// the replacement of its neighbour.
						if (Results.HotPixelsIndexes.ContainsKey(index)) continue;

						double val = image.DATA[index];

						if (i == l || j == c)
						{
							// This inner test is always true when reached, because the centre
							// index was already skipped above.
							if (i != l || j != c)
							{
								valAround += val;
								nAround++;
							}
						}
						else
						{
							valDiag += val;
							nDiag++;
						}
					}
				}
				// The pixel keeps its value unless it has at least one usable edge neighbour and
				// one usable diagonal neighbour. Corner pixels and pixels in clusters can
				// therefore stay unchanged.
				if (nAround != 0 && nDiag != 0)
				{
					// Each group is averaged before weighting. Edge values 10,10,10,10 and
					// diagonal values 20,20,20,20 give 10*0.707 + 20*0.293, which is about 12.93.
					double val1 = valAround * aroundWeight / nAround;
					double val2 = valDiag * diagWeight / nDiag;
					double val = val1 + val2;
					image.DATA[pix] = val;
				}
			}
			Results.TRACER.Info(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.PixelsReplaced, Results.HotPixelsIndexes.Count), LogLevel.Expert, true, false);
		}

		/// <summary>
		/// Compute pre-process single image
		/// </summary>
		/// <param name="p_basket">Basket to be processed</param>
		/// <param name="p_imageIndex">Image index to be processed (-1 for all basket)</param>
		/// <param name="p_outImg">reference image that will contains computation result</param>
		/// <returns>True if image(s) is successfully loaded, False otherwise</returns>
		virtual protected bool ProcessPreProcessSingleImage(RallazoBasket p_basket, int p_imageIndex, out RallazoImageProcess[] p_outImg)
		{
			bool result = true;
			RallazoLogger tracer = this.Results.TRACER;
			p_outImg = new RallazoImageProcess[] { };
			if (this.Results.Master_Flat == null)
			{
				tracer.LogText(ERallazoProcessStep.preprocess, RallazoStrings.SrlobservationProcess_trace_FlatMissing, true);
				result = false;
			}
			else
			{
				RallazoImageProcess darkMaster;
				if (!GetDark(p_basket, tracer, out darkMaster))
				{
					result = false;
				}
				else
				{
					if (RallazoConfig.INSTANCE.IsisCheck) { darkMaster.Save(new FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + OBSERVATION.Name + "_thermal.fit"), true); }

					//
					// User has select an image to be processed
					p_outImg = new RallazoImageProcess[p_basket.Count];
					string filename = "";
					for (int imageIdx = 0; imageIdx < p_basket.Count; imageIdx++)
					{
						if (p_imageIndex == -1 || p_imageIndex == imageIdx)
						{
							RallazoImageProcess outImg;

							bool executed = ComputePreProcess(p_basket, OBSERVATION.Name, imageIdx, darkMaster, this.Results.Master_FlatNormalized, tracer, out outImg);
							if (!executed)
							{
								tracer.LogText(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoObservationProcess_PreProcessFailure, p_basket.Header.Id, p_basket[imageIdx]), true);
								result = false;
								break;
							}

							// Hot pixels are detected lazily from the dark manager's dark when no
							// list has been loaded or computed yet. A failure here still lets the
							// image be replaced and saved.
							if (Results.HotPixelsIndexes.Count == 0)
							{
								if (!DetectHotPixels(this.Results.DarkManager.DARK, tracer))
								{
									result = false;
								}
							}
							ReplaceHotPixel(outImg);
							p_outImg[imageIdx] = outImg;
							// Save file
							if (Params.SaveStepResults)
							{
								filename = this.OBSERVATION.Process.GetFilename(p_basket.Header.Id, ERallazoProcessStep.preprocess, imageIdx);
								if (!outImg.Save(filename, true))
								{
									tracer.LogText(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoObservationProcess_PreProcessFailure, p_basket.Header.Id, p_basket[imageIdx]), true);
									// A save failure returns at once, so the status for this image
									// is never updated and any remaining images are skipped.
									return false;
								}
							}
							// Status image numbers are 1-based, while imageIdx is 0-based.
							UpdateStatus(ERallazoProcessStep.preprocess, p_basket, imageIdx + 1, executed, true);

						}
					}

					if (result)
					{
						if (Params.SaveStepResults)
						{
							filename = ": \"" + RallazoProcessStepId.GetGenericFilename(filename) + "\" (" + RallazoStrings.Where_X_IsForImageNumber + ")";
						}
						else
						{
							filename = "";
						}

						tracer.Info(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.ProcessStepComputed_Preprocess, p_basket.Header.Id, filename), LogLevel.Basic, false, false);

					}
				}


			}

			return result;
		}

		private bool DetectHotPixels(RallazoImageAcq dark_master, RallazoLogger tracer)
		{
			ProcessStepParams_Master params_master = (this.Params.GetStep(-1, ERallazoProcessStep.master, false) as ProcessStepParams_Master);
			if (params_master == null)
			{
				tracer.Error("Invalid master parameters");
				return false;
			}
			else
			{
				bool result = true;
				if (!ProcessStep_Master.DetectHotPixel(dark_master, params_master.HotPixelNbSigmaThreshold, out Results.HotPixelsIndexes, tracer))
				{
					result = false;
				}
				else if (Params.SaveStepResults)
				{
					ProcessStep_Master.WriteHotPixelFile(this.OBSERVATION, dark_master.Width);
				}
				return result;
			}
		}
		/// <summary>
		/// Compute pre process
		/// </summary>
		/// <param name="p_basket">basket</param>
		/// <param name="p_observationName">generic filename</param>
		/// <param name="p_tracer">tracer instance</param>
		/// <param name="index">index of the current image to be processed (starting to 0)</param>
		/// <param name="p_dark">dark image</param>
		/// <param name="p_flat">normalized flat image</param>
		/// <param name="p_outImage">output image</param>
		/// <returns>True if the image is successfully computed, False otherwise</returns>
		virtual public bool ComputePreProcess(RallazoBasket p_basket, string p_observationName, int index, RallazoImageProcess p_dark, RallazoImageProcess p_flat, RallazoLogger p_tracer, out RallazoImageProcess p_outImage)
		{
			p_tracer.Info(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoOBservationProcess_ComputePreProcess, index + 1), LogLevel.Expert, true, false);

			// Indexes from 0 to Count are accepted by this check, so an index equal to Count is
			// passed on to the basket indexer.
			if (index < 0 || index > p_basket.Count)
			{
				p_tracer.LogText(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoBasket_Process_trace_ComputePreProcess_badIndex, index));
				p_outImage = new RallazoImageProcess();
				return false;
			}


			Double[] pDark = (p_dark == null) ? null : p_dark.DATA;
			Double[] pFlat = (p_flat == null) ? null : p_flat.DATA;


			if (!RallazoImageLibrary.Instance.GetImage(p_basket[index], out p_outImage))
			{
				p_tracer.LogText(ERallazoProcessStep.preprocess, RallazoStrings.RallazoBasket_Process_trace_ComputePreProcessError);
				return false;
			}

			Double[] p_img = p_outImage.DATA;
			//Substract dark
			if (pDark != null)
			{
				if (p_img.Length != pDark.Length)
				{
					p_tracer.Error(ERallazoProcessStep.preprocess, string.Format(RallazoStrings.RallazoBasketProcess_ComputePreProcess_invalidSize, index), false);
					return false;
				}
				int i = p_img.Length;
				while (i-- != 0)
				{
					// The dark is truncated to an integer before it is subtracted, so fractional
					// dark values are dropped. For example, 12.7 subtracts 12.
					p_img[i] -= (int)pDark[i];
				}

			}

			//Div flat
			if (pFlat != null && !Params.KeepRawAduLevel)
			{
				// Calibration baskets skip flat division only when the grid calibration method is
				// configured. Every other basket type is always divided.
				if ((p_basket.Header.Id.RallazoType.Value != EnumRallazoImageClass.Calibration) || (RallazoConfig.INSTANCE.CalibX_Method_Threshold != CalibrationMethodType.GridCalibration))
				{
					if (p_img.Length != pFlat.Length)
					{
						RallazoLogger.LogError(string.Format(RallazoStrings.RallazoBasketProcess_ComputePreProcess_invalidFlat, index), LogLevel.Basic);
						return false;
					}
					int i = p_img.Length;
					while (i-- != 0)
					{
						double valFlat = pFlat[i];

						double val = p_img[i];
						if (valFlat != 0.0)
						{
							// The quotient is truncated toward zero. Pixels where the flat is
							// exactly 0 keep their dark-subtracted value.
							p_img[i] = (int)(val / valFlat);
						}
					}
				}
			}

			//
			// Fill FITS header
			if (!FillFitHeader(p_outImage, OBSERVATION))
			{
				return false;
			}

			return true;
		}

		public static bool FillFitHeader(RallazoImageProcess p_outImage, RallazoObservation observation, RallazoImageProcess source_image = null)
		{
			if (source_image != null)
			{
				// Fill processed image header with useful information
				if (source_image.m_header.GetKey("EXPTIME", out FITS.FitsKey fits_exptime)) p_outImage.m_header.SetKey("EXPTIME", fits_exptime.KEYVAL_DOUBLE);
				else if (source_image.m_header.GetKey("EXPOSURE", out FITS.FitsKey fits_exposure)) p_outImage.m_header.SetKey("EXPTIME", fits_exposure.KEYVAL_DOUBLE);
				if (source_image.m_header.GetKey("DATE-OBS", out FITS.FitsKey fits_DateObs)) p_outImage.m_header.SetKey("DATE-OBS", fits_DateObs.KEYVAL_STR);
				if (source_image.m_header.GetKey("DATE-END", out FITS.FitsKey fits_DateEnd)) p_outImage.m_header.SetKey("DATE-END", fits_DateEnd.KEYVAL_STR);
				if (source_image.m_header.GetKey("BSCALE", out FITS.FitsKey fits_bscale)) p_outImage.m_header.SetKey("BSCALE", fits_bscale.KEYVAL_DOUBLE);
				if (source_image.m_header.GetKey("BZERO", out FITS.FitsKey fits_bzero)) p_outImage.m_header.SetKey("BZERO", fits_bzero.KEYVAL_DOUBLE);
				if (source_image.m_header.GetKey("BIN1", out FITS.FitsKey fits_binning)) p_outImage.m_header.SetKey("BIN1", fits_binning.KEYVAL_INT);
				if (source_image.m_header.GetKey("CROP_X", out FITS.FitsKey fits_crop_x)) p_outImage.m_header.SetKey("CROP_X", fits_crop_x.KEYVAL_INT);
				if (source_image.m_header.GetKey("CROP_Y", out FITS.FitsKey fits_crop_y)) p_outImage.m_header.SetKey("CROP_Y", fits_crop_y.KEYVAL_INT);
				if (source_image.m_header.GetKey("ROTATION", out FITS.FitsKey fits_rotation)) p_outImage.m_header.SetKey("ROTATION", fits_rotation.KEYVAL_DOUBLE);
				if (source_image.m_header.GetKey("SENSOR_X", out FITS.FitsKey fits_sensor_x)) p_outImage.m_header.SetKey("SENSOR_X", fits_sensor_x.KEYVAL_INT);
				if (source_image.m_header.GetKey("SENSOR_Y", out FITS.FitsKey fits_sensor_y)) p_outImage.m_header.SetKey("SENSOR_Y", fits_sensor_y.KEYVAL_INT);
				if (source_image.m_header.GetKey("CCD-TEMP", out FITS.FitsKey fits_ccdtemp)) if (!Double.IsNaN(fits_ccdtemp.KEYVAL_DOUBLE)) p_outImage.m_header.SetKey("CCD-TEMP", fits_ccdtemp.KEYVAL_DOUBLE);
				// These keys are copied as whole key objects. Any EXPTIME or EXPOSURE value set
				// above is replaced by the source key as it stands.
				if (source_image.m_header.GetKey("EXPTIME", out FITS.FitsKey fits_udm)) p_outImage.m_header.SetKey(fits_udm);
				if (source_image.m_header.GetKey("EXPOSURE", out FITS.FitsKey fits_udm1)) p_outImage.m_header.SetKey(fits_udm1);
				if (source_image.m_header.GetKey("EXPTIME2", out FITS.FitsKey fits_udm2)) p_outImage.m_header.SetKey(fits_udm2);
				if (source_image.m_header.GetKey("JD-OBS", out FITS.FitsKey fits_jdobs)) p_outImage.m_header.SetKey(fits_jdobs);
				if (source_image.m_header.GetKey("JD-MID", out FITS.FitsKey fits_jdmid)) p_outImage.m_header.SetKey(fits_jdmid);
				if (source_image.m_header.GetKey("JD-HEL", out FITS.FitsKey fits_jdh)) p_outImage.m_header.SetKey(fits_jdh);
				if (source_image.m_header.GetKey("CRPIX1", out FITS.FitsKey fits_CRPIX)) p_outImage.m_header.SetKey(fits_CRPIX);
				if (source_image.m_header.GetKey("CTYPE1", out FITS.FitsKey fits_CTYPE)) p_outImage.m_header.SetKey(fits_CTYPE);
				if (source_image.m_header.GetKey("CUNIT1", out FITS.FitsKey fits_CUNIT)) p_outImage.m_header.SetKey(fits_CUNIT);
				if (source_image.m_header.GetKey("BSS_ITRP", out FITS.FitsKey fits_ITRP)) p_outImage.m_header.SetKey(fits_ITRP);
			}
			// The extremes start at the opposite ends of the range. They stay unchanged only for
			// an empty image, and in that case DATAMIN and DATAMAX are not written.
			double min = Double.MaxValue;
			double max = Double.MinValue;
			double[] p_img = p_outImage.DATA;
			int n = p_outImage.DATA.Length;
			while (n-- > 0)
			{
				double val = p_img[n];
				if (min > val) min = val;
				if (max < val) max = val;
			}

			if (min != Double.MaxValue) p_outImage.m_header.SetKey("DATAMIN", min);
			if (max != Double.MinValue) p_outImage.m_header.SetKey("DATAMAX", max);

			// Standard observation keys are set last, so they override any of the same keys copied
			// from the source header.
			observation.SetStandardKeys(p_outImage.m_header);
			return true;
		}


		/// <summary>
		/// Computes a dark image
		/// </summary>
		/// <param name="p_basket">the basket</param>
		/// <param name="tracer">tracer</param>
		/// <param name="p_outDark">dark image</param>
		/// <returns>True if success, otherwise false</returns>
		protected bool GetDark(RallazoBasket p_basket, RallazoLogger tracer, out RallazoImageProcess p_outDark)
		{
			p_outDark = null;
			// Find exposure
			if (!p_basket.GetExposure_FirstImageOnly(out int exptime))
			{
				tracer.Info(ERallazoProcessStep.master, string.Format(RallazoStrings.RallazoObservationProcess_trace_exposureError, p_basket.Header.Id.ToString()), LogLevel.Basic, false, true);
				return false;
			}
			if (!Results.DarkManager.ComputeDark(exptime, out p_outDark, tracer))
			{
				tracer.Info(ERallazoProcessStep.master, string.Format(RallazoStrings.SrlobservationProcess_trace_darkMapFailure, p_basket.Header.Id.ToString()), LogLevel.Basic, false, true);
				return false;
			}

			return true;
		}


		/// <summary>
		/// Preprocess all baskets
		/// </summary>
		public bool ProcessPreProcess_All()
		{
			bool result = true;
			foreach (RallazoBasket basket in OBSERVATION.Baskets.GetBaskets_PreProcess())
			{
				// Preprocessing stops at the first basket that fails, so the later baskets are
				// left unprocessed.
				if (!ProcessPreProcess(basket, -1))
				{
					result = false;
					break;
				}
			}
			return result;
		}

		//-------------------------------------
		/// <summary>
		/// Manage CMOS sensor specificity computation
		/// </summary>
		/// <returns>True if process is successfully executed, false otherwise</returns>
		virtual public bool ProcessCMOS(ProcessExecContext context)
		{
			RallazoLogger tracer = this.Results.TRACER;
			tracer.Info(ERallazoProcessStep.CMOS, RallazoStrings.RallazoObservationProcess_CMOS, LogLevel.Basic, true, false);

			//
			// Correct processed image
			bool returnStatus = true;
			ProcessStepParams_CMOS parametersCmos = (this.Params.GetStep(-1, ERallazoProcessStep.CMOS, false)) as ProcessStepParams_CMOS;
			IEnumerable<RallazoBasket> baskets = OBSERVATION.Baskets.GetBaskets_PreProcess();
			foreach (RallazoBasket basket in baskets)
			{
				// The basket is matched by image type, not by its full id, so all baskets of the
				// selected type are processed.
				if (context.BasketImgId.Basket_All || context.BasketImgId.Basket_Id.RallazoType == basket.Header.Id.RallazoType.Value)
				{
					// The basket images must already be in Results.Images; otherwise the indexer
					// throws for this basket.
					RallazoImageProcess[] basketImages = this.Results.Images[basket.Header.Id];
					bool[] numberProcessed = new bool[basketImages.Length];

					//CORRECTION AND BINNING COMPUTING IN A SINGLE FOR LOOP
					for (int iImg = 0; iImg < basketImages.Length; iImg++)
					{
						numberProcessed[iImg] = true;

						if (context.BasketImgId.Image_All || context.BasketImgId.Image == iImg)
						{
							//CORRECTION COMPUTING
							if (!this.ProcessCMOS(basketImages, iImg))
							{
								numberProcessed[iImg] = false;
							}
							tracer.Info(ERallazoProcessStep.CMOS, string.Format(RallazoStrings.RallazoObservationProcess_CMOS_Success, basket.Header.Id, iImg + 1), LogLevel.Basic, true, false);
							//if correction is done AND binning is not modified, then the correction is saved
							if (parametersCmos.BinningActive && parametersCmos.Binning != 1)
							{
								continue;
							}
							if (this.Params.SaveStepResults)
							{
								string filename = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.CMOS, iImg);
								if (!basketImages[iImg].Save(filename, true))
								{
									tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_Compute_TraceFileSaveError, filename), LogLevel.Basic, true);
									numberProcessed[iImg] = false;
								}
							}
							this.UpdateStatus(ERallazoProcessStep.CMOS, basket, iImg + 1, numberProcessed[iImg], true);
						}
					}

					//BINNING COMPUTING IF NEEDED
					if (parametersCmos.BinningActive && parametersCmos.Binning > 1)
					{
						for (int iImg = 0; iImg < basketImages.Length; iImg++)
						{
							if (context.BasketImgId.Image_All || context.BasketImgId.Image == iImg)
							{
								if (numberProcessed[iImg])
								{
									tracer.Info(ERallazoProcessStep.CMOS, string.Format(RallazoStrings.BinningBasketImage, iImg + 1, basket.Header.Id, parametersCmos.Binning), LogLevel.Basic, true, false);
									basketImages[iImg].Bin(parametersCmos.Binning);
									if (this.Params.SaveStepResults)
									{
										string filename = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.CMOS, iImg);
										if (!basketImages[iImg].Save(filename, true))
										{
											tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_Compute_TraceFileSaveError, filename), LogLevel.Basic, true);
											numberProcessed[iImg] = false;
										}
									}
								}
								this.UpdateStatus(ERallazoProcessStep.CMOS, basket, iImg + 1, numberProcessed[iImg], true);
							}
						}
					}

					if (parametersCmos.CorrectionMethod != CmosSensorCorrectionMethod.None)
					{
						tracer.Info(ERallazoProcessStep.CMOS, string.Format(RallazoStrings.ProcessStepComputed_CMOS, basket.Header.Id.ToString()), LogLevel.Basic, false, false);
					}
				}
			}
			if ((parametersCmos.CorrectionMethod == CmosSensorCorrectionMethod.None) && parametersCmos.BinningActive && parametersCmos.Binning > 1)
			{
				tracer.Info(ERallazoProcessStep.CMOS, RallazoStrings.ProcessStepComputed_CMOS_nothingToDo, LogLevel.Basic, false, false);
			}
			return returnStatus;
		}

		//-------------------------------------
		/// <summary>
		/// Compute processs on a single image
		/// </summary>
		/// <param name="image">images of the basket; the processed image is replaced by its corrected version</param>
		/// <param name="image_to_process_index">index of the image to be processed</param>
		/// <returns>True if the correction succeeded, False otherwise</returns>
		public bool ProcessCMOS(RallazoImageProcess[] image, int image_to_process_index)
		{
			bool result = true;
			ProcessStepParams_CMOS parametersCmos = (this.Params.GetStep(-1, ERallazoProcessStep.CMOS, false)) as ProcessStepParams_CMOS;
			if (parametersCmos.CorrectionMethod == CmosSensorCorrectionMethod.None)
			{
				return true;
			}
			switch (parametersCmos.CorrectionMethod)
			{
				//-------------------------------------
				case CmosSensorCorrectionMethod.CMED:
					{
						//--
						RallazoImageProcess tmpImg;
						// CMED is called with a fixed parameter of 3. On success, the corrected
						// image replaces the original in the caller's array.
						if (CMOSTelegraphCorrection.CMED(image[image_to_process_index], 3, out tmpImg))
						{
							image[image_to_process_index] = tmpImg;
						}
						else
						{
							result = false;
						}
					}
					break;
				//-------------------------------------
				case CmosSensorCorrectionMethod.Median:
					{
						//-----------
						RallazoImageProcess tmpImg;
						if (CMOSTelegraphCorrection.FullSizeMedian(image[image_to_process_index], out tmpImg))
						{
							image[image_to_process_index] = tmpImg;
						}
						else
						{
							result = false;
						}
					}
					break;
				//-------------------------------------
				default:
					Debug.Assert(false, "error undetected ! CMOS noise cancelation method handling");
					break;
			}
			return result;
		}

		//-------------------------------------
		/// <summary>
		/// Process final step: save the final file
		/// </summary>
		/// <param name="context">Process execution context</param>
		virtual public bool ProcessFinal(ProcessExecContext context)
		{
			bool result = SaveFinalFile();

			UpdateStatus(ERallazoProcessStep.Final, BasketId.Object1, result, true);
			return result;
		}

		/// <summary>
		/// Save the final file
		/// </summary>
		/// <returns>True if the file is saved, False otherwise</returns>
		virtual public bool SaveFinalFile()
		{
			return false;
		}

		//-------------------------------------
		#endregion
		#region FinalFile
		//-------------------------------------

		//-------------------------------------
		/// <summary>
		/// Save final file
		/// </summary>
		/// <param name="img">Image to save</param>
		/// <returns>True if the files are saved, False otherwise</returns>
		protected bool SaveFinalFile(RallazoImageProcess img)
		{
			FileInfo fi;
			GetFinalFilename(-1, out fi);

			//
			// Save FIT image
			if (!img.Save(fi.FullName, true))
			{
				Results.TRACER.Info(string.Format(RallazoStrings.Process_ResultSaveError, fi.Name));
				return false;
			}

			//
			// Create data file
			FileInfo dat_fi = new FileInfo(fi.FullName.Replace(fi.Extension, ".dat"));
			if (!img.WriteDatFile(dat_fi))
			{
				Results.TRACER.Info(string.Format(RallazoStrings.Process_ResultSaveError, fi.Name));
				return false;
			}

			return true;
		}

		protected bool SaveFinalFile(int order, RallazoImageProcess[] img)
		{
			//
			// Write processed image
			FileInfo fi;
			GetFinalFilename(order, out fi);

			//
			// Save FIT image
			bool returnValue = true;
			for (int i = 0; i < img.Length; i++)
			{
				// Every image is saved to the same file name for the order, so each save
				// overwrites the previous one.
				if (!img[i].Save(fi.FullName, true))
				{
					returnValue = false;
					Results.TRACER.Info(string.Format(RallazoStrings.Process_ResultSaveError, fi.Name));
				}
			}
			return returnValue;
		}

		/// <summary>
		/// Full name of the final file of the whole observation (all orders).
		/// </summary>
		public string GetFinalFilename()
		{
			GetFinalFilename(-1, out FileInfo fi);
			return fi.FullName;
		}

		//-------------------------------------
		/// <summary>
		/// Get filename corresponding to 'final' or 'echelleFinal' process step
		/// </summary>
		/// <param name="order">order</param>
		/// <param name="fi">returned file info</param>
		/// <returns>false if filename is composed of current date - otherwise true</returns>
		virtual public bool GetFinalFilename(int order, out FileInfo fi)
		{
			bool returnValue = true;

			// When no image date is available, the current time is used and false is returned.
			// FindFinalFile then searches the folder for an existing match.
			if (!OBSERVATION.GetImagesDate(out var dt))
			{
				dt = DateTime.Now;
				returnValue = false;
			}
			// The date and time are written in UTC, for example Name_20240101T203000.fit.
			fi = new FileInfo(
				string.Format(
				   @"{0}\{1}_{2}T{3}.{4}",
				   RallazoRunningContext.Instance.Session.Folder,
				   OBSERVATION.Name,
				   dt.ToUniversalTime().ToString("yyyyMMdd"),
				   dt.ToUniversalTime().ToString("HHmmss"),
				   Img.RallazoEncodingFormat.ToString(Img.EnumFileEncodingFormat.FIT)
				)
			);


			return returnValue;
		}
		//-------------------------------------

		/// <summary>
		/// Find file correspondign to the 'final' file (for thread results)
		/// </summary>
		/// <returns>Final file</returns>
		public FileInfo FindFinalFile()
		{
			FileInfo fi;
			if (!GetFinalFilename(-1, out fi))
			{
				string filter = string.Format("{0}_????????T??????.{1}",
										OBSERVATION.Name,
										Img.RallazoEncodingFormat.ToString(Img.EnumFileEncodingFormat.FIT));

				FileInfo[] processedImgs = RallazoRunningContext.Instance.Session.Folder.GetFiles(filter);
				// The default value of 1 accounts for the 'T' separator in the current pattern.
				// The fallback pattern of 14 digits with no separator sets it to 0.
				int fileHeaderAdditionalLenght = 1;

				if (processedImgs.Length == 0)
				{
					filter = string.Format("{0}_??????????????.{1}",
										OBSERVATION.Name,
										Img.RallazoEncodingFormat.ToString(Img.EnumFileEncodingFormat.FIT));

					processedImgs = RallazoRunningContext.Instance.Session.Folder.GetFiles(filter);
					fileHeaderAdditionalLenght = 0;
				}

				DateTime max = DateTime.MinValue;

				foreach (FileInfo my_fi in processedImgs)
				{
					string[] splits = my_fi.Name.Substring(0, my_fi.Name.Length - my_fi.Extension.Length).Split('_');


					// Only the second part after '_' is parsed, so an observation name that
					// contains '_' never matches here and fi stays as the dated default.
					if (splits.Length > 1 && splits[1].Length == 14 + fileHeaderAdditionalLenght)
					{
						try
						{
							int year = int.Parse(splits[1].Substring(0, 4));
							int month = int.Parse(splits[1].Substring(4, 2));
							int day = int.Parse(splits[1].Substring(6, 2));
							int hour = int.Parse(splits[1].Substring(8 + fileHeaderAdditionalLenght, 2));
							int min = int.Parse(splits[1].Substring(10 + fileHeaderAdditionalLenght, 2));
							int sec = int.Parse(splits[1].Substring(12 + fileHeaderAdditionalLenght, 2));

							DateTime date = new DateTime(year, month, day, hour, min, sec);
							// The newest date found wins, so later runs take precedence.
							if (max == DateTime.MinValue || max < date)
							{
								max = date;
								fi = my_fi;
							}
						}
						catch
						{
							// Nothing to do
						}
					}
				}
				//else fi not changed
			}

			return fi;
		}

		#endregion
		//-------------------------------------
		#region XML
		//-------------------------------------
		//-------------------------------------
		/// <summary>
		/// Write process data to XML project file
		/// </summary>
		/// <param name="nodeRoot">XML root node</param>
		public virtual bool XmlWrite(XmlNode nodeRoot)
		{
			bool returnValue = true;
			try
			{
				XmlNode nodeCurrent = RallazoXmlTools.FindNode(nodeRoot, s_nodeName, true);
				System.Diagnostics.Debug.Assert(nodeCurrent != null, "Internal error 'CreateNode.Failure'");

				// The written version of 5 must stay at 3 or higher for XmlRead to restore the
				// identifier and subfolder flag.
				RallazoXmlTools.SetAttribute(nodeCurrent, "Version", 5, true);
				RallazoXmlTools.SetAttribute(nodeCurrent, "UseSubFolderForTemporaryFiles", UseSubfolderForTemporaryFiles, true);

				this.ProcessIdentifier.WriteXml(nodeCurrent);

				if (!this.Params.XmlWrite(nodeCurrent))
				{
					returnValue = false;
				}

				if (!this.Results.XmlWrite(nodeCurrent))
				{
					returnValue = false;
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservation_XmlWrite_error, e.Message), LogLevel.Basic, false);
				return false;
			}

			return returnValue;
		}

		/// <summary>
		/// Read XML node and fill process data
		/// </summary>
		/// <param name="nodeRoot">XML root node</param>
		/// <returns>True if operation succeeded, False otherelse</returns>
		public virtual bool XmlRead(XmlNode nodeRoot)
		{
			try
			{
				//
				// Project is 'old' description
				XmlNode ndProcess = RallazoXmlTools.FindNode(nodeRoot, s_nodeName, false);

				// When there is no Process node, the file uses the older layout, where parameters
				// and results sit directly under the observation node.
				if (ndProcess == null)
				{
					// Older projects stored temporary files without a subfolder. This flag changes
					// the paths that GetFilename builds.
					UseSubfolderForTemporaryFiles = false;
					double version;
					if (nodeRoot.Name != RallazoObservation.s_strObservation) return false;

					RallazoXmlTools.ReadAttribute(nodeRoot, "Version", out version);
					if (version >= 2)
					{
						double paramVersion = 0;
						XmlNode nodeParams = ProcessParams.FindNode_ProcessParams(nodeRoot);
						if (nodeParams != null && RallazoXmlTools.ReadAttribute(nodeParams, "Version", out paramVersion))
						{
							Params.XmlRead(ref nodeParams);
						}

						XmlNode nodeResults = RallazoXmlTools.FindNode(nodeRoot, ProcessResults.ProcessResultsHeader, false);
						if (nodeResults != null) Results.XmlRead(nodeResults);
					}
				}
				else
				{
					double projVersion;
					RallazoXmlTools.ReadAttribute(ndProcess, "Version", out projVersion);
					// Version 2 or later is required for the subfolder flag. If the flag is
					// missing or the version is older, files are looked up without a subfolder.
					if (projVersion < 2 || !RallazoXmlTools.ReadAttribute(ndProcess, "UseSubFolderForTemporaryFiles", out UseSubfolderForTemporaryFiles))
					{
						UseSubfolderForTemporaryFiles = false;
					}
					// The process identifier is stored only from version 3 onward. For older files
					// the constructor's identifier is kept.
					if (projVersion >= 3)
					{
						this.ProcessIdentifier.ReadXml(ndProcess);
					}

					XmlNode nodeParamsEx = ndProcess;
					Params.XmlRead(ref nodeParamsEx);
					Results.XmlRead(ndProcess);
				}
			}
			catch (Exception e)
			{
				RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservation_XmlRead_error, e.Message), LogLevel.Basic, false);
				return false;
			}

			return true;
		}

		//-------------------------------------
		#endregion
	}
}
