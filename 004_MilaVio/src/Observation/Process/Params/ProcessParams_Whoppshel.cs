/*
 * Supplies the default processing parameters for this echelle setup. It gives a defaults file path
 * under the user application data folder and a built-in table of step parameters keyed by order.
 * In that table, key -1 holds the global steps, and each order from 48 to 84 holds geometry, X
 * calibration and crop settings. LoadDefault tries the base loader first and copies the whole
 * table into StepParamsMgr only when that returns false.
 */
using System.IO;

using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Params;

namespace MilaVio.Observation.Process.Params
{
  public class ProcessParams_Whoppshel : ProcessParams_Echelle
  {
    /// <summary>
    /// sera surcharge par les classes spécifiques aux process
    /// </summary>
    protected override FileInfo DefaultFileName
    {
      get
      {
        // The folder and file name are joined by plain concatenation, so the folder value must end
        // with a path separator for the file to sit inside it.
        return new FileInfo(Config.RallazoConfig.UserApplicationDataFolder + "DefaultsProcessParams_WhoppShel.xml");
      }
    }

    /// <summary>
    /// static method to be used in derived classes when override 
    /// </summary>
    public static ProcessStepParamsOrderDictionary GetDefaultsValues()
    {
      ProcessStepParamsOrderDictionary dic = new ProcessStepParamsOrderDictionary();
      // Orders detection
      ProcessStepParams_Orders orderDetect = new ProcessStepParams_Orders
      {
        Min = 48, Max = 84,
        Detection =
          new ProcessStepParams_OrdersDetectionAuto { OrderReference = new OrderIdentifier { Order = 52 } }
      };

      // -1 is global
      ProcessStepParamsDictionary dic1 = new ProcessStepParamsDictionary();
      // Key -1 stores the steps shared by all orders and cannot clash with the positive order
      // numbers added below.
      dic[-1] = dic1;

      // Etapes globales

      // Masters
      dic1.Add(ERallazoProcessStep.master, new ProcessStepParams_Master());

      // Scaling
      dic1.Add(ERallazoProcessStep.Scale, ProcessStepParams_Scaling.Default());

      // Orders detection
      dic1.Add(ERallazoProcessStep.ordersDetection, orderDetect);

      // Calib detection
      dic1.Add(ERallazoProcessStep.echelleCalibDetection, ProcessStepParams_CalibrationDetection_Whoppshel.Default());

      // PhysCalibIR, read from the global set as eShel's
      dic1.Add(ERallazoProcessStep.echelleCalibIR, new ProcessStepParams_Intensity_Echelle());

      // The bounds come from orderDetect, so Min 48 and Max 84 inclusive give 37 per-order
      // entries, and changing them changes which orders get defaults.
      for (int order = orderDetect.Min; order <= orderDetect.Max; order++)
      {
        // creation des defauts pour chaque ordre
        ProcessStepParamsDictionary ordreList = new ProcessStepParamsDictionary();
        dic.Add(order, ordreList);

        // geometry
        ordreList.Set(ERallazoProcessStep.geometryEchelle, new ProcessStepParams_GeometryEchelle());

        // PhysCalibX
        ordreList.Set(ERallazoProcessStep.echelleCalibX, new ProcessStepParams_CalibX_Echelle());

        ordreList.Set(ERallazoProcessStep.Crop, new ProcessStepParams_Crop());
      }
      return dic;
    }

    public override ProcessParams CreateInstance()
    {
      return new ProcessParams_Whoppshel();
    }

    public override ProcessParams Duplicate()
    {
      // The base copy is cast with as, so a base result of another type comes back as null rather
      // than throwing.
      return base.Duplicate() as ProcessParams_Whoppshel;
    }

    public override bool LoadDefault()
    {
      if (!base.LoadDefault())
      {
        ProcessStepParamsOrderDictionary dic = GetDefaultsValues();

        // Each (order, step) pair is passed to StepParamsMgr.Set with its order, so global steps
        // are stored under -1.
        foreach (int order in dic.Keys)
          foreach (ERallazoProcessStep step in dic[order].Keys)
            StepParamsMgr.Set(step, dic[order][step], order);
      }
      // True is returned whether the base loader succeeded or the built-in table was used.
      return true;
    }
  }
}
