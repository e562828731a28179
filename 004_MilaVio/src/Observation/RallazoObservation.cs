/*
 * Holds one observation: its name, creation time, target object, observing context, image baskets
 * and the processing pipeline built for its process type. It saves and loads all of that as one
 * XML file in the session folder, and lists the files an archive of the observation would need.
 * CreateObservation and ReadXml both go through CreateProcess, which swaps in a process from the
 * factory and points its tracer at the observation's process log. Saving can be held off by nested
 * EnableObservationSave(false) calls, which must each be balanced by EnableObservationSave(true).
 * Older files (Version below 3) have their basket numbering shifted and their image counts rebuilt
 * after loading.
 */
using FITS;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using static MilaVio.Common.Tools.Window_progressInfo;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Definition;
using MilaVio.Observation.Definition.Context;
using MilaVio.Observation.Process;
using MilaVio.Observation.Process.Params;
using MilaVio.Resources.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;

namespace MilaVio.Observation
{
    public class RallazoObservation
    {
        /// <summary>
        /// Nesting counter for EnableObservationSave; Save writes nothing while it is above zero.
        /// It is changed only through Interlocked.
        /// </summary>
        int _SaveBlockageCounter;

        public string                        Name          { get; set; }
        public DateTime                      CreationDate  { get; set; }
        public RallazoContext                    Context       { get; set; }
        public RallazoObservationObject          ObsObject     { get; set; }
        public ObsProcess                    Process       { get; set; }

        public RallazoBasketArray                Baskets = new RallazoBasketArray();
        public static  readonly String       s_strObservation = "Observation";
        public static readonly String        FileExtension    = "obs.rallazo";

        public RallazoObservation()
        {
            Name          = string.Empty;
            CreationDate  = DateTime.Now;
            ObsObject     = new RallazoObservationObject();
            Context       = new RallazoContext();
            Process       = new ObsProcess(this, RallazoProcessId.Unknown);
        }

        /// <summary>
        /// Builds the list in this order: basket images as session-folder paths, then the process
        /// files, then the observation file put first, then log files put just after it. Only log
        /// entries are flagged true in Duplicate_FileInfo.
        /// </summary>
        public List<Duplicate_FileInfo> GetAllFiles(bool include_observation, bool include_baskets_files, bool include_process_steps_files, bool include_process_final_files)
        {
            List<Duplicate_FileInfo> list = new List<Duplicate_FileInfo>();

            if (include_baskets_files)
            {
                foreach (var basket in Baskets.Values)
                {
                    foreach (var item in basket)
                    {
                        // Basket entries are names relative to the session folder, so they are
                        // joined to its full path here.
                        FileInfo filein = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + item);
                        list.Add(new Duplicate_FileInfo(filein, false));
                    }
                }
            }

            list.AddRange(Process.GetAllFiles(include_process_steps_files, include_process_final_files));

            if (include_observation)
                list.Insert(0, new Duplicate_FileInfo(GetFilename(), false));

            if (include_process_final_files)
            {
                foreach (var item in FindLogFiles())
                {
                    // Inserting at 1 assumes the observation file is at 0. Without
                    // include_observation, the logs land after the first basket or process file,
                    // or at 0 if the list is still empty.
                    list.Insert(Math.Min(1, list.Count), new Duplicate_FileInfo(item, true));
                }
            }

            return list;
        }

        public void Export()
        {
            var wnd = new Window_ArchivateObservation(this);
            wnd.ShowDialog();
        }

        /// <summary>
        /// Unlinks the old process's tracer before replacing it, so the old tracer no longer writes
        /// for this observation. The new tracer is linked to the results tracer and writes to the
        /// .processlog.txt file named after the observation.
        /// </summary>
        void CreateProcess(RallazoProcessId process_identifier)
        {
            Process.ProcessTracer.Unlink();
            Process = ProcessFactory.Create(this, process_identifier);
            Process.ProcessTracer.Link(Process.Results.TRACER);
            Process.ProcessTracer.SetFileInfos(GetFilenameLog().FullName, 0, 1, Process.TracerHeaderLine);
        }

        #region Observation properties
        /// <summary>
        /// Create a new observation
        /// </summary>
        public static RallazoObservation CreateObservation(String p_inName, RallazoObservationObject p_inObject, RallazoContext p_inSessionContext, RallazoProcessId process_id)
        {
            // The context is duplicated, so later edits to the observation's context do not reach
            // the session context that was passed in.
            var obs = new RallazoObservation()
            {
                Name = p_inName,
                ObsObject = p_inObject,
                Context = p_inSessionContext.Duplicate(),
            };

            // The baskets come from the process definition, so their set of slots matches the
            // chosen process type.
            var process = RallazoRunningContext.Instance.ProcessInventory[process_id];
            obs.Baskets = process.Definition.CreateImageBasket();
            obs.CreateProcess(process_id);

            return obs;
        }


        /// <summary>
        /// Launch process in a windows
        /// </summary>
        public ObsProcess GetComputeProcess()
        {
            return Process;
        }
        #endregion
        #region Get attributes

        /// <summary>
        /// Builds a fresh observation for the same process type, then replaces its process with a
        /// copy of this one. When process parameters are not to be copied, the fresh defaults made
        /// by CreateObservation are put back. Baskets are always copied.
        /// </summary>
        public RallazoObservation Duplicate(String name, bool duplicateObjectDefinition, bool duplicateProcessParams, bool keepSubFolderConfiguration = false)
        {
            RallazoObservationObject obj = duplicateObjectDefinition ? this.ObsObject.Duplicate() : new RallazoObservationObject() ;
            var res = CreateObservation(name, obj, this.Context.Duplicate(), Process.ProcessIdentifier);

            // param. could be kept and copied according to the options...
            var tmp = res.Process.Params;
            res.Process = Process.Duplicate(duplicateProcessParams, keepSubFolderConfiguration);

            // but observation should always be updated !
            if (!duplicateProcessParams)
                res.Process.Params = tmp;

            // Points the copied process at the new observation and links its tracer to the new
            // observation's own log file, whose name comes from the new name.
            res.Process.OBSERVATION = res;
            res.Process.ProcessTracer.Link(res.Process.Results.TRACER);
            res.Process.ProcessTracer.SetFileInfos(res.GetFilenameLog().FullName, 0, 1, Process.TracerHeaderLine);

            res.Baskets = Baskets.Duplicate();
            return res;
        }

        public override string ToString()
        {
            return Name;
        }

        public ERallazoStatus GetStatus_SourceData()
        {
            var list = new List<String>();
            return GetStatus_SourceData(ref list);
        }

        /// <summary>
        /// Returns the highest of the context, object and basket statuses in ERallazoStatus order,
        /// starting from Complete. If Name is already in the list, a dependency loop is logged with
        /// every listed name and Missing is returned at once. This method only reads the list and
        /// never adds Name to it.
        /// </summary>
        public ERallazoStatus GetStatus_SourceData(ref List<String> p_lstObsNameUsed)
        {
            var rres = ERallazoStatus.Complete;

            if (p_lstObsNameUsed.Contains(Name))
            {
                var builder = new StringBuilder();
                foreach (var name in p_lstObsNameUsed)
                    builder.Append(" " + name);
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoObservation_GetStatus_dependenceLoopFound, builder), LogLevel.Basic);
                return ERallazoStatus.Missing;
            }

            var context = Context.Status;
            if (context > rres)
                rres = context;

            var object_status = ObsObject.Status;
            if(object_status > rres)
                rres = object_status;

            var process_status = Baskets.Status();
            if (process_status > rres)
                rres = process_status;

            return rres;
        }

        public ERallazoStatus GetStatus_ProcessData()
        {
            return Process.GetStatus();
        }
        #endregion

        #region Files
        /// <summary>
        /// Source data file
        /// </summary>
        /// <returns></returns>
        public FileInfo GetFilename()
        {
            // The name goes through GetValidFileName, so the file name can differ from Name; for
            // example, observation "Vega" gives "Vega.obs.rallazo" in the session folder.
            return new FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + RallazoFileDlg.GetValidFileName(this.Name) + "." + FileExtension);
        }

        /// <summary>
        /// Log of computing process
        /// </summary>
        /// <returns></returns>
        public FileInfo GetFilenameLog()
        {
            return new FileInfo(RallazoRunningContext.Instance.Session.Folder?.ToString() + "\\" + RallazoFileDlg.GetValidFileName(Name) + ".processlog.txt");
        }

        public FileInfo[] FindLogFiles()
        {
            var folder = RallazoRunningContext.Instance.Session.Folder;
            // The wildcard catches the .processlog.txt file and any other extension after
            // ".processlog.".
            var maskWithoutExt = RallazoFileDlg.GetValidFileName(Name) + ".processlog.*";
            return folder.GetFiles(maskWithoutExt);
        }
        #endregion
        #region Saving
        /// <summary>
        /// Enable or disable saving. At the end of the task, make sure to call it with @Sav= true if not, any saving request will be disabled.
        /// </summary>
        /// <param name="enable">if @enable=true then trigger down counter else rasie up counter</param>
        public void EnableObservationSave (bool enable)
        {
            if(enable)
                Interlocked.Decrement(ref _SaveBlockageCounter);
            else
                Interlocked.Increment(ref _SaveBlockageCounter);
        }

        /// <summary>
        /// Save observation into xml file
        /// </summary>
        public Boolean Save()
        {
            // While saving is held off, true is returned without writing, so callers cannot tell a
            // skipped save from a real one.
            if (_SaveBlockageCounter >0)
                return true;

            Stopwatch clock = new Stopwatch();
            clock.Start();

            // An observation whose process type is still Unknown is never written, and false is
            // returned.
            if (Process.ProcessIdentifier.Type == ERallazoProcessType.Unknown)
                return false;

            var file = this.GetFilename();
            RallazoLogger.LogInfo(String.Format(RallazoStrings.RallazoObservation_SaveToXmlFile, file.FullName), LogLevel.Expert);
            try
            {
                var doc      = RallazoXmlTools.CreateXmlDoc();
                XmlWrite(doc);

                // Any existing file is deleted before the new document is saved over its path.
                if (file.Exists)
                    file.Delete();

                doc.Save(file.FullName);

                clock.Stop();
                // The localized success text takes the file name as {0}; the elapsed milliseconds
                // are appended as {1}.
                RallazoLogger.LogInfo(String.Format(RallazoStrings.RallazoObservation_SaveToXmlFile_success + " time [" + "{1}" + "]ms", file.Name, clock.ElapsedMilliseconds), LogLevel.Expert);
                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoObservation_SaveToXmlFile_error, file.FullName, ex.Message), LogLevel.Basic);
                return false;
            }
        }

        /// <summary>
        /// Load observation from xml data file
        /// </summary>
        public bool Load(string filename)
        {
            try
            {
                var file = new FileInfo(filename);
                var doc = new XmlDocument();
                doc.Load(file.FullName);
                var bOk = this.ReadXml(doc);
                if (!bOk)
                    return false;

                // The constructor sets CreationDate to now. If the file had no CreationDate
                // attribute, the value is still within 10 seconds of now, so the file's creation
                // time is used instead. A stored date older than 10 seconds is kept.
                if ((DateTime.Now - CreationDate).TotalSeconds < 10)
                    CreationDate = file.CreationTime;

                return true;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoSession_loadXmlObservation_error, ex.Message), LogLevel.Basic);
                return false;
            }
        }
        #endregion
        #region IO
        /// <summary>
        /// Ecriture d'une observation dans le noeud XML fils du noeud donné en paramètre.
        /// </summary>
        public Boolean XmlWrite(XmlNode p_xmlRootNode)
        {
            Boolean bRes = true;
            try
            {
                var obsNode = RallazoXmlTools.FindNode(p_xmlRootNode, s_strObservation, true);
                if (obsNode == null)
                    return false;

                RallazoXmlTools.SetAttribute(obsNode, "Name", Name, true);
                RallazoXmlTools.SetAttribute(obsNode, "CreationDate", CreationDate.Ticks.ToString(), true);
                //Write the Algorithm object version in the first observation node
                RallazoXmlTools.SetAttribute(obsNode, "Version", "4", true);
                RallazoXmlTools.SetAttribute(obsNode, "PrivitoVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString(), true);

                //Ecriture de l'objet de l'observation
                if (!ObsObject.XmlWrite(ref obsNode))
                    bRes = false;

                // Ecriture du contexte de calcul
                if (!Context.WriteXml(obsNode))
                    bRes = false;

                //Ecriture des baskets
                if (!Baskets.XmlWrite(ref obsNode))
                    bRes = false;

                // Saving of computed process related materials
                if (!Process.XmlWrite(obsNode))
                    bRes = false;
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservation_XmlWrite_error, ex.Message), LogLevel.Basic);
                return false;
            }
            return bRes;
        }

        /// <summary>
        /// Lecture d'une observation dans le noeud XML donné en paramètre
        /// </summary>
        public Boolean ReadXml(XmlNode p_xmlNodeRoot)
        {
            bool bRes = true;
            try
            {
                var obsNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strObservation, false);
                if (obsNode == null)
                    return false;

                // Stays 0 when the Version attribute is missing, so such files are treated as
                // older than version 3.
                double version = 0;

                //Recuperation des attributs du noeud de l'observation
                foreach (XmlAttribute attribut in obsNode.Attributes)
                {
                    switch (attribut.Name)
                    {
                        case "Name":
                            Name = attribut.Value;  //Recuperation du nom de l'observation
                            break;
                        case "CreationDate":
                            // The stored value is DateTime ticks, as written by XmlWrite; a value
                            // that is not a number throws and ends in the catch.
                            CreationDate = new DateTime(long.Parse(attribut.Value));  //Recuperation de la date de creation de l'observation
                            break;
                        case "Version":
                            if (!RallazoConvert.TryParse(attribut.Value, out version))
                            {
                                bRes = false; // Impossible de lire la version, le format est donc incompatible
                            }
                            break;
                    }
                }

                // recover source object settings
                if (!this.ObsObject.ReadXml(obsNode))
                    bRes = false;

                // recover context dating, place, gear etc.
                RallazoProcessId process_id;
                if (!this.Context.ReadXml(obsNode, out process_id))
                    bRes = false;

                // recover basket definitions (the box where images are stored !)
                if (!this.Baskets.ReadXml(obsNode))
                    bRes = false;

                // recover computing process identifier...
                if (process_id.Type != ERallazoProcessType.Unknown)
                {   // ...and a few settings if it is correctly identified
                    CreateProcess(process_id);
                    if (!Process.XmlRead(obsNode))
                        bRes = false;
                }
                else
                {
                    // When the context does not give the process type, a throwaway Unknown process
                    // reads the node only to find its identifier. The real process is then created
                    // and reads the same node again; the result of that second read is not
                    // checked.
                    var tmp = new ObsProcess(this, RallazoProcessId.Unknown);
                    if (!tmp.XmlRead(obsNode))
                        bRes = false;
                    else
                    {
                        CreateProcess(tmp.ProcessIdentifier);
                        Process.XmlRead(obsNode);
                    }
                }

                // Old files need basket numbers shifted and image counts rebuilt; this runs after
                // the process exists because both steps read from Process.
                if (version < 3)
                {
                    SynchronizeOldBasketId();
                    Process.Results.InitStatusImageCount(this.Baskets);
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoObservation_XmlRead_error, ex.Message), LogLevel.Basic);
                return false;
            }
            return bRes;
        }

        /// <summary>
        /// Rebuilds the baskets with each changed key's Num raised by one, and the basket header Id
        /// set to the new key so that key and header agree. For Alpy600 every basket is shifted;
        /// for Polarimetry only Dark, Offset and Flat are, and the others are kept as they are. Any
        /// other process type is left untouched. Example: an Alpy600 basket with Num 0 becomes Num
        /// 1.
        /// </summary>
        void SynchronizeOldBasketId()
        {
            if (Process.ProcessIdentifier.Type == ERallazoProcessType.Alpy600)
            {
                var new_baskets = new RallazoBasketArray(this.Baskets.Count);
                foreach (var item in this.Baskets.Keys)
                {
                    var key = item.Duplicate();
                    key.Num = key.Num + 1;
                    var new_basket = this.Baskets[item].Duplicate();
                    new_basket.Header.Id = key;
                    new_baskets.Add(key, new_basket);
                }

                this.Baskets = new_baskets;
            }
            else if (Process.ProcessIdentifier.Type == ERallazoProcessType.Polarimetry)
            {
                var new_baskets = new RallazoBasketArray(this.Baskets.Count);
                foreach (var item in this.Baskets.Keys)
                {
                    if (item.RallazoType.Value == EnumRallazoImageClass.Dark || item.RallazoType.Value == EnumRallazoImageClass.Offset || item.RallazoType.Value == EnumRallazoImageClass.Flat)
                    {
                        var key = item.Duplicate();
                        key.Num = key.Num + 1;
                        var new_basket = this.Baskets[item].Duplicate();
                        new_basket.Header.Id = key;
                        new_baskets.Add(key, new_basket);
                    }
                    else
                        new_baskets.Add(item, this.Baskets[item]);
                }

                this.Baskets = new_baskets;
            }
        }

        #endregion

        /// <summary>
        /// Returns the midpoint of the main object basket's file period. Example: start and end
        /// 600000 ms apart give start plus 300000 ms. Returns false with default(DateTime) when
        /// there is no main basket or no period can be found.
        /// </summary>
        public bool GetImagesDate(out DateTime result)
        {
            var main = Baskets.GetBasket_MainObject();
            if (main == null)
            {
                result = default(DateTime);
                return false;
            }

            if (main.GetFilesPeriod(RallazoRunningContext.Instance.Session.Folder.FullName, out DateTime date_start, out DateTime date_end))
            {
                result = date_start.AddMilliseconds((date_end - date_start).TotalMilliseconds / 2);
                return true;
            }
            else
            {
                result = default(DateTime);
                return false;
            }
        }

        public void ResetProcess()
        {
            // Clean previous process steps
            Process.DeleteProcessedImage(Process.PROCESS_STEP[0], new BasketImageId(), new MilaVio.Observation.Process.Common.OrderTarget());

            // Clean the generated fina final results references
            Process.Results.Reset();
            // The counts are rebuilt from the current baskets once the results have been cleared.
            Process.Results.InitStatusImageCount(Baskets);
        }

        public void SetStandardKeys (FitsHeader header)
        {
            // The BSS_* keys for cosmic, telluric, heliocentric velocity and normalisation are
            // written with fixed values ("none" or 0), not with values computed here.
            header.SetKey("BSS_SITE", this.Context.Site.Name);
            header.SetKey("BSS_LONG", this.Context.Site.Longitude.Degrees);
            header.SetKey("BSS_LAT", this.Context.Site.Latitude.Degrees);
            header.SetKey("BSS_ELEV", this.Context.Site.Altitude);
            header.SetKey("BSS_INST", this.Context.Instrument.Name);
            header.SetKey("BSS_COSM", "none");
            header.SetKey("BSS_TELL", "none");
            header.SetKey("BSS_VHEL", 0);
            header.SetKey("BSS_NORM", "none");
            header.SetKey("GEO_LONG", this.Context.Site.Longitude.Degrees);
            header.SetKey("GEO_LAT", this.Context.Site.Latitude.Degrees);
            header.SetKey("GEO_ELEV", this.Context.Site.Altitude);
            header.SetKey("OBSERVER", this.Context.Observer.Name);
            header.SetKey("OBJNAME", this.ObsObject.Name);
            header.SetKey("COMMENT", this.ObsObject.Description);
            // Telescope, camera and spectroscope keys are written only when the name is not empty.
            if (this.Context.Instrument.Telescope.Name.Length > 0)
                header.SetKey("TELESCOP", this.Context.Instrument.Telescope.Name);
            if (this.Context.Instrument.Camera.Name.Length > 0)
                header.SetKey("DETNAM", this.Context.Instrument.Camera.Name);
            if (this.Context.Instrument.Spectroscope.Name.Length > 0)
                header.SetKey("INSTRUME", this.Context.Instrument.Spectroscope.Name);
        }
    }

}
