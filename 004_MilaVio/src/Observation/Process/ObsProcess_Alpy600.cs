/*
 * Runs the Alpy 600 spectroscopic reduction chain on an observation's baskets, extending the
 * generic ObsProcess with geometry correction, spectrum extraction, stacking, wavelength
 * calibration, instrument-response correction, scaling and cropping. ComputeProcess drives the
 * full run in a fixed order: master, preprocess, optional CMOS, then each Alpy step. It stops at
 * the first step that fails, while ProcessStep reruns a single step chosen by a
 * ProcessExecContext. Per-image steps work on the image arrays in Results.Images, keyed by basket
 * id; from stacking on, work moves to the two spectra SpectrumObject and SpectrumCalibration in
 * ResultsAlpy. LoadProcessedImage reads back what the previous step saved so that one step can run
 * on its own, and observation saving is held off during a run and done once at its end.
 */
using MilaVio.Common;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Img;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Step.CalibX;
using MilaVio.Observation.Process.Step.CalibY;
using MilaVio.Observation.Process.Step.Crop;
using MilaVio.Observation.Process.Step.Extraction;
using MilaVio.Observation.Process.Step.Geometry;
using MilaVio.Observation.Process.Step.Master;
using MilaVio.Observation.Process.Step.Scaling;
using MilaVio.Observation.Process.Step.Stack;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using static MilaVio.Observation.Process.Params.ProcessParams_Alpy;

namespace MilaVio.Observation.Process
{
  public class ObsProcess_Alpy600 : ObsProcess
  {
    /// <summary>
    /// Casts with as, so it yields null if Results holds another results type; the processing
    /// methods below dereference it without a check, so Results must stay a ProcessResults_Alpy600.
    /// </summary>
    public ProcessResults_Alpy600 ResultsAlpy
    {
      get { return Results as ProcessResults_Alpy600; }
    }

    /// <summary>
    /// Same cast rule as ResultsAlpy: null if Params is not a ProcessParams_Alpy.
    /// </summary>
    public ProcessParams_Alpy ParamsAlpy
    {
      get { return Params as ProcessParams_Alpy; }
    }

    /// <summary>
    /// Uses the Alpy600 process id; the second constructor lets a caller pass another id while
    /// keeping the same step chain and defaults.
    /// </summary>
    public ObsProcess_Alpy600(RallazoObservation p_observation)
      : this(p_observation, RallazoProcessId.Alpy600)
    {
    }

    public ObsProcess_Alpy600(RallazoObservation p_observation, RallazoProcessId process_id)
      : base(p_observation, process_id)
    {
      // Appends the Alpy steps after any steps the base constructor registered, in the same order
      // ComputeProcess runs them.
      m_lstProcessStep.Add(ERallazoProcessStep.geometry);
      m_lstProcessStep.Add(ERallazoProcessStep.extraction);
      m_lstProcessStep.Add(ERallazoProcessStep.stack);
      m_lstProcessStep.Add(ERallazoProcessStep.calibX);
      m_lstProcessStep.Add(ERallazoProcessStep.calibIR);
      m_lstProcessStep.Add(ERallazoProcessStep.Scale);
      m_lstProcessStep.Add(ERallazoProcessStep.Crop);
      m_lstProcessStep.Add(ERallazoProcessStep.Final);

      //*******
      //On utilise les paramètres par défaut de Privito, au lancement. Il sera possible de les modifier dans les fenêtres de paramètres.
      Params = RallazoRunningContext.Instance.PARAMS_ALPY.Duplicate() as ProcessParams_Alpy;
      // Results starts empty; images and spectra fill in as steps run or as LoadProcessedImage
      // reads them back from files.
      Results = new ProcessResults_Alpy600();
    }

    public override bool IsSubStep(ERallazoProcessStep step)
    {
      // Relies on the enum's numeric order: every value from extraction through calibY counts, so
      // any step declared between those two is a sub-step as well; anything else falls back to the
      // base rule.
      if (step == ERallazoProcessStep.geometry ||
      step >= ERallazoProcessStep.extraction && step <= ERallazoProcessStep.calibY ||
      step == ERallazoProcessStep.calibX ||
      step == ERallazoProcessStep.calibIR)
      {
        return true;
      }
      return base.IsSubStep(step);
    }

    public override ObsProcess CreateInstance()
    {
      // Built through the one-argument constructor, so the new instance always gets the Alpy600
      // process id and fresh default parameters from the running context, not this instance's
      // Params.
      return new ObsProcess_Alpy600(this.OBSERVATION);
    }

    public override bool LoadProcessedImage(ProcessExecContext context, bool final_step = false)
    {
      // The base handles its own steps first; the switch then maps the context step to its
      // predecessor, whose saved output is loaded. It also decides whether whole baskets of images
      // or single spectra are read. For example, a Scale context loads only the object spectrum
      // saved by calibIR. Returns false if the base or any load fails; final_step is not used
      // here.
      bool bSuccess = true;
      bool bBasketSucccess = true;
      // Works on a copy so the caller's context is left unchanged when the extraction case sets
      // Image_All.
      ProcessExecContext ctx_step = context.Duplicate();
      if (base.LoadProcessedImage(ctx_step) == false)
        bSuccess = false;

      //********************
      //Specific Alpy 600
      ERallazoProcessStep step = ERallazoProcessStep.unknown; //Previous step
      // True means per-image arrays are reloaded through LoadBasketImages; false means the step
      // reads the stacked spectra instead.
      bool bIsBasket = true;          //Handle baskets by default
      // Once false, calibration baskets are skipped entirely and only the object spectrum is
      // loaded.
      bool bIsCalibrationBasket = true;  //Handle calibration by default
      switch (ctx_step.Step)
      {
        // Steps outside this switch, such as preprocess or master, leave step as unknown and load
        // nothing beyond what the base did.
        case ERallazoProcessStep.CMOS:
          step = ERallazoProcessStep.preprocess;
          break;

        case ERallazoProcessStep.geometry:
          // Geometry straightens the CMOS-corrected images on a CMOS sensor, the pre-processed
          // ones otherwise.
          step = (this.IsCMOS) ? ERallazoProcessStep.CMOS : ERallazoProcessStep.preprocess;
          break;

        // Extraction reloads every geometry-corrected image of the basket, whatever single image
        // the context named.
        case ERallazoProcessStep.extraction:
          step = ERallazoProcessStep.geometry;
          ctx_step.BasketImgId.Image_All = true;
          break;

        case ERallazoProcessStep.stack:
          step = ERallazoProcessStep.extraction;
          break;

        // calibX works on stacked spectra, so it reads the object and calibration spectra saved by
        // stack rather than image arrays.
        case ERallazoProcessStep.calibX:
          step = ERallazoProcessStep.stack;
          bIsBasket = false;
          break;

        // From calibIR on, both flags are false, so only the object spectrum is loaded.
        case ERallazoProcessStep.calibIR:
          step = ERallazoProcessStep.calibX;
          bIsBasket = false;
          bIsCalibrationBasket = false;
          break;

        case ERallazoProcessStep.Scale:
          step = ERallazoProcessStep.calibIR;
          bIsBasket = false;
          bIsCalibrationBasket = false;
          break;

        case ERallazoProcessStep.Crop:
          step = ERallazoProcessStep.Scale;
          bIsBasket = false;
          bIsCalibrationBasket = false;
          break;

        case ERallazoProcessStep.Final:
          step = ERallazoProcessStep.Crop;
          bIsBasket = false;
          bIsCalibrationBasket = false;
          break;
      }

      //Load
      if (step != ERallazoProcessStep.unknown)
      {
        //***********
        //Load Baskets
        List<Basket.RallazoBasket> allBaskets = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
        // A basket is taken when the context covers all baskets or the basket's class matches the
        // context basket's class; calibration baskets are also dropped when bIsCalibrationBasket
        // is false.
        foreach (Basket.RallazoBasket basket in allBaskets)
        {
          if (ctx_step.BasketImgId.Basket_All ||
            ctx_step.BasketImgId.Basket_Id.RallazoType.Value == basket.Header.Id.RallazoType.Value)
          {
            if (bIsCalibrationBasket == true || basket.Header.Id.RallazoType.Value != EnumRallazoImageClass.Calibration)
            {
              if (bIsBasket)
              {
                // bBasketSucccess is passed by reference and, once false, stays false for the
                // remaining baskets; only bSuccess decides the return value.
                if (!this.LoadBasketImages(step, basket, ctx_step.BasketImgId.Image, ref bBasketSucccess))
                  bSuccess = false;
              }
              else
              {
                switch (basket.Header.Id.RallazoType.Value)
                {
                  // The object spectrum is read from the file named for the predecessor step; a
                  // failed load also clears bBasketSucccess, which is then handed to later loads.
                  case EnumRallazoImageClass.Object:
                    //*******
                    // Object
                    if (!ResultsAlpy.SpectrumObject.Load(this.OBSERVATION.Process.GetFilename(basket.Header.Id, step), bBasketSucccess))
                      bSuccess = bBasketSucccess = false;
                    break;

                  case EnumRallazoImageClass.Calibration:
                    //*******
                    // Calibration
                    if (step <= ERallazoProcessStep.stack)
                    {
                      if (!ResultsAlpy.SpectrumCalibration.Load(this.OBSERVATION.Process.GetFilename(basket.Header.Id, step), bBasketSucccess))
                        bSuccess = bBasketSucccess = false;
                    }
                    break;
                }
              }
            }
          }
        }
      }
      return bSuccess;
    }

    public override List<Window_progressInfo.Duplicate_FileInfo> GetAllFiles(bool include_step_files, bool include_final_files)
    {
      // Adds the Alpy-specific final outputs to the base list: the sky-step file of the Object1
      // basket and, when the calibIR parameters name an image, that image inside the session
      // folder.
      List<Window_progressInfo.Duplicate_FileInfo> lstFiles = base.GetAllFiles(include_step_files, include_final_files);

      //*******
      // Final images
      if (include_final_files)
      {
        string name = this.GetFilename(Basket.BasketId.Object1, ERallazoProcessStep.sky);
        lstFiles.Add(new Window_progressInfo.Duplicate_FileInfo(name, false));

        // The as cast yields null when the calibIR parameters are another type, which skips the
        // image entry.
        ProcessStepParams_Intensity param = this.Params.StepParamsMgr[ERallazoProcessStep.calibIR] as ProcessStepParams_Intensity;
        if (param != null)
        {
          if (param.IMAGENAME != null)
          {
            // Joined with a backslash; if the session folder is null, the name starts with the
            // bare separator.
            name = RallazoRunningContext.Instance.Session.Folder?.ToString() + @"\" + param.IMAGENAME;
            lstFiles.Add(new Window_progressInfo.Duplicate_FileInfo(name, false));
          }
        }
      }
      return lstFiles;
    }

    public override List<Window_progressInfo.Duplicate_FileInfo> GetStepFiles(ERallazoProcessStep step, BasketImageId basketImageId)
    {
      // For each selected basket, per-image steps with no single image chosen (Image == -1) list
      // one file per image index. For example, a basket of 3 images at geometry gives indices 0, 1
      // and 2. Every other case lists one basket-level file without an index.
      List<Window_progressInfo.Duplicate_FileInfo> lstFiles = base.GetStepFiles(step, basketImageId);
      //*******************
      // Computed images
      List<Basket.RallazoBasket> allBaskets = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
      foreach (Basket.RallazoBasket basket in allBaskets)
      {
        if(basketImageId.Basket_All || basketImageId.Basket_Id == basket.Header.Id)
        {
          if(basketImageId.Image == -1)
          {
            if (step == ERallazoProcessStep.preprocess ||
              step == ERallazoProcessStep.CMOS ||
              step == ERallazoProcessStep.geometry ||
              step == ERallazoProcessStep.extraction)
            {
              for (int idx = 0; idx < basket.Count; idx++)
              {
                lstFiles.Add(new Window_progressInfo.Duplicate_FileInfo(this.OBSERVATION.Process.GetFilename(basket.Header.Id, step, idx), false));
              }
              // Skips the basket-level name added below.
              continue;
            }
          }
          lstFiles.Add(new Window_progressInfo.Duplicate_FileInfo(this.OBSERVATION.Process.GetFilename(basket.Header.Id, step), false));
        }
      }
      return lstFiles;
    }

    private void SetImageArray(Dictionary<BasketId, RallazoImageProcess[]> p_dic, BasketId p_id, RallazoImageProcess[] p_arImg)
    {
      // Adds or replaces the entry, so rerunning preprocessing on a basket overwrites its earlier
      // image array.
      if (p_dic.ContainsKey(p_id))
        p_dic[p_id] = p_arImg;
      else
        p_dic.Add(p_id, p_arImg);
    }

    public override bool ProcessStep(ProcessExecContext contextStep)
    {
      // Reruns the step chosen by contextStep after the base has done its part; a base failure
      // skips the Alpy dispatch. Saving is held off meanwhile and done once at the end, even after
      // a failure. Steps missing from the switch, such as Final, keep the base result.
      this.OBSERVATION.EnableObservationSave(false);
      bool bSucess = true;
      if (base.ProcessStep(contextStep) == false)
      {
        bSucess = false;
      }
      else
      {
        // An exception from any step method is logged with the step name and its message and
        // turned into a false result, so the save and status notification below still run.
        try
        {
          Basket.RallazoBasket basket = null;
          if (this.OBSERVATION.Baskets.ContainsKey(contextStep.BasketImgId.Basket_Id))
          {
            basket = this.OBSERVATION.Baskets[contextStep.BasketImgId.Basket_Id];
          }
          switch (contextStep.Step)
          {
            case ERallazoProcessStep.CMOS:
              bSucess = ProcessCMOS(contextStep);
              break;

            //***************
            // Geometry
            case ERallazoProcessStep.geometry:
              // Geometry, extraction and stack honour the context's basket selection here. calibX
              // filters baskets inside ProcessCalibX, while calibIR, Scale and Crop always act on
              // the main object spectrum.
              if (contextStep.BasketImgId.Basket_All)
              {
                bSucess = ProcessGeometry();
              }
              else
              {
                // Restricted to baskets of the context basket's class and, when Image is not -1,
                // to that single image index.
                bSucess = ProcessGeometry(contextStep.BasketImgId.Basket_Id.RallazoType, contextStep.BasketImgId.Image);
              }
              break;

            //***************
            // Extraction
            case ERallazoProcessStep.extraction:
              if (contextStep.BasketImgId.Basket_All)
              {
                bSucess = ProcessExtraction();
              }
              else
              {
                bSucess = ProcessExtraction(contextStep.BasketImgId.Basket_Id.RallazoType, contextStep.BasketImgId.Image);
              }
              break;

            //***************
            // Stack
            case ERallazoProcessStep.stack:
              if (contextStep.BasketImgId.Basket_All)
              {
                bSucess = ProcessStack();
              }
              else
              {
                // Stacking has no per-image form, so only the class restriction is passed on.
                bSucess = ProcessStack(contextStep.BasketImgId.Basket_Id.RallazoType);
              }
              break;

            case ERallazoProcessStep.calibX:
              bSucess = ProcessCalibX(contextStep);
              break;

            //***************
            // IR
            case ERallazoProcessStep.calibIR:
              bSucess = ProcessIR();
              break;

            //***************
            // Scaling
            case ERallazoProcessStep.Scale:
              bSucess = ProcessScale();
              break;

            //***************
            // Crop
            case ERallazoProcessStep.Crop:
              bSucess = ProcessCrop();
              break;
          }
        }
        catch (Exception ex)
        {
          this.Results.TRACER.Error(String.Format(RallazoStrings.ProcessFailure, RallazoEnum<ERallazoProcessStep>.GetEnumName(contextStep.Step), ex.Message), LogLevel.Basic, true);
          bSucess = false;
        }
      }
      this.OBSERVATION.EnableObservationSave(true);
      this.OBSERVATION.Save();

      RallazoRunningContext.NotifyProcessStatusChanged();
      return bSucess;
    }

    public override bool ComputeProcess()
    {
      // Runs the whole chain with a full-run context. Each step after master runs only while
      // bSuccess is still true, so the first failure logs a stopped-at message and all later steps
      // are skipped. The status notification after each step lets listeners follow progress.
      this.OBSERVATION.EnableObservationSave(false);
      bool bSuccess = true;
      Stopwatch stopwatch = new Stopwatch();
      stopwatch.Start();

      // A base failure sets bSuccess, but master still runs; only the steps after it are then
      // skipped.
      if (base.ComputeProcess() == false)
        bSuccess = false;

      RallazoLogger tracer = Results.TRACER;
      ProcessExecContext context = ProcessExecContext.GetContextFullRun();
      if (!ProcessMaster())
      {
        tracer.Info(ERallazoProcessStep.master, RallazoStrings.SrlobservationProcess_trace_StoppedAtThermal, LogLevel.Basic, false, false);
        bSuccess = false;
      }
      stopwatch.Stop();
      RallazoLogger.LogInfo(string.Format("Process master: {0}ms", stopwatch.ElapsedMilliseconds), LogLevel.Basic, false);
      // Restarted after master, so the completion time reported at the end covers preprocess
      // through Final only.
      stopwatch.Restart();

      RallazoRunningContext.NotifyProcessStatusChanged();

      if (bSuccess)
      {
        if (!ProcessPreProcess_All())
        {
          tracer.Info(ERallazoProcessStep.preprocess, RallazoStrings.SrlobservationProcess_trace_StoppedAtPreProcess, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      // CMOS correction runs only for CMOS sensors; otherwise the chain goes from preprocess
      // straight to geometry.
      if (this.IsCMOS & bSuccess)
      {
        if (!ProcessCMOS(context))
        {
          tracer.Info(ERallazoProcessStep.CMOS, RallazoStrings.SrlobservationProcess_trace_StoppedAtCMOS, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      if (bSuccess)
      {
        if (!ProcessGeometry())
        {
          tracer.Info(ERallazoProcessStep.geometry, RallazoStrings.SrlobservationProcess_trace_StoppedAtGeometry, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }
      if (bSuccess)
      {
        if (!ProcessExtraction())
        {
          tracer.Info(ERallazoProcessStep.extraction, RallazoStrings.SrlobservationProcess_trace_StoppedAtExtraction, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }
      if (bSuccess)
      {
        if (!ProcessStack())
        {
          tracer.Info(ERallazoProcessStep.stack, RallazoStrings.SrlobservationProcess_trace_StoppedAtStack, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      if (bSuccess)
      {
        // calibX and Final receive the full-run context, so calibX selects every basket.
        if (!ProcessCalibX(context))
        {
          tracer.Info(ERallazoProcessStep.calibX, RallazoStrings.SrlobservationProcess_trace_StoppedAtCalibX, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      if (bSuccess)
      {
        if (!ProcessIR())
        {
          tracer.Info(ERallazoProcessStep.calibIR, RallazoStrings.SrlobservationProcess_trace_StoppedAtRI, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      if (bSuccess)
      {
        if (!ProcessScale())
        {
          tracer.Info(ERallazoProcessStep.Scale, RallazoStrings.SrlobservationProcess_trace_StoppedAtScaling, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      if (bSuccess)
      {
        if (!ProcessCrop())
        {
          tracer.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtCrop, LogLevel.Basic, false, false);
          bSuccess = false;
        }
        RallazoRunningContext.NotifyProcessStatusChanged();
      }

      if (bSuccess)
      {
        if (!ProcessFinal(context))
        {
          tracer.Info(ERallazoProcessStep.Crop, RallazoStrings.RallazoObservationProcess_trace_StoppedAtFinal, LogLevel.Basic, false, false);
          bSuccess = false;
        }
      }
      stopwatch.Stop();

      if (bSuccess) //estimate the computing time only if there is no failure during the computing, for fairness
      {
        // Elapsed milliseconds are shown as seconds with two decimals; for example, 12340 ms gives
        // 12.34.
        tracer.Info(ERallazoProcessStep.global, string.Format(RallazoStrings.ProcessCompleted, (stopwatch.ElapsedMilliseconds / 1000.0).ToString("0.00")), LogLevel.Basic, false, false);
      }
      this.OBSERVATION.EnableObservationSave(true);
      this.OBSERVATION.Save();
      return bSuccess;
    }

    public override bool SaveFinalFile()
    {
      // The final file is written from the object spectrum as it stands after the last step that
      // ran.
      return base.SaveFinalFile(ResultsAlpy.SpectrumObject);
    }







    //#################################################
    //              PROCESSING METHODS
    //#################################################
    public override bool ProcessPreProcess(RallazoBasket p_basket, int p_imageIndex )
    {
      // Preprocesses one image of a basket after checking the spectrum position read from the
      // master flat. The normalized flat is prepared before the base single-image preprocessing
      // runs.
      RallazoLogger tracer = this.Results.TRACER;
      bool bSuccess = true;
      RallazoImageProcess[] arDumpImages;

      //*********
      // Verifie si la zone spectre est bien définie
      int position = ParamsAlpy.Flat_SpectrumPositionY(this.Results.Master_Flat);
      // The spectrum row must lie strictly inside the master flat: with a flat 1000 px high, rows
      // 1 to 999 pass, while 0 or 1000 fail and stop preprocessing.
      if (position <= 0 || position >= this.Results.Master_Flat.Height)
      {
        tracer.Error(ERallazoProcessStep.preprocess, RallazoStrings.InvalidSpectrumAreaParameter, true);
        bSuccess = false;
      }
      if (bSuccess)
      {
        //******************
        //Normalise le flat
        if (this.Results.Master_FlatNormalized.DATA.Length == 0)
        {
          // Built only while the normalized flat is still empty, as a new image made from the
          // master flat, so later images reuse the first normalization.
          this.Results.Master_FlatNormalized = new RallazoImageProcess(this.Results.Master_Flat);
          ProcessStep_Master.NormalizeFlat(this.Results.Master_FlatNormalized, position, tracer);
        }
        if (!base.ProcessPreProcessSingleImage(p_basket, p_imageIndex, out arDumpImages))
          bSuccess = false;
        else
        {
          // The image array from the base replaces any earlier array for this basket in
          // Results.Images, which geometry and extraction read.
          SetImageArray(this.Results.Images, p_basket.Header.Id, arDumpImages);
        }
      }
      return bSuccess;
    }

    //#################################################
    //                    GEOMETRY
    //#################################################
    public bool ProcessGeometry(EnumRallazoImageClass basketClass = EnumRallazoImageClass.Unknown, int index = -1)
    {
      // Applies smile and tilt correction to the image arrays of every basket or of one class:
      // Unknown means all classes and index -1 means every image. Null arrays are skipped, each
      // processed basket must have an entry in Results.Images, and one failing basket does not
      // stop the others.
      this.Results.TRACER.Info(ERallazoProcessStep.geometry, RallazoStrings.RallazoObservationProcess_Geometry, LogLevel.Expert, true, false);
      bool bSuccess = true;
      List<Basket.RallazoBasket> allBaskets = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
      foreach (Basket.RallazoBasket basket in allBaskets)
      {
        if (basketClass == EnumRallazoImageClass.Unknown || basketClass == basket.Header.Id.RallazoType.Value)
        {
          RallazoImageProcess[] images = this.Results.Images[basket.Header.Id];
          if (images != null)
          {
            if (!ApplyGeometryToBasket(images, basket, index))
              bSuccess = false;
          }
        }
      }
      return bSuccess;
    }

    private bool ApplyGeometryToBasket(RallazoImageProcess[] arImage, RallazoBasket basket, int p_imgIndex)
    {
      // Corrects the basket's images in order, smile first and then tilt, acting on the array
      // elements, so the corrected images are what the save and later steps see. p_imgIndex below
      // 0 selects all images. The loop stops at the first failure, so images after it stay
      // uncorrected.
      RallazoLogger tracer = Results.TRACER;
      bool bSuccess = true;
      for (int nIndex = 0; nIndex < arImage.Length; nIndex++)
      {
        if (p_imgIndex < 0 || p_imgIndex == nIndex)
        {
          //smile first
          bool bLoopSuccess = ProcessStep_Geometry.Smile(arImage[nIndex], ParamsAlpy.Geometry.Smile_y0_px,
            ParamsAlpy.Geometry.Smile_radius_px, true);
          // A smile failure breaks out before UpdateStatus, so that image's status is not updated.
          if (!bLoopSuccess)
          {
            tracer.Error(ERallazoProcessStep.geometry, String.Format(RallazoStrings.RallazoObservationProcess_GeometrySmile_Error, basket.Header.Id.ToString(), nIndex), true);
            bSuccess = false;
            break;
          }
          else
          {
            tracer.Info(ERallazoProcessStep.geometry, String.Format(RallazoStrings.RallazoObservationProcess_GeometrySmileSuccess, basket.Header.Id.ToString(), nIndex), LogLevel.Basic, true, false);

            //second, tilt 
            ProcessStep_Geometry.ApplyTilt(arImage[nIndex], ParamsAlpy.Geometry.Tilt_dg);

            //third, save result if required
            string sSaveString = "";
            // Saving is optional; a save failure marks this image as failed, which also stops the
            // loop.
            if (Params.SaveStepResults)
            {
              string name = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.geometry, nIndex);
              if (!arImage[nIndex].Save(name))
              {
                tracer.Error(String.Format(RallazoStrings.RallazoObservationProcess_ApplyGeometryToBasket_TiltedImageSaveError, name), LogLevel.Basic, true);
                bLoopSuccess = false;
              }
              else
              {
                sSaveString = String.Format(RallazoStrings.RallazoObservationProcess_GeometryImageName, name);
              }
            }
            if (bLoopSuccess)
            {
              tracer.Info(ERallazoProcessStep.geometry, String.Format(RallazoStrings.RallazoObservationProcess_GeometryTiltSuccess, basket.Header.Id.ToString(), nIndex) + sSaveString, LogLevel.Basic, true, false);
            }
          }

          // Status takes a 1-based count; for example, the third image (nIndex 2) reports 3.
          UpdateStatus(ERallazoProcessStep.geometry, basket, (nIndex + 1), bLoopSuccess, true);

          if (!bLoopSuccess)
            bSuccess = bLoopSuccess;

          //******************
          //STOP at first fail
          if (!bLoopSuccess)
            break;
        }
      }
      tracer.Info(ERallazoProcessStep.geometry, string.Format(RallazoStrings.ProcessStepComputed_Geometry, basket.Header.Id.ToString()), LogLevel.Basic, false, false);
      return bSuccess;
    }

    //#################################################
    //                    EXTRACTION
    //#################################################
    /// <summary>
    /// Extract all images contained in the observation
    /// </summary>
    /// <returns>true if success</returns>
    public bool ProcessExtraction(EnumRallazoImageClass basketClass = EnumRallazoImageClass.Unknown, int index = -1)
    {
      // Extracts the spectrum from each selected basket's images, using extraction parameters
      // chosen from the basket's first image. ComputeExtractedImage gets the image index (-1 for
      // all), this process, the save flag and the status manager. A basket whose parameters cannot
      // be found fails without stopping the others.
      bool bSuccess = true;
      bool bSave = false;
      RallazoLogger tracer = this.Results.TRACER;
      List<Basket.RallazoBasket> allBaskets = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
      foreach (Basket.RallazoBasket basket in allBaskets)
      {
        if (basketClass == EnumRallazoImageClass.Unknown || basketClass == basket.Header.Id.RallazoType.Value)
        {
          tracer.Info(ERallazoProcessStep.extraction, String.Format(RallazoStrings.RallazoExtractionProcess_Compute, basket.Header.Id.ToString()), LogLevel.Basic, true, false);

          RallazoImageProcess[] images = this.ResultsAlpy.Images[basket.Header.Id];
          if (images != null)
          {
            ProcessStepParams_Extraction parExt;
            if (!ParamsAlpy.Extraction.GetParametersForImage(images[0], out parExt))
            {
              tracer.LogText(ERallazoProcessStep.master, RallazoStrings.InvalidSpectrumAreaParameter, true);
              bSuccess = false;
            }
            else if (!ProcessStep_Extraction.ComputeExtractedImage(images, index, this, basket.Header, parExt, tracer, Params.SaveStepResults, Results.STATUS_MGR))
              bSuccess = false;
            
            // Any basket with an image array triggers one observation save after the loop, whether
            // or not extraction succeeded.
            bSave = true;
          }
        }
      }
      if (bSave)
        OBSERVATION.Save();
      // The message names basketClass, which reads Unknown when all baskets were processed.
      if (bSuccess)
        tracer.Info(ERallazoProcessStep.extraction, String.Format(RallazoStrings.ProcessStepComputed_Extraction, basketClass), LogLevel.Basic, false, false);
      return bSuccess;
    }

    public bool ProcessStack(EnumRallazoImageClass restrictedBasket = EnumRallazoImageClass.Unknown)
    {
      // Collapses each selected basket into one spectrum: object baskets stack their image array
      // into SpectrumObject, and calibration baskets stack MasterCalibration into
      // SpectrumCalibration. Any other class leaves imgOut null and bBasketSuccess false, so it
      // counts as a failure. Each basket's status is still updated and the loop goes on.
      bool bSuccess = true;
      RallazoLogger tracer = Results.TRACER;
      List<Basket.RallazoBasket> allBaskets = this.OBSERVATION.Baskets.GetBaskets_PreProcess();
      foreach (Basket.RallazoBasket basket in allBaskets)
      {
        if (restrictedBasket == EnumRallazoImageClass.Unknown || restrictedBasket == basket.Header.Id.RallazoType.Value)
        {
          tracer.Info(ERallazoProcessStep.stack, String.Format(RallazoStrings.RallazoProcessStack_Compute, basket.Header.Name), LogLevel.Basic, true, false);

          RallazoImageProcess imgOut = null;
          bool bBasketSuccess = false;
          switch (basket.Header.Id.RallazoType.Value)
          {
            //****************
            //Object
            case EnumRallazoImageClass.Object:
              {
                bBasketSuccess = MilaVio.Observation.Process.Step.Stack.ProcessStack.StackImages(this.ResultsAlpy.Images[basket.Header.Id], tracer, out imgOut);
                ResultsAlpy.SpectrumObject = imgOut;
                break;
              }
            //*****************
            //Calibration Lamp
            case EnumRallazoImageClass.Calibration:
              {
                // Calibration stacks ResultsAlpy.MasterCalibration, not the basket's entry in
                // Results.Images.
                bBasketSuccess = MilaVio.Observation.Process.Step.Stack.ProcessStack.StackImages(ResultsAlpy.MasterCalibration, tracer, out imgOut);
                ResultsAlpy.SpectrumCalibration = imgOut;
                break;
              }
          }
          //*****
          // Save
          if (Params.SaveStepResults && imgOut != null)
          {
            // A save failure is only logged; it does not change the basket's success.
            string sNme = GetFilename(basket.Header.Id, ERallazoProcessStep.stack);
            if (!imgOut.Save(sNme))
              tracer.LogText(ERallazoProcessStep.extraction, String.Format(RallazoStrings.Process_ComputeResultSaveError, sNme));
            else
            {
              // With IsisCheck set, the saved file is read back as an acquisition image and
              // written again with int.fit appended to the full name; for example, spec.fit
              // becomes spec.fitint.fit.
              if (RallazoConfig.INSTANCE.IsisCheck)
              {
                RallazoImageAcq isisCheck = new RallazoImageAcq();
                isisCheck.Load(sNme);
                isisCheck.Save(sNme + "int.fit");
              }
            }
          }
          UpdateStatus(ERallazoProcessStep.stack, basket, bBasketSuccess);
          if (bSuccess)
            tracer.Info(ERallazoProcessStep.stack, String.Format(RallazoStrings.ProcessStepComputed_Stack, basket.Header.Id), LogLevel.Basic, false, false);
          if (!bBasketSuccess)
            bSuccess = bBasketSuccess;
        }
      }
      return bSuccess;
    }

    //#################################################
    //                    CALIBRAIONS
    //#################################################

    public bool ProcessCalibX(ProcessExecContext context)
    {
      // Computes wavelength coefficients from SpectrumCalibration by the manual or automatic
      // method, then applies them to the spectrum of each basket the context selects. parCalibX
      // ends up holding the coefficients and RMS either way, so the validity check and log below
      // are shared. Returns bResult, which also turns false for invalid coefficients or a failed
      // calibration or save.
      RallazoLogger tracer = this.Results.TRACER;
      ProcessStepParams_CalibX_manual parCalibX = new ProcessStepParams_CalibX_manual();
      //********************************************************
      // Compute calibration coefficient using calib related to basket
      bool bSuccess = false;
      if (ParamsAlpy.CalibrationX.Method == EWavelengthCalibrationMethod.manual)
      {
        //********************************
        //Compute wavelength calibration coef
        bSuccess = ProcessStepCalibX.GetCalibrationCoefficients_manual(ResultsAlpy.SpectrumCalibration, ParamsAlpy.CalibrationX, tracer ,
          out parCalibX);
        ResultsAlpy.CalibrationX.Calibration.Coefficients = parCalibX.CalibCoef;
        ResultsAlpy.CalibrationX.Calibration.RMS= parCalibX.RMS;
      }
      else
      {
        //if using automatic we need to convert from the new format to the old format and vice-versa
        ProcessStepResults_CalibrationX_SingleOrder results;
        bSuccess = ProcessStepCalibX.GetCalibrationCoefficients_automatic(ResultsAlpy.SpectrumCalibration, ParamsAlpy.CalibrationX,
          tracer, out results);
        // The automatic results are copied into ResultsAlpy.CalibrationX, and their coefficients
        // and RMS are then copied back into parCalibX.
        ResultsAlpy.CalibrationX.CopyFrom(results);
        parCalibX.CalibCoef = ResultsAlpy.CalibrationX.Calibration.Coefficients;
        parCalibX.RMS = ResultsAlpy.CalibrationX.Calibration.RMS;
      }

      bool bResult = bSuccess;
      if (parCalibX.AreCoefsValid() == false)
        bResult = false;
      if (bResult)
        tracer.Info(ERallazoProcessStep.calibX, RallazoStrings.FitCurvePolynomialCoefficients + ": " + parCalibX.ToString(), LogLevel.Basic, false, false);
      //*****************************
      //***    Pour chaque corbeille traitee
      //***    Calibrate X axis
      //***    (Save images if SaveStepResults is true)
      //***    Update basket status
      foreach (RallazoBasket basket in this.OBSERVATION.Baskets.GetBaskets_PreProcess())
      {
        // A selected basket's status defaults to the coefficient result, so when computation
        // failed every selected basket is marked failed without being calibrated.
        bool bBasketSuccess = bSuccess;
        if (context.BasketImgId.Basket_All ||
            context.BasketImgId.Basket_Id.IsEqual(basket.Header.Id))
        {
          if (bSuccess)
          {
            // Calibration baskets get the calibration spectrum; every other class maps to the
            // object spectrum.
            RallazoImageProcess imgOut = basket.Header.Id.RallazoType.Value == EnumRallazoImageClass.Calibration ? ResultsAlpy.SpectrumCalibration : ResultsAlpy.SpectrumObject;
            bBasketSuccess = ProcessStepCalibX.CalibrateX(imgOut, (ResultsAlpy.CalibrationX.Calibration.Coefficients), ParamsAlpy.CalibrationX.UseSpline, tracer);
            if (!bBasketSuccess)
            {
              bResult = false;
              tracer.LogText(new LogItemProcess(ERallazoProcessStep.calibX, RallazoStrings.RallazoImageProcess_ApplyCalibrationX_Error) { TYPE = ELogType.Error }, false);
            }
            else
            {
              //add the instrument typical resolving power to the header
              if (ProcessIdentifier.GetInstrumentTypicalResolvingPower() > 0)
                imgOut.m_header.SetKey("BSS_ITRP",ProcessIdentifier.GetInstrumentTypicalResolvingPower());
              // The save comes after the BSS_ITRP key is set, so the saved file carries it
              // whenever the resolving power is positive.
              if (this.Params.SaveStepResults)
              {
                if (!imgOut.Save(OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.calibX)))
                {
                  bResult = false;
                  tracer.LogText(new LogItemProcess(ERallazoProcessStep.calibX, RallazoStrings.RallazoImageProcess_ApplyCalibrationX_Error) { TYPE = ELogType.Error }, false);
                }
                else
                {
                  tracer.Info(ERallazoProcessStep.calibX, RallazoStrings.RallazoCalibrationbProcess_CalibrateX_Ok + " (" + basket.Header.Id.ToString() + ")" , LogLevel.Basic, true, false);
                }
              }
            }
          }
          UpdateStatus(ERallazoProcessStep.calibX, basket, bBasketSuccess);
        }
      }
      if (bResult)
        tracer.Info(ERallazoProcessStep.calibX, RallazoStrings.RallazoCalibrationbProcess_CalibrateX_Ok, LogLevel.Basic, false, false);
      return bResult;
    }

    public bool ProcessIR()
    {
      // Applies the instrument response to the object spectrum unless the parameters mark it
      // NEUTRAL, in which case the spectrum is left as it was. The response image is fetched from
      // RallazoImageLibrary by name into ResultsAlpy.CalibrationIR, and a failed fetch stops the
      // step. Saving and status always use the main object basket.
      RallazoLogger tracer = this.Results.TRACER;
      bool bSuccess = true;
      RallazoBasket basket = this.OBSERVATION.Baskets.GetBasket_MainObject();
      if (ParamsAlpy.CalibrationIR.NEUTRAL)
      {
        ResultsAlpy.SpectrumObject = ResultsAlpy.SpectrumObject;
      }
      else
      {
        tracer.Info(ERallazoProcessStep.calibIR, RallazoStrings.RallazoCalibrationProcess_ApplyIR, LogLevel.Basic, true, false);
        if (!RallazoImageLibrary.Instance.GetImage(ParamsAlpy.CalibrationIR.IMAGENAME, out ResultsAlpy.CalibrationIR))
        {
          tracer.LogText(ERallazoProcessStep.calibIR, String.Format(RallazoStrings.RallazoObservationProcess_ApplyIR_IRFileLoadError, ParamsAlpy.CalibrationIR.IMAGENAME));
          bSuccess = false;
        }
        else
        {
          ProcessStep_IR.ApplyIR(ResultsAlpy.SpectrumObject, ResultsAlpy.CalibrationIR);
          tracer.Info(ERallazoProcessStep.calibIR, String.Format(RallazoStrings.ProcessStepComputed_IR_Applied, ParamsAlpy.CalibrationIR.IMAGENAME), LogLevel.Basic, false, false);
        }
      }
      // The neutral case is saved too, which gives the Scale reload in LoadProcessedImage a
      // calibIR file to read.
      if (bSuccess && this.Params.SaveStepResults)
      {
        string path = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.calibIR);
        if (!ResultsAlpy.SpectrumObject.Save(path))
        {
          tracer.Error(String.Format(RallazoStrings.RallazoObservationProcess_ApplyCalibrationY_Error, path), LogLevel.Basic, false);
          bSuccess = false;
        }
      }
      UpdateStatus(ERallazoProcessStep.calibIR, basket, bSuccess);
      return bSuccess;
    }

    public bool ProcessScale()
    {
      // When scaling is active, divides the object spectrum by a coefficient computed from it and
      // the scale parameters; for example, with a coefficient of 2.5 a value of 5 becomes 2. When
      // inactive, the spectrum is unchanged but is still saved and its status set.
      RallazoLogger tracer = this.Results.TRACER;
      RallazoBasket basket = this.OBSERVATION.Baskets.GetBasket_MainObject();

      bool bSuccess = true;
      if (ParamsAlpy.Scale.ACTIVE)
      {
        double coef;
        // A failed coefficient computation leaves the spectrum undivided and skips the save.
        bSuccess = ProcessStep_Scaling.ComputeCoefficient(ResultsAlpy.SpectrumObject, ParamsAlpy.Scale, tracer, out coef);
        if (bSuccess)
        {
          ResultsAlpy.SpectrumObject.Div(coef);
          tracer.LogText(ERallazoProcessStep.Scale, String.Format(RallazoStrings.ProcessStepScale_Alpy, coef.ToString("0.00"),
            ParamsAlpy.Scale.ToString()));
        }
      }
      else
        tracer.LogText(ERallazoProcessStep.Scale, RallazoStrings.ProcessStepScale_NoScale);

      if (bSuccess && this.Params.SaveStepResults)
      {
        string path = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Scale);
        if (!ResultsAlpy.SpectrumObject.Save(path))
        {
          tracer.Error(string.Format(RallazoStrings.RallazoObservationProcess_ApplyProcessStep_ErrorSavingFile, "Scale", path), LogLevel.Basic, false);
          bSuccess = false;
        }
      }
      UpdateStatus(ERallazoProcessStep.Scale, basket, bSuccess);
      return bSuccess;
    }

    public bool ProcessCrop()
    {
      // Runs the crop computation on the object spectrum with the crop parameters, saves the
      // result if step results are kept, and updates the main object basket's status.
      RallazoLogger tracer = this.Results.TRACER;
      RallazoBasket basket = this.OBSERVATION.Baskets.GetBasket_MainObject();

      bool bSuccess = ProcessStep_Crop.Compute(ResultsAlpy.SpectrumObject, ParamsAlpy.Crop, tracer);
      if (bSuccess)
      {
        if (this.Params.SaveStepResults)
        {
          string path = OBSERVATION.Process.GetFilename(basket.Header.Id, ERallazoProcessStep.Crop);
          if (!ResultsAlpy.SpectrumObject.Save(path))
          {
            tracer.Error(String.Format(RallazoStrings.RallazoObservationProcess_ApplyCrop_Error, path), LogLevel.Basic, false);
            bSuccess = false;
          }
        }
        if (bSuccess)
        {
          tracer.Info(ERallazoProcessStep.Crop, String.Format(RallazoStrings.ProcessStepCompute_Ok, "Crop"), LogLevel.Basic, false, false);
        }
      }
      // Status is updated whether the crop or the save failed.
      UpdateStatus(ERallazoProcessStep.Crop, basket, bSuccess);
      return bSuccess;
    }
  }
}
