/*
 * Holds the state of one running instance of the application as a singleton created on first
 * access. That state covers the session, the observer, site, device and process inventories, the
 * camera and per-process parameters, shared workshop controls and tool windows. The private
 * constructor only builds UI pieces. Init must then run once to load each inventory and
 * configuration file from disk, resetting or writing defaults where loading fails. Process
 * parameters live in a dictionary keyed by process id, and each SetProcessParameters call also
 * saves them to their default file. Static Notify methods raise the singleton's events so other
 * components can react to context, device, session folder and process status changes.
 */
using MilaVio.Acquisition;
using MilaVio.Device;
using MilaVio.Device.Camera;
using MilaVio.Device.Software;
using MilaVio.Img;
using MilaVio.Img.Crop;
using MilaVio.Img.Format;
using MilaVio.Img.WorkingTools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Observation.Process.Step.CalibY.ResponseBuilder;
using MilaVio.Resources.Localization;
using MilaVio.Sequence;
using MilaVio.Sequence.Disk;
using MilaVio.Session;
using MilaVio.Spectrum.Lines;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using MilaVio.Observation;
using MilaVio.Config;
using MilaVio.Common.Tools;

namespace MilaVio.Common.Context
{
    public class RallazoRunningContext
    {
        private static RallazoRunningContext m_instance;

        protected UC_Basket m_imgClass;
        protected NewImageFileEventHandler m_ehNewImage;

        /// <summary>
        /// Created on first access by any caller, including the static Notify methods; the
        /// constructor is private, so this getter is the only way to obtain the object.
        /// </summary>
        public static RallazoRunningContext Instance
        {
            get
            {
                if (m_instance == null)
                {
                    m_instance = new RallazoRunningContext();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// UiGlobalContext must exist before Init runs, because the ActiveBasket setter reads it.
        /// ProcessInventory must also exist before Init calls Load on it.
        /// </summary>
        private RallazoRunningContext()
        {
            UiGlobalContext = new UiContext();
            ProcessInventory = new RallazoProcessInventory();

            DragNDropSource = new object();

            // IMAGE_WS_2D is set by a field initializer, which runs before this constructor body,
            // so it already exists here; the three tool controls are attached to it once for the
            // life of the singleton.
            UserControlWT_Stats wtStats = new UserControlWT_Stats();
            IMAGE_WS_2D.AddTools(wtStats, false, false);

            UserControlWT_Histogram wtHisto = new UserControlWT_Histogram();
            IMAGE_WS_2D.AddTools(wtHisto, false, false);

            UCWT_CmosHistogram wtHistoCmos = new UCWT_CmosHistogram();
            IMAGE_WS_2D.AddTools(wtHistoCmos, false, false);

            IMAGE_WS_2D.ShowLoadButton(false);

            CONTEXT_DEVICES = RallazoDeviceContext.Instance;
        }

        /// <summary>
        /// Loads every persisted piece in a fixed order. Inventories come first because the session
        /// defaults below look up observers, sites and instruments in them. Camera parameters come
        /// before the disk acquisition source, which copies them. The process inventory comes
        /// before the Uvex loop, which walks it.
        /// </summary>
        public void Init()
        {
            // The ActiveBasket setter only stores the basket when UiGlobalContext already has an
            // active observation context; otherwise this new basket is dropped.
            ActiveBasket = new RallazoBasket();
            Session = new RallazoSession();

            DeviceInventory = new RallazoDeviceInventory();
            // A failed load falls back to Reset instead of stopping start-up; sites and devices
            // follow the same pattern.
            if (!Observers.Load())
            {
                Observers.Reset();
            }
            if (!ObservationSites.Load())
            {
                ObservationSites.Reset();
            }

            if (!DeviceInventory.Load())
                DeviceInventory.Reset();

            ProcessInventory.Load();

            SequenceLibrary.Instance.Init();

            try
            {
                try
                {
                    // One-time migration: the older session file is copied only when the current
                    // one does not exist yet, so an existing current file is never overwritten; a
                    // copy failure is only logged and start-up goes on.
                    if (RallazoSession.SessionConfigFile_old.Exists && !RallazoSession.SessionConfigFilename.Exists)
                    {
                        RallazoSession.SessionConfigFile_old.CopyTo(RallazoSession.SessionConfigFilename.FullName);
                    }
                }
                catch (Exception ex)
                {
                    System.Console.Error.WriteLine(string.Format("Failure while importing session file \"{0}\" to \"{1}\": \"{2}\"", RallazoSession.SessionConfigFile_old.FullName, RallazoSession.SessionConfigFilename, ex.Message));
                }


                // Without a session file, a new session is built from defaults: the process id
                // from the first-start settings, the default session folder created if absent, the
                // first observer, and the placeholder entries for no site and no instrument.
                if (File.Exists(RallazoSession.SessionConfigFilename.FullName))
                    Session.LoadXml();
                else
                {
                    Session.ProcessId = RallazoFirstStartIni.ProcessId;
                    if (!RallazoConfig.INSTANCE.SessionDefaultFolder.Exists)
                        RallazoConfig.INSTANCE.SessionDefaultFolder.Create();

                    // Index 0 and the two name lookups throw if the collections lack those
                    // entries; the outer catch then only logs the message, leaving Session partly
                    // filled.
                    Session.Context.Observer = Observers.Observers[0];
                    Session.Context.Site = ObservationSites[RallazoSites.NoSiteName];
                    Session.Context.Instrument = DeviceInventory.DicInstrument[RallazoDeviceInventory.NoInstrumentName];
                    Session.SetWorkingFolder(RallazoConfig.INSTANCE.SessionDefaultFolder);
                }
            }
            catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
            }

            // The per-user file is tried first; if it fails, the file from the shared folder is
            // read when present, and the result is saved under the per-user name so later starts
            // read it directly. The save runs even when no old file exists, writing the current
            // values.
            if (!PARAMS_CAMERA.LoadXml(CAMERA_PARAMS_FILENAME))
            {
                try
                {
                    if (File.Exists(CAMERA_PARAMS_FILE_OLD))
                    {
                        PARAMS_CAMERA.LoadXml(CAMERA_PARAMS_FILE_OLD);
                    }
                }
                catch { }

                PARAMS_CAMERA.SaveXml(CAMERA_PARAMS_FILENAME);
            }

            CroppingInventory.Load();

            // Must follow the camera parameter load, since a freshly built source is given a
            // duplicate of PARAMS_CAMERA.
            SOURCE_ACQ_ITEM_DISK = new AcqSource_ItemDisk();
            if (!SOURCE_ACQ_ITEM_DISK.LoadXml())
            {
                // Reached only when no saved source could be read: the source is set to use the
                // session folder and given the camera parameters, then saved so the next start
                // loads it.
                SOURCE_ACQ_ITEM_DISK.ITEM_DISK.UseSessionFolder = true;
                SOURCE_ACQ_ITEM_DISK.SEQUENCE_ITEM.SetDeviceParam(this.PARAMS_CAMERA.Duplicate() as CameraParams);
                SOURCE_ACQ_ITEM_DISK.SaveXml();
            }

            // Pre-fills the parameter cache for each Uvex process whose subtype name parses as an
            // integer; for example, subtype name "2" yields ProcessParams_Uvex(2). Other Uvex
            // entries are left for lazy creation in GetProcessParameters.
            foreach (ProcessReference reference in ProcessInventory.DicProcess.Values)
            {
                int num;
                if ((reference.Definition.ID.Type == ERallazoProcessType.Uvex) && int.TryParse(reference.Definition.SubtypeName, out num))
                {
                    ProcessParams_Uvex item = new ProcessParams_Uvex(num);
                    if (!item.LoadDefault())
                    {
                        // Fallback area when no default file loads: Top 500 above Bottom 400, a
                        // band 100 units high.
                        item.Extraction.SpectrumArea.Top = 500.0;
                        item.Extraction.SpectrumArea.Bottom = 400.0;
                    }
                    // Dictionary.Add throws for a key already present, so this relies on the cache
                    // holding no entry for the id yet; unlike SetProcessParameters, it saves no
                    // file.
                    m_dicProcessParameters.Add(reference.Definition.ID, item);
                }
            }
        }

        /// <summary>
        /// Writes the in-memory camera parameters to the per-user file and returns what SaveXml
        /// reports.
        /// </summary>
        public bool SaveCameraParams()
        {
            return PARAMS_CAMERA.SaveXml(CAMERA_PARAMS_FILENAME);
        }

        /// <summary>
        /// Closes every window of the application; the close flags on the tool windows held as
        /// fields are raised first, since the loop below reaches those windows too.
        /// </summary>
        public void CloseWindows()
        {
            WinNote.CanCloseWindow = true;
            WinFitViewer.CanCloseWindow = true;
            WinResponseCurveBuilder.CanCloseWindow = true;
            WinResponseCurveBuilder_Echelle.CanCloseWindow = true;
            WinSeqEditor.CanCloseWindow = true;
            WinSeqsEditor.CanClose = true;

            foreach (Window w in Application.Current.Windows)
            {
                w.Close();
            }
        }

        /// <summary>
        /// Raised through the static Notify methods below; OnCloseMilaVio is static, so subscribers
        /// can attach before or without using the instance.
        /// </summary>
        public event SessionContextChangedEventHandler ObservationContextChanged;
        public event EventHandler OnLinkAcquisitionToSession;
        public event EventHandler<DeviceIdentifier> OnSelectDevice;
        public static event EventHandler OnCloseMilaVio;
        public event EventHandler OnProcessStatusChanged;

        /// <summary>
        /// Each Notify method reads Instance, creating the singleton if needed, and raises its
        /// event only when it has subscribers; this one passes a null sender, the others pass the
        /// singleton.
        /// </summary>
        public static void NotifyProcessStatusChanged()
        {
            if (Instance.OnProcessStatusChanged != null)
                Instance.OnProcessStatusChanged(null, new EventArgs());
        }
        public static void NotifyObservationContextChange(RallazoBasket p_newActiveImgClass)
        {
            if (Instance.ObservationContextChanged != null)
                Instance.ObservationContextChanged(Instance, new SessionContextChangedEventArgs(p_newActiveImgClass));
        }
        public static void NotifySelectDevice(DeviceIdentifier device_id)
        {
            if (Instance.OnSelectDevice != null)
                Instance.OnSelectDevice(Instance, device_id);
        }
        public static void NotifyCloseMilaVio()
        {
            if (OnCloseMilaVio != null)
                OnCloseMilaVio(Instance, new EventArgs());
        }

        public event EventHandler<string> OnSessionFolderChanged;
        public static void NotifySessionFolderChanged(string folder)
        {
            if (Instance.OnSessionFolderChanged != null)
                Instance.OnSessionFolderChanged(Instance, folder);
        }

#region Configuration files ---------------------------

        /// <summary>
        /// The folder string is joined to the file name without a separator, so it must already end
        /// with one; the old path below uses the shared folder instead of the per-user one.
        /// </summary>
        private string CAMERA_PARAMS_FILENAME
        {
            get { return RallazoConfig.UserApplicationDataFolder + "CameraDefaultParams.xml"; }
        }

        // Before multi user was handled
        private string CAMERA_PARAMS_FILE_OLD
        {
            get { return RallazoConfig.CommonApplicationDataFolder + "CameraDefaultParams.xml"; }
        }

#endregion

#region Default Image Params --------------------------
        /// <summary>
        /// Retourne le jeu des paramètres de traitement pour le process id demandé.
        /// @param[in] Identifiant du process pour lequel on veut les paramètres.
        /// @return Le jeu de paramètres par défaut attaché au PID.
        /// @warning Retourne un jeu de paramètres robotisé donc même si il a été modifier,
        /// il faut appeler la fonction SetProcessParameters() pour sauvegarder c'est changement.
        /// </summary>
        public ProcessParams GetProcessParameters(RallazoProcessId process_id)
        {
            // On a cache miss, the factory creates the parameters, LoadDefault fills them, and
            // SetProcessParameters both caches and saves them, so the first request for an id
            // writes its default file. Later calls return the same cached object.
            if (!m_dicProcessParameters.ContainsKey(process_id))
            {
                ProcessParams param = ProcessParamsFactory.GetProcessParameters(process_id);
                param.LoadDefault();
                SetProcessParameters(process_id, param);
            }

            return m_dicProcessParameters[process_id];
        }

        /// <summary>
        /// Enregistre les paramètres par défaut d'un process.
        /// @param[in] process_id L'identifiant du processus.
        /// @param[in] process_parameters Les paramètres spécifiques au processus.
        /// @post Les paramètres sont stockés en référence dans un dictionnaire en interne
        /// mais sont sauvegardés aussi dans un fichier XML.
        /// En cas de spectre multiple, il sauvegarde plusieurs fichiers XML.
        /// </summary>
        public void SetProcessParameters(RallazoProcessId process_id, ProcessParams process_parameters)
        {
            // Inserts or replaces the cached entry; the dictionary keeps the caller's reference,
            // so later edits to that object show through GetProcessParameters.
            if (!m_dicProcessParameters.ContainsKey(process_id))
            {
                m_dicProcessParameters.Add(process_id, process_parameters);
            }
            else
            {
                m_dicProcessParameters[process_id] = process_parameters;
            }

            process_parameters.SaveDefault();
        }


        /// <summary>
        /// Cache of parameters keyed by process id, filled eagerly for Uvex ids in Init and lazily
        /// in GetProcessParameters.
        /// </summary>
        private Dictionary<RallazoProcessId, ProcessParams> m_dicProcessParameters = new Dictionary<RallazoProcessId, ProcessParams>();


        /// <summary>
        /// @deprecated Utiliser GetProcessParameters()
        /// </summary>
        public ProcessParams_Alpy PARAMS_ALPY
        {
            get
            {
                // The as cast yields null if the cached object for this id is of another type; the
                // same holds for the other typed accessors below.
                return GetProcessParameters(RallazoProcessId.Alpy600) as ProcessParams_Alpy;
            }
            set
            {
                SetProcessParameters(RallazoProcessId.Alpy600, value);
            }
        }

        /// <summary>
        /// @deprecated Utiliser GetProcessParameters()
        /// </summary>
        public ProcessParams_Lisa PARAMS_LISA
        {
            get
            {
                return GetProcessParameters(RallazoProcessId.Lisa) as ProcessParams_Lisa;
            }
            set
            {
                SetProcessParameters(RallazoProcessId.Lisa, value);
            }
        }

        /// <summary>
        /// Paramètre de la polarimétrie affectés au process id Polarimetry
        /// </summary>
        public ProcessParams_Polarimetry PARAMS_POLARIMETRY
        {
            get
            {
                return GetProcessParameters(RallazoProcessId.Polarimetry) as ProcessParams_Polarimetry;
            }
            set
            {
                SetProcessParameters(RallazoProcessId.Polarimetry, value);
            }
        }

        /// <summary>
        /// @deprecated Utiliser GetProcessParameters()
        /// </summary>
        public ProcessParams_Echelle PARAMS_ESHEL
        {
            get
            {
                return GetProcessParameters(RallazoProcessId.eShel) as ProcessParams_Echelle;
            }
            set
            {
                SetProcessParameters(RallazoProcessId.eShel, value);
            }
        }

        /// <summary>
        /// @deprecated Utiliser GetProcessParameters()
        /// </summary>
        public ProcessParams_Whoppshel PARAMS_WHOPPSHEL
        {
            get
            {
                return GetProcessParameters(RallazoProcessId.Whoppshel) as ProcessParams_Whoppshel;
            }
            set
            {
                SetProcessParameters(RallazoProcessId.Whoppshel, value);
            }
        }

        /// <summary>
        /// @deprecated Utiliser GetProcessParameters()
        /// </summary>
        public ProcessParams_Uvex GetUvexParameters(RallazoProcessId process_id = null)
        {
            // With no id, the session's process is used, but only when it is a Uvex process;
            // otherwise null is returned. IsContextType is false when Session or its ProcessId is
            // null, so a null id never reaches GetProcessParameters.
            if (process_id == null)
            {
                if (!IsContextType(ERallazoProcessType.Uvex))
                    return null;

                process_id = Session?.ProcessId;
            }
            return GetProcessParameters(process_id) as ProcessParams_Uvex;
        }

        public RallazoSession Session
        {
            get; set;
        }

        /// <summary>
        /// @Deprecated Should use: UiGlobalContext.ActiveObservation
        /// </summary>
        public RallazoObservation ActiveObservation
        {
            get { return UiGlobalContext.ActiveObservation; }
            set { UiGlobalContext.ActiveObservation = value; }
        }

        /// <summary>
        /// @Deprecated Uses ActiveObservationContext.CurrentBasket and keeps a retro-compatibility
        /// </summary>
        public RallazoBasket ActiveBasket
        {
            get
            {
                // Null when no observation context is active; the setter likewise discards the
                // value in that case.
                return UiGlobalContext.ActiveObservationContext?.CurrentBasket;
            }
            set
            {
                if (UiGlobalContext.ActiveObservationContext != null)
                {
                    UiGlobalContext.ActiveObservationContext.CurrentBasket = value;
                }
            }
        }

        public bool IsAcquisitionAvailable
        {
            get;set;
        }

        public bool IsLinkedToAcquisition
        {
            get;set;
        }

        public AcquisitionEvent ACQUISITION_EVENT
        {
            get { return AcquisitionEvent.Instance; }
        }
        /// <summary>
        /// Raises OnLinkAcquisitionToSession on the singleton, creating it if needed, only when
        /// there are subscribers.
        /// </summary>
        public static void LinkAcquisitionToSession()
        {
            if (Instance.OnLinkAcquisitionToSession != null)
                Instance.OnLinkAcquisitionToSession(Instance, new EventArgs());
        }

        /// <summary>
        /// @deprecated UiContext
        /// </summary>
        public UiContext UiGlobalContext { get; set; }

        /// <summary>
        /// @deprecated RunningSequence
        /// </summary>
        public SequenceItem ActiveSequenceItem
        {
            get;set;
        }

           /// <summary>
        /// Vérifie que l’élément en cours est soit eShel, soit Whoppshel
        /// </summary>
        /// <param name="p_obs">Observation à inspecter. Dans le cas où p_obs vaut null, le context de session est utilisé.</param>
        public bool IsContextType_eShel(RallazoObservation p_obs = null)
        {
            // Example: a session whose process type is Whoppshel fails the first test and passes
            // the second, so the result is true.
            if (IsContextType(ERallazoProcessType.eShel, p_obs))
                return true;
            if (IsContextType(ERallazoProcessType.Whoppshel, p_obs))
                return true;

            return false;
        }

        /// <summary>
        /// Il est toujours préférable d’utiliser cette fonction pour déterminer le type de l’acquisition en cours.
        /// Cette fonction gère la logique de détection.
        /// </summary>
        /// <param name="p_obs">Observation à inspecter. Dans le cas où p_obs vaut null, le context de session est utilisé.</param>
        public bool IsContextType(ERallazoProcessType p_type, RallazoObservation p_obs = null)
        {
            // A given observation takes precedence: its own process type decides, and the session
            // is not consulted.
            if (p_obs != null)
            {
                if (p_obs.Process.ProcessIdentifier.Type == p_type)
                    return true;
                return false;
            }

            // With no observation, the result is false whenever Session or its ProcessId is
            // missing.
            if (Session?.ProcessId != null && Session.ProcessId.Type == p_type)
                return true;
            return false;
        }

        public static BitmapFrame IconApp
        {
            get
            {
                try
                {
                    // Loads the icon from the application's packed resources; any failure to load
                    // yields null instead of an exception.
                    return BitmapFrame.Create(new Uri("pack://application:,,,/Resources/Logo/Icon_Privito.ico", UriKind.RelativeOrAbsolute));
                }
                catch (Exception ex)
                {
                    String err = ex.Message;
                    return null;
                }
            }
        }

        /// <summary>
        /// @deprecated RunningSequence
        /// </summary>
        public RallazoDeviceInventory DeviceInventory
        {
            get;set;
        }

        public RallazoProcessInventory ProcessInventory
        {
            get; set;
        }

        /// <summary>
        /// @deprecated RallazoSites
        /// </summary>
        public RallazoSites ObservationSites
        {
            // This property initializer, like the ones for Observers and CroppingInventory,
            // creates the object at construction, so Init can call Load on it directly.
            get; set;
        } = new RallazoSites();

        /// <summary>
        /// @deprecated RallazoObserver
        /// </summary>
        public RallazoObservers Observers
        {
            get; set;
        } = new RallazoObservers();

        public AcqSource_ItemDisk SOURCE_ACQ_ITEM_DISK
        {
            get; private set;
        }

#endregion

        /// <summary>
        /// Filled in place by LoadXml during Init and written back by SaveCameraParams.
        /// </summary>
        public CameraParams PARAMS_CAMERA = new CameraParams();
        public ImageCroppingInventory CroppingInventory
        {
            get; set;
        } = new ImageCroppingInventory();

        public RallazoDeviceContext CONTEXT_DEVICES { get; private set; }

        public UserControl_WorkshopImage IMAGE_WS_2D = new UserControl_WorkshopImage();
        // Vue 1D profiles
        public UserControl_WorkshopProfil IMAGE_DP_1D = new UserControl_WorkshopProfil();

#region Windows

        /// <summary>
        /// These windows are created once with the singleton and kept for the whole run;
        /// CloseWindows sets their close flags before shutting every window.
        /// </summary>
        public Window_notepad WinNote = new Window_notepad();
        public Window_FitViewer WinFitViewer = new Window_FitViewer();
        public Window_ResponseTool WinResponseCurveBuilder = new Window_ResponseTool();
        public Window_ResponseTool_eShel WinResponseCurveBuilder_Echelle = new Window_ResponseTool_eShel();
        public Window_SequenceEditor WinSeqEditor = new Window_SequenceEditor(false, true);
        public Window_SequencesEditor WinSeqsEditor = new Window_SequencesEditor();

        public object DragNDropSource
        {
            get; set;
        }
#endregion

        /// <summary>
        /// Switches a single-order wavelength calibration to another method. The current method's
        /// parameters are first stored in saved_parameters, replacing any earlier entry, so
        /// switching back restores them. The new method's parameters come from the first available
        /// source, in order: a non-null saved entry (the same object), a duplicate of the active
        /// process defaults when they use that method, or fresh defaults.
        /// </summary>
        public void GetCalibrationDefaultParameters(ProcessStepParams_CalibrationX_SingleOrder current_calibration_parameters, EWavelengthCalibrationMethod new_method, Dictionary<EWavelengthCalibrationMethod, ProcessStepParams> saved_parameters, out ProcessStepParams_CalibrationX_SingleOrder new_method_parameters)
        {
            new_method_parameters = new ProcessStepParams_CalibrationX_SingleOrder();

            if (saved_parameters.ContainsKey(current_calibration_parameters.Method))
                saved_parameters[current_calibration_parameters.Method] = current_calibration_parameters.MethodParams;
            else
                saved_parameters.Add(current_calibration_parameters.Method, current_calibration_parameters.MethodParams);

            new_method_parameters.Method = new_method;

            if (saved_parameters.ContainsKey(new_method) && saved_parameters[new_method] != null)
            {
                new_method_parameters.MethodParams = saved_parameters[new_method];
                return;
            }

            // Needs Session and its ProcessId to be set. Example: going from automatic to manual
            // with no manual entry saved, under an Alpy600 session whose default method is
            // automatic, ends with new manual parameters built from an empty array and NaN.
            ProcessStepParams_CalibrationX_SingleOrder ParamsOfActiveSpectrum = null;

            switch (Instance.Session.ProcessId.Type)
            {
                case Observation.Process.ERallazoProcessType.Alpy600:
                    ParamsOfActiveSpectrum = Instance.PARAMS_ALPY.CalibrationX;
                    break;
                case Observation.Process.ERallazoProcessType.Lisa:
                    ParamsOfActiveSpectrum = Instance.PARAMS_LISA.CalibrationX;
                    break;
                case Observation.Process.ERallazoProcessType.Uvex:
                    ParamsOfActiveSpectrum = Instance.GetUvexParameters().CalibrationX;
                    break;
                // Other process types have no defaults to borrow and go straight to fresh
                // parameters.
                default:
                    break;
            }

            if (ParamsOfActiveSpectrum != null && ParamsOfActiveSpectrum.Method == new_method)
            {
                new_method_parameters.MethodParams = ParamsOfActiveSpectrum.MethodParams.Duplicate();
                return;
            }

            switch (new_method)
            {
                case EWavelengthCalibrationMethod.automatic:
                    new_method_parameters.MethodParams = new ProcessStepParams_CalibrationX_SingleOrder_Auto();
                    break;

                case EWavelengthCalibrationMethod.automatic_two_pass:
                    new_method_parameters.MethodParams = new ProcessStepParams_CalibrationX_TwoPass();
                    break;

                case EWavelengthCalibrationMethod.set_line:
                    new_method_parameters.MethodParams = new ProcessStepParams_CalibrationX_SetLine();
                    break;

                case EWavelengthCalibrationMethod.manual:
                    new_method_parameters.MethodParams = new ProcessStepParams_CalibX_manual(new double[] { }, double.NaN);
                    break;
                // A method not listed here leaves MethodParams as the
                // ProcessStepParams_CalibrationX_SingleOrder constructor set it.
                default:
                    break;
            }
        }

        /// <summary>
        /// Lists the auto-calibration settings, the main configuration, every LogFile*.txt in the
        /// shared data folder, then the process inventory, sequence library and session files. The
        /// second argument is true only for the log files, and 10 is just the initial capacity.
        /// </summary>
        public List<Window_progressInfo.Duplicate_FileInfo> GetConfigurationFiles()
        {
            List<Window_progressInfo.Duplicate_FileInfo> listOfFilesbis = new List<Window_progressInfo.Duplicate_FileInfo>(10);

            listOfFilesbis.Add(new Window_progressInfo.Duplicate_FileInfo(AutoCalibrationParams.CONFIG_FILENAME, false));
            listOfFilesbis.Add(new Window_progressInfo.Duplicate_FileInfo(RallazoConfig.Configuration_Filename, false));
            DirectoryInfo myDI = new DirectoryInfo(RallazoConfig.CommonApplicationDataFolder);

            foreach (FileInfo fi in myDI.GetFiles("LogFile*.txt"))
            {
                listOfFilesbis.Add(new Window_progressInfo.Duplicate_FileInfo(fi, true));
            }

            listOfFilesbis.Add(new Window_progressInfo.Duplicate_FileInfo(RallazoProcessInventory.ProcessFileName, false));
            listOfFilesbis.Add(new Window_progressInfo.Duplicate_FileInfo(SequenceLibrary.Filename, false));
            listOfFilesbis.Add(new Window_progressInfo.Duplicate_FileInfo(RallazoSession.SessionConfigFilename, false));

            return listOfFilesbis;
        }
    }
}
