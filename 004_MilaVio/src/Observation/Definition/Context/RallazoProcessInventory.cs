/*
 * Keeps an in-memory catalogue of observation process definitions, keyed by process ID, and saves
 * it to and loads it from one XML file in the common application data folder. Load clears the
 * catalogue and tries ReadProcessFile. If the file is missing, has no Processes root, has an older
 * format version, or an entry is rejected, Load falls back to CreateNewProcess. CreateNewProcess
 * rebuilds the built-in definitions through SetProcess and then writes them with WriteProcessFile.
 * The lookup members only read the dictionary that these methods fill, so they find nothing until
 * Load or CreateNewProcess has run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Config;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Results;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Definition.Context
{
  /// <summary>
  /// The constructor only creates an empty dictionary, so a new instance answers every lookup with
  /// nothing until Load or CreateNewProcess fills it.
  /// </summary>
  public class RallazoProcessInventory
  {
    #region static members

    /// <summary>
    /// A new FileInfo is built on each access, so Exists reflects the disk at the moment of that
    /// call. The folder string is concatenated directly, so it must already end with a directory
    /// separator: a folder of "C:\Data\" gives "C:\Data\Process.rallazo.xml".
    /// </summary>
    public static FileInfo ProcessFileName
    {
      get { return new FileInfo(string.Format("{0}Process.rallazo.xml", RallazoConfig.CommonApplicationDataFolder)); }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Each key is the ID of the definition stored under it, because SetProcess and ReadProcessFile
    /// both add entries under Definition.ID. The public setter can swap in a dictionary that does
    /// not keep this rule.
    /// </summary>
    public Dictionary<RallazoProcessId, ProcessReference> DicProcess { get; set; }

    #endregion

    #region Members

    #endregion

    #region Constructor

    public RallazoProcessInventory()
    {
      DicProcess = new Dictionary<RallazoProcessId, ProcessReference>();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Discards the current catalogue and replaces it with twelve built-in definitions, then writes
    /// them to disk. Every step runs even after a failure, and the result is false if any step
    /// failed. SetProcess always returns true, so in practice the result follows WriteProcessFile.
    /// The references created here carry no Results object, unlike those from ReadProcessFile for
    /// eShel, Whoppshel and Uvex, so the write below calls no SaveDefault.
    /// </summary>
    public bool CreateNewProcess()
    {
      bool bReturn = true;

      // Clearing first drops entries left by a partial ReadProcessFile, so only the definitions
      // built below reach the file.
      DicProcess.Clear();

      //=============================================

      var process = new ObsProcessDefinition(ERallazoProcessType.Alpy600, 1, @"Alpy 600", string.Empty, RallazoStrings.RallazoProcessInventory_Alpy600_1);
      var stepDefault0 = new ProcessStepParamsDictionary();
      // Default step parameters are stored under key -1. ReadProcessFile uses the same key when it
      // removes the extraction step from Alpy600 and LISA definitions.
      process.ProcessStepDefaultParams[-1] = stepDefault0;

      stepDefault0.Add(ERallazoProcessStep.master, new ProcessStepParams_Master());
      stepDefault0.Add(ERallazoProcessStep.calibX, ProcessStepParams_CalibrationX_SingleOrder.Default());
      stepDefault0.Add(ERallazoProcessStep.Scale, ProcessStepParams_Scaling.Default());
      stepDefault0.Add(ERallazoProcessStep.Crop, ProcessStepParams_Crop.Default());

      // Only the Object basket sets Duplicated explicitly. The Offset, Dark, Flat and Calibration
      // baskets keep whatever default BasketHeader gives.
      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      // SetProcess inserts the definition under its ID or replaces the definition already stored
      // there. It returns true in every case, so this branch never clears bReturn.
      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Lisa, 1, @"LISA", string.Empty, RallazoStrings.RallazoProcessInventory_Lisa);
      // Same steps and baskets as the Alpy 600 definition, except that the X calibration defaults
      // come from DefaultLISA instead of Default.
      var stepDefault1 = new ProcessStepParamsDictionary();
      process.ProcessStepDefaultParams[-1] = stepDefault1;

      stepDefault1.Add(ERallazoProcessStep.master, new ProcessStepParams_Master());
      stepDefault1.Add(ERallazoProcessStep.calibX, ProcessStepParams_CalibrationX_SingleOrder.DefaultLISA());
      stepDefault1.Add(ERallazoProcessStep.Scale, ProcessStepParams_Scaling.Default());
      stepDefault1.Add(ERallazoProcessStep.Crop, ProcessStepParams_Crop.Default());

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Image, 1, @"Imaging", string.Empty, RallazoStrings.RallazoProcessInventory_Imaging_1);
      // The imaging definitions carry only a hot-pixel default step and no Calibration basket. The
      // Object basket is added last here, after the Offset, Dark and Flat baskets.
      var stepDefault2 = new ProcessStepParamsDictionary();
      process.ProcessStepDefaultParams[-1] = stepDefault2;

      stepDefault2.Add(ERallazoProcessStep.hotPixel, ProcessStepParams_HotPixels.Default());

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.ImageColor, 1, "Imaging (Color)", string.Empty, RallazoStrings.RallazoProcessInventory_ImagingColor_1);

      // Here the dictionary is filled before it is stored under key -1, the reverse of the order
      // used in the three definitions above.
      var stepDefault3 = new ProcessStepParamsDictionary();
      stepDefault3.Add(ERallazoProcessStep.hotPixel, ProcessStepParams_HotPixels.Default());
      process.ProcessStepDefaultParams[-1] = stepDefault3;

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      // The four colour baskets all use the Object image class. Luminosity uses the one-argument
      // BasketId, and Red, Green and Blue pass 2, 3 and 4 as the second argument.
      process.Add(new BasketHeader
      {
        Name = @"Luminosity",
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = @"Red",
        Id = new BasketId(EnumRallazoImageClass.Object, 2),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = @"Green",
        Id = new BasketId(EnumRallazoImageClass.Object, 3),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = @"Blue",
        Id = new BasketId(EnumRallazoImageClass.Object, 4),
        Duplicated = false
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Polarimetry, 1, @"Polarimetry", @"2 angles", RallazoStrings.RallazoProcessInventory_Polarimetry_1);

      var stepDefault4 = new ProcessStepParamsDictionary();
      stepDefault4.Add(ERallazoProcessStep.hotPixel, ProcessStepParams_HotPixels.Default());
      process.ProcessStepDefaultParams[-1] = stepDefault4;

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      // The polarimetry baskets are BasketHeaderPolarimetry entries that add an ANGLE value. In
      // this 2-angle definition, object indices 1 and 2 carry angles 0 and 45.
      process.Add(new BasketHeaderPolarimetry
      {
        Name = @"Pola 0°",
        Id = new BasketId(EnumRallazoImageClass.Object, 1),
        Duplicated = false,
        ANGLE = 0
      });

      process.Add(new BasketHeaderPolarimetry
      {
        Name = "Pola 45°",
        Id = new BasketId(EnumRallazoImageClass.Object, 2),
        Duplicated = false,
        ANGLE = 45
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Polarimetry, 2, @"Polarimetry", @"4 angles", RallazoStrings.RallazoProcessInventory_Polarimetry_2);
      // The 4-angle variant has the same type as the 2-angle one but number 2. Its defaults come
      // from Duplicate() of the 2-angle set and not from stepDefault4 itself.
      process.ProcessStepDefaultParams[-1] = stepDefault4.Duplicate();

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      // In this 4-angle definition, indices 1 and 2 hold 22.5 and 67.5, and the 0 and 45 angles
      // move to indices 3 and 4.
      process.Add(new BasketHeaderPolarimetry
      {
        Name = @"Pola 22.5°",
        Id = new BasketId(EnumRallazoImageClass.Object, 1),
        Duplicated = false,
        ANGLE = 22.5
      });

      process.Add(new BasketHeaderPolarimetry
      {
        Name = @"Pola 67.5°",
        Id = new BasketId(EnumRallazoImageClass.Object, 2),
        Duplicated = false,
        ANGLE = 67.5
      });

      process.Add(new BasketHeaderPolarimetry
      {
        Name = @"Pola 0°",
        Id = new BasketId(EnumRallazoImageClass.Object, 3),
        Duplicated = false,
        ANGLE = 0
      });

      process.Add(new BasketHeaderPolarimetry
      {
        Name = "Pola 45°",
        Id = new BasketId(EnumRallazoImageClass.Object, 4),
        Duplicated = false,
        ANGLE = 45
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.eShel, 1, @"eShel", string.Empty, RallazoStrings.RallazoProcessInventory_eShel_1);

      // For eShel the whole ProcessStepDefaultParams value is replaced by the result of
      // GetDefaultsValues, instead of only key -1 being set as for the other types.
      process.ProcessStepDefaultParams = ProcessParams_Echelle.GetDefaultsValues();

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Whoppshel, 1, @"Whoppshel", string.Empty, RallazoStrings.RallazoProcessInventory_WhoppShel);

      // Whoppshel also replaces the whole default-parameter collection, using its own
      // GetDefaultsValues. Its baskets match those of eShel.
      process.ProcessStepDefaultParams = ProcessParams_Whoppshel.GetDefaultsValues();

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });
      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Uvex, 1, @"Uvex", "150", RallazoStrings.RallazoProcessInventory_Uvex + " 150");

      // The five Uvex definitions differ only in number and in the value passed here. That value
      // also appears as the subtitle and is appended to the localized name: numbers 1 to 5 pair
      // with 150, 300, 600, 1200 and 1800.
      process.ProcessStepDefaultParams[-1] = ProcessParams_Uvex.GetDefaultsValues(150);

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Uvex, 2, @"Uvex", "300", RallazoStrings.RallazoProcessInventory_Uvex + " 300");

      // Number 2 of the Uvex series, with 300 as subtitle, name suffix and GetDefaultsValues
      // argument.
      process.ProcessStepDefaultParams[-1] = ProcessParams_Uvex.GetDefaultsValues(300);

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Uvex, 3, @"Uvex", "600", RallazoStrings.RallazoProcessInventory_Uvex + " 600");

      // Number 3 of the Uvex series, with 600 as subtitle, name suffix and GetDefaultsValues
      // argument.
      process.ProcessStepDefaultParams[-1] = ProcessParams_Uvex.GetDefaultsValues(600);
      
      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Uvex, 4, @"Uvex", "1200", RallazoStrings.RallazoProcessInventory_Uvex + " 1200");

      // Number 4 of the Uvex series, with 1200 as subtitle, name suffix and GetDefaultsValues
      // argument.
      process.ProcessStepDefaultParams[-1] = ProcessParams_Uvex.GetDefaultsValues(1200);

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      process = new ObsProcessDefinition(ERallazoProcessType.Uvex, 5, @"Uvex", "1800", RallazoStrings.RallazoProcessInventory_Uvex + " 1800");

      // Number 5 and the last of the Uvex series, with 1800 as subtitle, name suffix and
      // GetDefaultsValues argument.
      process.ProcessStepDefaultParams[-1] = ProcessParams_Uvex.GetDefaultsValues(1800);

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Object,
        Id = new BasketId(EnumRallazoImageClass.Object),
        Duplicated = false
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Offset,
        Id = new BasketId(EnumRallazoImageClass.Offset)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Dark,
        Id = new BasketId(EnumRallazoImageClass.Dark)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Flat,
        Id = new BasketId(EnumRallazoImageClass.Flat)
      });

      process.Add(new BasketHeader
      {
        Name = RallazoStrings.ERallazoImageClass_Calibration,
        Id = new BasketId(EnumRallazoImageClass.Calibration)
      });

      if (!SetProcess(process))
        bReturn = false;

      //=============================================

      if (!WriteProcessFile())
        bReturn = false;

      // The outcome is logged at Expert level either way. The write runs even when an earlier
      // SetProcess failed, so a partial catalogue can still reach the file.
      if (bReturn)
        RallazoLogger.LogInfo("Process definition file created", LogLevel.Expert);
      else
        RallazoLogger.LogError("Error while creating process definition.", LogLevel.Expert);

      return bReturn;
    }

    /// <summary>
    /// Compares each definition's ID with pid by Equals in a linear scan. When nothing matches, the
    /// result is an empty array, never null. The capacity of 5 is only an initial size.
    /// </summary>
    public ObsProcessDefinition[] GetProcesses(RallazoProcessId pid)
    {
      // Several definitions can match one ID only if RallazoProcessId equality is looser than the
      // dictionary key. Otherwise the array holds zero or one item.
      List<ObsProcessDefinition> list = new List<ObsProcessDefinition>(5);
      foreach (var refP in DicProcess.Values)
      {
        if (refP.Definition.ID.Equals(pid))
          list.Add(refP.Definition);
      }
      return list.ToArray();
    }
    /// <summary>
    /// Returns the first definition whose ID equals pid, in the dictionary's enumeration order, or
    /// null when none match, so callers must test the result. It scans values and does not use the
    /// key lookup.
    /// </summary>
    public ObsProcessDefinition GetProcess(RallazoProcessId pid)
    {
      foreach (var refP in DicProcess.Values)
      {
        if (refP.Definition.ID.Equals(pid))
          return refP.Definition;
      }
      return null;
    }

    /// <summary>
    /// Uses the dictionary's key comparison, which relies on both GetHashCode and Equals of
    /// RallazoProcessId, whereas GetProcess and GetProcesses rely on Equals alone.
    /// </summary>
    public bool ContainsKey(RallazoProcessId process_id)
    {
      return DicProcess.ContainsKey(process_id);
    }

    /// <summary>
    /// An unknown ID makes the dictionary throw. The exception is caught, the ID and the message
    /// are logged as an error, and null is returned, so callers must check for null.
    /// </summary>
    public ProcessReference this[RallazoProcessId process_id]
    {
      get
      {
        try
        {
          return DicProcess[process_id];
        }
        catch (Exception ex)
        {
          RallazoLogger.LogError("Process " + process_id.ToString() + " not found. (" + ex.Message + ")");
          return null;
        }
      }
    }

    public bool Load()
    {
      // Clearing here means a missing or rejected file leaves nothing stale before
      // CreateNewProcess runs. ReadProcessFile clears again once its XML has loaded.
      DicProcess.Clear();

      // The Exists test short-circuits, so a missing file goes straight to CreateNewProcess
      // without logging a read error. The result is true either after a clean read or after a
      // successful rebuild and write.
      if (ProcessFileName.Exists && ReadProcessFile())
        return true;

      return CreateNewProcess();
    }

    /// <summary>
    /// For an existing ID, the ProcessReference is kept and only its Definition is replaced, so any
    /// Results attached by ReadProcessFile stay in place. A null argument throws when its ID is
    /// read. The method returns true in every other case.
    /// </summary>
    public bool SetProcess(ObsProcessDefinition p_inProcess)
    {
      if (!DicProcess.ContainsKey(p_inProcess.ID))
        DicProcess.Add(p_inProcess.ID, new ProcessReference { Definition = p_inProcess });
      else DicProcess[p_inProcess.ID].Definition = p_inProcess;

      return true;
    }

    /// <summary>
    /// The format version written into the file and checked when it is read. The writer formats it
    /// with "0.0", so the Version attribute reads 13.0. A file stamped 12.0 compares below it and
    /// is rejected by ReadProcessFile.
    /// </summary>
    private static readonly float s_processDefinitionVersion = 13;

    /// <summary>
    /// Returns true only when the Processes root is found, its version is not older than the
    /// current one, and no entry came back false from ReadXml or repeated an earlier ID. Failures
    /// while loading the XML itself are logged at Basic level and return false.
    /// </summary>
    private bool ReadProcessFile()
    {
      bool bReturn = true;

      try
      {
        var xmlDoc = new XmlDocument();
        xmlDoc.Load(ProcessFileName.FullName);
        // The dictionary is cleared only after the XML has loaded without throwing. If the file
        // cannot be parsed, the outer catch returns false and the dictionary keeps whatever it
        // held, which is empty when called from Load.
        DicProcess.Clear();

        // The false argument is used for reading, while WriteProcessFile passes true. If no
        // Processes node is found, the read fails and Load rebuilds the defaults.
        var parentNode = RallazoXmlTools.FindNode(xmlDoc, @"Processes", false);
        if (parentNode == null)
          return false;

        double processDefinitionVersion;
        RallazoXmlTools.ReadAttribute(parentNode, @"Version", out processDefinitionVersion);
        // A file whose Version attribute is below the current format version is copied aside and
        // rejected, so Load falls back to CreateNewProcess and rebuilds the catalogue with
        // defaults. A file at the current or a newer version is read as is.
        if (processDefinitionVersion < s_processDefinitionVersion)
        {
          // Backup name is the file name plus ".v" and the old version number, for example
          // "Process.rallazo.xml.v10" for a version 10 file. If a backup with that name already
          // exists, File.Copy throws and only the error is logged; the file is still rejected.
          string fileNameOld = string.Format("{0}.v{1}", ProcessFileName.FullName, processDefinitionVersion);
          try
          {
            File.Copy(ProcessFileName.FullName, fileNameOld);
            RallazoLogger.LogInfo(string.Format(RallazoStrings.ProcessDefinition_SavingOldFile, fileNameOld));
          }
          catch(Exception exc)
          {
            RallazoLogger.LogError(string.Format(RallazoStrings.ProcessDefinition_SavingOldFileError, fileNameOld, exc.Message));
          }
          return false;
        }
        foreach (XmlNode nodeProcess in parentNode.ChildNodes)
        {
          // Each child node gets a fresh ObsProcessDefinition, so a partly read entry never leaks
          // into the next one.
          var process = new ObsProcessDefinition();
          try
          {
            // An entry that fails to parse, or whose ID was already read, is skipped and makes the
            // whole read return false. Entries added before it stay in the dictionary, and Load
            // then rebuilds everything with defaults.
            if (process.ReadXml(nodeProcess, true) && !DicProcess.ContainsKey(process.ID))
            {
              var refP = new ProcessReference();
              refP.Definition = process;

              // Echelle results are attached to eShel and Whoppshel, and Uvex results to Uvex.
              // Alpy600 and LISA get no results, but any extraction entry is removed from their
              // key -1 defaults on every read. The other types fall through with Results left
              // null.
              switch(process.ID.Type)
              {
                case ERallazoProcessType.eShel :
                case ERallazoProcessType.Whoppshel :
                  refP.Results = new ProcessResults_Echelle();
                  break;

                case ERallazoProcessType.Alpy600 :
                case ERallazoProcessType.Lisa :
                  refP.Definition.ProcessStepDefaultParams[-1].Remove(ERallazoProcessStep.extraction);
                  break;

                case ERallazoProcessType.Uvex :
                  refP.Results = new ProcessResults_Uvex();
                  break;
              }

              // Each Results object loads its own defaults as its definition is read.
              // WriteProcessFile calls SaveDefault on the same objects.
              if (refP.Results != null)
                refP.Results.LoadDefault();

              DicProcess.Add(process.ID, refP);
            }
            else
              bReturn = false;
          }
          catch (Exception ex)
          {
            // An entry whose parsing throws is logged and skipped. Unlike an entry that returns
            // false, this catch does not clear bReturn, so the read can still return true without
            // that entry.
            RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessInventory_ReadFile_error, ex.Message), LogLevel.Basic);
          }
        }
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessInventory_ReadFile_error, ex.Message), LogLevel.Basic);
        return false;
      }

      return bReturn;
    }

    /// <summary>
    /// Builds the whole document in memory, then replaces the file on disk. The result is false if
    /// any definition's WriteXml returns false, but that node stays in the document and the file is
    /// still saved. Any exception is logged at Basic level and gives false.
    /// </summary>
    public bool WriteProcessFile()
    {
      bool bReturn = true;

      try
      {
        XmlDocument xmlDoc = RallazoXmlTools.CreateXmlDoc();
        var parentNode = RallazoXmlTools.FindNode(xmlDoc, @"Processes", true);
        // ToString("0.0") uses the current culture, so the decimal separator written depends on
        // the machine's settings.
        RallazoXmlTools.SetAttribute(parentNode, @"Version", s_processDefinitionVersion.ToString(@"0.0"));

        foreach (var refP in DicProcess.Values)
        {
          var processNode = RallazoXmlTools.AddNode(parentNode, ObsProcessDefinition.XmlNodeName);
          if (!refP.Definition.WriteXml(processNode, true))
            bReturn = false;

          // SaveDefault runs inside the loop, before the document is saved, so results defaults
          // are stored even if the later file save throws.
          if (refP.Results != null)
            refP.Results.SaveDefault();
        }

        // delete previous file if exists, once the new document is built
        if (ProcessFileName.Exists)
          ProcessFileName.Delete();

        // If Save throws after the old file was deleted, no file remains, and the next Load finds
        // none and rebuilds the defaults.
        xmlDoc.Save(ProcessFileName.FullName);
      }
      catch (Exception ex)
      {
        RallazoLogger.LogError(string.Format(RallazoStrings.RallazoProcessInventory_WriteFile_error, ex.Message), LogLevel.Basic);
        bReturn = false;
      }

      return bReturn;
    }

    #endregion
  }
}
