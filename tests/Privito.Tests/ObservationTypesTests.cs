/*
 * Builds observations of each process type in the session folder set up by SessionFolderTests,
 * then checks that they save, load and run their first step. Some tests write and read results,
 * status and process definitions through XML, including the older basket layout. m_folder,
 * m_context and CreateObservation come from the base class, and the "session file" collection
 * keeps these tests apart from other session tests.
 */
using MilaVio.Common.Context;
using MilaVio.Img;
using MilaVio.Observation;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Process;
using MilaVio.Observation.Output;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Results;
using MilaVio.Observation.Process.Status;
using MilaVio.Observation.Process.Step.Polarimetry;
using Xunit;

namespace Privito.Tests;

/// <summary>
/// Every observation type the process inventory offers, made as the session window makes it, on small
/// synthetic frames in a session folder; the running context without its WPF constructor (RunningContextSetup).
/// </summary>
[Collection("session file")]
public class ObservationTypesTests : SessionFolderTests
{
    /// <summary>
    /// Uses the "privito-types-" folder prefix with the Image process for the session.
    /// </summary>
    public ObservationTypesTests() : base("privito-types-", RallazoProcessId.Image) { }

    [Fact]
    public void Every_offered_type_is_created_saved_opened_and_runs_its_first_step()
    {
        // One frame per image class; each basket later picks its file by the class of its header.
        var files = new Dictionary<EnumRallazoImageClass, string>
        {
            [EnumRallazoImageClass.Offset] = "offset.fit", [EnumRallazoImageClass.Dark] = "dark.fit",
            [EnumRallazoImageClass.Flat] = "flat.fit", [EnumRallazoImageClass.Object] = "object.fit",
            [EnumRallazoImageClass.Calibration] = "lamp.fit",
        };
        foreach (var (type, file) in files)
            // Tall enough for the UVEX spectrum area (rows 400 to 500 by default).
            SyntheticFrames.Write(m_folder, file, 48, 560, type == EnumRallazoImageClass.Offset ? 0 : 10,
                (x, y) => type == EnumRallazoImageClass.Offset || type == EnumRallazoImageClass.Dark ? 0 : 1000 + 3 * x);

        var ids = m_context.ProcessInventory.DicProcess.Keys.ToArray();
        // The inventory must offer exactly 13 process ids; adding or dropping one breaks this
        // test.
        Assert.Equal(13, ids.Length);
        foreach (RallazoProcessId id in ids)
        {
            // A distinct name per type and subtype keeps the observation files apart and labels
            // each assertion failure.
            string name = "Star " + id.Type + " " + id.Subtype;
            var obs = CreateObservation(id, name);
            foreach (var basket in obs.Baskets.Values)
                basket.Add(files[basket.Header.Id.RallazoType.Value]);
            Assert.True(obs.Save(), name);

            // A fresh observation is loaded from the saved file, so the checks cover what was
            // written, not the object in memory.
            var opened = new RallazoObservation();
            Assert.True(opened.Load(obs.GetFilename().FullName), name);
            Assert.Equal(id, opened.Process.ProcessIdentifier);
            Assert.IsType(obs.Process.Params.GetType(), opened.Process.Params);
            // The first step in PROCESS_STEP must run on the loaded observation.
            Assert.True(opened.Process.ProcessStep(new ProcessExecContext() { Step = opened.Process.PROCESS_STEP[0] }), name);
        }
    }

    [Fact]
    public void Polarimetry_report_keeps_a_basket_with_fewer_images_in_its_own_columns()
    {
        var obs = CreateObservation(RallazoProcessId.Polarimetry, "Pol");
        var res = (ProcessResults_Polarimetry)obs.Process.Results;
        var ids = obs.Baskets.GetBaskets_PreProcess().Select(b => b.Header.Id).ToArray();
        res.DIC_PHOTOMETRY_RESULTS[ids[0]] = new PolarimetryBasketResults();
        res.DIC_PHOTOMETRY_RESULTS[ids[0]].IMAGES_SPOTS_RESULTS.Add(new SpotsIntensity { SpotA_ADU = 1, SpotB_ADU = 2 });
        res.DIC_PHOTOMETRY_RESULTS[ids[1]] = new PolarimetryBasketResults();
        res.DIC_PHOTOMETRY_RESULTS[ids[1]].IMAGES_SPOTS_RESULTS.Add(new SpotsIntensity { SpotA_ADU = 3, SpotB_ADU = 4 });
        // The second basket holds two images and the first only one.
        res.DIC_PHOTOMETRY_RESULTS[ids[1]].IMAGES_SPOTS_RESULTS.Add(new SpotsIntensity { SpotA_ADU = 5, SpotB_ADU = 6 });

        var csv = new PolarimetryCSV();
        Assert.True(csv.Init(obs));
        // The row for the second image leaves the first basket's columns empty and shows 5, 6 and
        // 5 + 6 = 11 for the second.
        Assert.Contains("2;;;;5;6;11;" + Environment.NewLine, csv.GetReport());
    }

    [Fact]
    public void Echelle_wavelength_calibration_step_status_is_read_back_as_that_step()
    {
        var doc = new System.Xml.XmlDocument();
        var element = doc.AppendChild(doc.CreateElement("Status"));
        var type = new ProcessStatusType(EProcessStatusType.Step);
        // Writes the status type and the echelleCalibX id into the element.
        Assert.True(ProcessStatusCommon.WriteXml_TypeAndId(element, type, ERallazoProcessStep.echelleCalibX));

        object id = null;
        // Reading must give back echelleCalibX as the id, not another step.
        Assert.True(ProcessStatusCommon.ReadXml(element, ref type, ref id));
        Assert.Equal(ERallazoProcessStep.echelleCalibX, id);
    }

    /// <summary>A process definition stored as version 1.0, its baskets under the older "Sockets" name, reads back with its baskets.</summary>
    [Fact]
    public void Old_process_definition_reads_with_its_baskets()
    {
        ObsProcessDefinition definition = m_context.ProcessInventory[RallazoProcessId.Image].Definition;
        var doc = new System.Xml.XmlDocument();
        System.Xml.XmlElement root = doc.CreateElement(ObsProcessDefinition.XmlNodeName);
        doc.AppendChild(root);
        // Writes the current definition, then marks it as version 1.0.
        Assert.True(definition.WriteXml(root, true));
        root.SetAttribute("Version", "1.0");
        System.Xml.XmlNode baskets = root.SelectSingleNode("Baskets")!, sockets = doc.CreateElement("Sockets");
        // Moves each basket node under a new Sockets element, which then takes the place of
        // Baskets.
        while (baskets.HasChildNodes)
            sockets.AppendChild(baskets.FirstChild!);
        root.ReplaceChild(sockets, baskets);

        var read = new ObsProcessDefinition();
        Assert.True(read.ReadXml(root, true));
        // The same number of baskets must be read back, and at least one.
        Assert.Equal(definition.BasketHeader_LIST.Count, read.BasketHeader_LIST.Count);
        Assert.NotEmpty(read.BasketHeader_LIST);
    }

    [Fact]
    public void Imaging_stack_counts_go_with_a_copied_observation_and_are_cleared_on_reset()
    {
        var obs = CreateObservation(RallazoProcessId.Image, "Img");
        ((ProcessResults_Imaging)obs.Process.Results).Stack[BasketId.Object1].Count = 5;

        var copy = obs.Duplicate("Img copy", true, true);
        // The copy must carry the stack count of 5.
        Assert.Equal(5, ((ProcessResults_Imaging)copy.Process.Results).Stack[BasketId.Object1].Count);
        obs.ResetProcess();
        // Resetting clears the original's count to 0.
        Assert.Equal(0, ((ProcessResults_Imaging)obs.Process.Results).Stack[BasketId.Object1].Count);
    }

    [Fact]
    public void Copying_an_echelle_observation_leaves_its_instrumental_response()
    {
        var obs = CreateObservation(RallazoProcessId.eShel, "Ech");
        var res = (ProcessResults_Echelle)obs.Process.Results;
        res.InstrumentalResponse[30] = new RallazoImageProcess();

        obs.Duplicate("Ech copy", true, true);
        // res belongs to the original, which must keep its order-30 response after Duplicate.
        Assert.True(res.InstrumentalResponse.ContainsKey(30));
    }

    [Fact]
    public void Polarimetry_results_are_read_back_with_photometry_and_status()
    {
        var obs = CreateObservation(RallazoProcessId.Polarimetry, "Pol");
        var res = (ProcessResults_Polarimetry)obs.Process.Results;
        res.DIC_PHOTOMETRY_RESULTS[BasketId.Object1] = new PolarimetryBasketResults();
        res.DIC_PHOTOMETRY_RESULTS[BasketId.Object1].IMAGES_SPOTS_RESULTS.Add(new SpotsIntensity { SpotA_ADU = 1, SpotB_ADU = 2 });
        // Marks the master step of Offset1 as complete so that status also goes through save and
        // load.
        res.STATUS_MGR.Update(ERallazoProcessStep.master, BasketId.Offset1, ERallazoStatus.Complete, DateTime.Now, false);
        Assert.True(obs.Save());

        var opened = new RallazoObservation();
        Assert.True(opened.Load(obs.GetFilename().FullName));
        var read = (ProcessResults_Polarimetry)opened.Process.Results;
        // Spot B of the first image must come back as 2 after the file is loaded.
        Assert.Equal(2, read.DIC_PHOTOMETRY_RESULTS[BasketId.Object1].IMAGES_SPOTS_RESULTS[0].SpotB_ADU);
        Assert.Equal(ERallazoStatus.Complete, read.STATUS_MGR.GetStatus(new List<object> { ERallazoProcessStep.master, BasketId.Offset1 }));
    }

    [Fact]
    public void Color_imaging_status_has_a_cmos_step_when_asked()
    {
        var res = new ProcessResults_ImagingColor();
        // Passing true asks for the CMOS step.
        res.InitStatusManager(true);
        Assert.NotNull(res.STATUS_MGR.Get(ERallazoProcessStep.CMOS));
        // The CMOS step must have a child for Object4.
        Assert.True(res.STATUS_MGR.Get(ERallazoProcessStep.CMOS).Children.ContainsKey(BasketId.Object4));
    }

    [Fact]
    public void Detected_order_polynomial_is_read_back_unchanged()
    {
        // The polynomial and RMS values are arbitrary known values; only the polynomial is
        // compared after the round trip.
        var order = new ProcessStepResults_OrderDetection { Polynomial = new[] { 12.5, 0.25 }, RMS = 0.1 };
        var doc = new System.Xml.XmlDocument();
        var node = doc.AppendChild(doc.CreateElement("Order"));
        Assert.True(order.XmlWrite(node));

        var read = new ProcessStepResults_OrderDetection();
        read.XmlRead(node);
        Assert.Equal(order.Polynomial, read.Polynomial);
    }
}
