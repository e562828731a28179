/*
 * Keeps the user's telescopes, spectroscopes, cameras and instruments in four name-keyed
 * dictionaries and mirrors each dictionary into its own XML file in the user context folder. Load
 * clears everything, reads the device files before the instrument file, then merges legacy files
 * from the common application data folder without overwriting names already read. Every Set,
 * Remove and Reset call changes a dictionary and then rewrites the whole matching file, logging
 * failures instead of throwing them. Instruments write their three devices as child nodes of their
 * own node, so each instrument entry carries a full copy of its devices' data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MilaVio.Device.Software
{
    using Common = global::MilaVio.Common;
    #region About class RallazoDeviceInventory
    /// <summary>
    /// Each dictionary entry is keyed by the object's Name at the moment it was stored. Changing
    /// Name on a stored object leaves it under its old key, and Remove, which looks up the current
    /// Name, then does not find it.
    /// </summary>
    public class RallazoDeviceInventory
    {
        #region local data
        // new location of Device libraries: in user instance
        private static FileInfo InstrumentFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.INSTANCE.UserContextFolder + "Instruments.rallazo.xml"); } }
        private static FileInfo TelescopeFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.INSTANCE.UserContextFolder + "Telescopes.rallazo.xml"); } }
        private static FileInfo SpectroFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.INSTANCE.UserContextFolder + "Spectroscopes.rallazo.xml"); } }
        private static FileInfo CameraFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.INSTANCE.UserContextFolder + "Cameras.rallazo.xml"); } }

        // old location of Device libraries: right under ProgramData
        private static FileInfo OldInstrumentFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.CommonApplicationDataFolder + "Instruments.rallazo.xml"); } }
        private static FileInfo OldTelescopeFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.CommonApplicationDataFolder + "Telescopes.rallazo.xml"); } }
        private static FileInfo OldSpectroFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.CommonApplicationDataFolder + "Spectroscopes.rallazo.xml"); } }
        private static FileInfo OldCameraFilename { get { return new FileInfo(MilaVio.Config.RallazoConfig.CommonApplicationDataFolder + "Cameras.rallazo.xml"); } }
        /// <summary>
        /// Name of the placeholder instrument that Reset creates, and also the key it is stored
        /// under.
        /// </summary>
        public static string NoInstrumentName = "None";
        /// <summary>
        /// Each map goes from a Name to the object carrying that Name. The Set methods, the readers
        /// and Remove all use the object's Name as key, and the writers emit the values in
        /// dictionary enumeration order.
        /// </summary>
        public Dictionary<String, RallazoInstrument> DicInstrument { get; set; }
        public Dictionary<String, RallazoTelescope> DicTelescope { get; set; }
        public Dictionary<String, RallazoSpectroscope> DicSpectroscope { get; set; }
        public Dictionary<String, RallazoCamera> DicCamera { get; set; }
        #endregion

        #region Constructor / destructor
        /// <summary>
        /// Starts with four empty dictionaries; nothing is read from disk until Load or Reset is
        /// called.
        /// </summary>
        public RallazoDeviceInventory()
        {
            this.DicInstrument = new Dictionary<String, RallazoInstrument>();
            this.DicTelescope = new Dictionary<String, RallazoTelescope>();
            this.DicSpectroscope = new Dictionary<String, RallazoSpectroscope>();
            this.DicCamera = new Dictionary<String, RallazoCamera>();
        }

        #endregion

        #region Reset / Read files functions
        /// <summary>
        /// Replaces the whole inventory with one placeholder per kind and writes all four files,
        /// cameras first and instruments last. The placeholder instrument, keyed "None", references
        /// the same camera, telescope and spectroscope objects that were added to the device
        /// dictionaries, so in memory the instrument and those entries share state.
        /// </summary>
        public void Reset()
        {
            // Instruments are cleared first, but their file is rewritten only at the end, after
            // the three device files.
            DicInstrument.Clear();

            // FACTORY reset for cameras
            DicCamera.Clear();
            RallazoCamera l_inEmptyCamera = new RallazoCamera() { Name = "NoCamera" };
            this.DicCamera.Add(l_inEmptyCamera.Name, l_inEmptyCamera);
            this.SaveCameraFile();

            // FACTORY reset for telescope
            DicTelescope.Clear();
            RallazoTelescope l_inEmptyTelescope = new RallazoTelescope() { Name = "NoTelescope" };
            this.DicTelescope.Add(l_inEmptyTelescope.Name, l_inEmptyTelescope);
            this.SaveTelescopeFile();

            // FACTORY reset for spectroscope
            this.DicSpectroscope.Clear();
            RallazoSpectroscope l_inEmptySpectro = new RallazoSpectroscope() { Name = "NoDevice" };
            this.DicSpectroscope.Add(l_inEmptySpectro.Name, l_inEmptySpectro);
            this.SaveSpectroscopeFile();

            // FACTORY reset for instruments
            RallazoInstrument l_inEmptyInstrument = new RallazoInstrument() { Name = RallazoDeviceInventory.NoInstrumentName, Camera = l_inEmptyCamera, Telescope = l_inEmptyTelescope, Spectroscope = l_inEmptySpectro };
            this.DicInstrument.Add(l_inEmptyInstrument.Name, l_inEmptyInstrument);
            this.UpdateInstrumentFile();
        }

        /// <summary>
        /// Rebuilds all four dictionaries from disk. It returns true when at least one instrument
        /// file, new or legacy, was parsed and held an Instruments root, even if that root had no
        /// entries, and false when neither did. The readers log their own errors, so a missing
        /// new-location file is logged and skipped instead of stopping the load.
        /// </summary>
        public bool Load()
        {
            bool r_bAtLeastOneReadInstrument = false;

            DicTelescope.Clear();
            DicCamera.Clear();
            DicSpectroscope.Clear();
            DicInstrument.Clear();

            // Read new config files for cameras, telescopes, spectro and instruments
            this.ReadTelescopeFile(RallazoDeviceInventory.TelescopeFilename.FullName);
            this.ReadCameraFile(RallazoDeviceInventory.CameraFilename.FullName);
            this.ReadSpectroscopeFile(RallazoDeviceInventory.SpectroFilename.FullName);
            r_bAtLeastOneReadInstrument = this.ReadInstrumentFile(RallazoDeviceInventory.InstrumentFilename.FullName);

            // for serialisation backward compatiblility, still read from legacy files
            try
            {
                if (RallazoDeviceInventory.OldCameraFilename.Exists)
                    this.ReadCameraFile(RallazoDeviceInventory.OldCameraFilename.FullName);
                if (RallazoDeviceInventory.OldTelescopeFilename.Exists)
                    this.ReadTelescopeFile(RallazoDeviceInventory.OldTelescopeFilename.FullName);
                if (RallazoDeviceInventory.OldSpectroFilename.Exists)
                    this.ReadSpectroscopeFile(RallazoDeviceInventory.OldSpectroFilename.FullName);
                // The flag only ever turns true here, never back to false, so a successful
                // new-location read still counts if the legacy file fails.
                if (RallazoDeviceInventory.OldInstrumentFilename.Exists)
                    if (this.ReadInstrumentFile(RallazoDeviceInventory.OldInstrumentFilename.FullName) && r_bAtLeastOneReadInstrument == false)
                        r_bAtLeastOneReadInstrument = true;
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format("Failure while moving devices files (Camera / instrument / telescope): \"{0}\"", e.Message));
            }
            return r_bAtLeastOneReadInstrument;
        }

        #endregion

        #region Instrument management

        /// <summary>
        /// Adds or replaces the instrument under its Name, then does the same for its telescope,
        /// spectroscope and camera under their own Names, so the device dictionaries hold the very
        /// objects the instrument references. This writes four files in total, the instrument file
        /// last. The instrument, its devices and all their Names must be non-null, since dictionary
        /// keys cannot be null.
        /// </summary>
        public void SetInstrument(RallazoInstrument p_inInstrument)
        {
            if (!this.DicInstrument.ContainsKey(p_inInstrument.Name))
                this.DicInstrument.Add(p_inInstrument.Name, p_inInstrument);
            else
                this.DicInstrument[p_inInstrument.Name] = p_inInstrument;

            this.SetTelescope(p_inInstrument.Telescope);
            this.SetSpectroscope(p_inInstrument.Spectroscope);
            this.SetCamera(p_inInstrument.Camera);

            this.UpdateInstrumentFile();
        }
        #endregion

        #region removeItem management
        /// <summary>
        /// Dispatches on the runtime type of item and removes the stored entry whose key equals
        /// item's Name, so a different object with the same name also removes it. It returns false
        /// for null, an unsupported type or a name that is not stored, and then writes nothing. On
        /// success only the matching file is rewritten.
        /// </summary>
        public bool Remove(object item)
        {
            if (item is RallazoTelescope)
            {
                RallazoTelescope l_inTarget = item as RallazoTelescope;
                if (this.DicTelescope.ContainsKey(l_inTarget.Name))
                {
                    // Instruments that use this telescope are not touched, and their file keeps
                    // the telescope data embedded by RallazoInstrument.WriteXml; the same holds
                    // for the other device kinds below.
                    this.DicTelescope.Remove(l_inTarget.Name);
                    this.SaveTelescopeFile();
                }
                else
                    return false;
            }
            else if (item is RallazoSpectroscope)
            {
                RallazoSpectroscope l_inTarget = item as RallazoSpectroscope;
                if (this.DicSpectroscope.ContainsKey(l_inTarget.Name))
                {
                    this.DicSpectroscope.Remove(l_inTarget.Name);
                    this.SaveSpectroscopeFile();
                }
                else
                    return false;
            }
            else if (item is RallazoCamera)
            {
                RallazoCamera l_inTarget = item as RallazoCamera;
                if (this.DicCamera.ContainsKey(l_inTarget.Name))
                {
                    this.DicCamera.Remove(l_inTarget.Name);
                    this.SaveCameraFile();
                }
                else
                    return false;
            }
            else if (item is RallazoInstrument)
            {
                RallazoInstrument l_inTarget = item as RallazoInstrument;
                if (this.DicInstrument.ContainsKey(l_inTarget.Name))
                {
                    this.DicInstrument.Remove(l_inTarget.Name);
                    this.UpdateInstrumentFile();
                }
                else
                    return false;
            }
            else
                return false;
            return true;
        }
        #endregion

        #region Instruments file
        /// <summary>
        /// Returns false when the document has no Instruments root or when any exception occurs,
        /// including a missing file. Otherwise it returns true, however many children were
        /// accepted.
        /// </summary>
        private Boolean ReadInstrumentFile(String filename)
        {
            try
            {
                XmlDocument l_xmlDoc = new XmlDocument();
                l_xmlDoc.Load(filename);
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Instruments");
                if (l_xmlRoot == null)
                    return false;
                foreach (XmlNode aNode in l_xmlRoot.ChildNodes)
                {
                    // A child is kept only if ReadXml succeeds, its name is non-empty and the name
                    // is not yet stored, so the first occurrence of a name wins. ReadXml returns
                    // false when a legacy instrument names a device missing from the running
                    // context's inventory, so such an instrument is dropped instead of being
                    // loaded with a blank device.
                    RallazoInstrument l_inNewEntry = new RallazoInstrument();
                    if (l_inNewEntry.ReadXml(aNode) == true)
                        if (l_inNewEntry.Name.Length>0)
                            if (this.DicInstrument.ContainsKey(l_inNewEntry.Name) == false)
                                this.DicInstrument.Add(l_inNewEntry.Name, l_inNewEntry);
                }
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_ReadInstrumentFile_error, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the current file, builds a new document with an Instruments root and one
        /// Instrument child per stored instrument, and saves it. Exceptions are logged, not
        /// rethrown, so callers such as SetInstrument and Remove cannot tell whether the write
        /// succeeded.
        /// </summary>
        public void UpdateInstrumentFile()
        {
            try
            {
                if (RallazoDeviceInventory.InstrumentFilename.Exists)
                    RallazoDeviceInventory.InstrumentFilename.Delete();

                XmlDocument l_xmlDoc = Common.Tools.RallazoXmlTools.CreateXmlDoc();
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Instruments", true);
                foreach (RallazoInstrument l_inInstrument in this.DicInstrument.Values)
                {
                    // The new child is already named Instrument, so WriteXml writes the attributes
                    // onto it directly instead of creating a nested node.
                    XmlNode xmlNode = Common.Tools.RallazoXmlTools.AddNode(l_xmlRoot, RallazoInstrument.XmlNodeName);
                    l_inInstrument.WriteXml(xmlNode);
                }
                l_xmlDoc.Save(RallazoDeviceInventory.InstrumentFilename.FullName);
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_UpdateInstrumentFile_error, e.Message));
            }
        }
        #endregion

        #region Telescopes management
        /// <summary>
        /// Adds or replaces the telescope under its Name and rewrites the telescope file; the Name
        /// must not be null.
        /// </summary>
        public void SetTelescope(RallazoTelescope p_inTelescope)
        {
            if (!this.DicTelescope.ContainsKey(p_inTelescope.Name))
                this.DicTelescope.Add(p_inTelescope.Name, p_inTelescope);
            else
                this.DicTelescope[p_inTelescope.Name] = p_inTelescope;

            this.SaveTelescopeFile();
        }
        #endregion

        #region Telescope file
        /// <summary>
        /// Follows the same pattern as ReadInstrumentFile for telescopes, but returns nothing. A
        /// missing file, a parse error or a missing Telescopes root leaves the dictionary as it
        /// was, and any exception is logged.
        /// </summary>
        private void ReadTelescopeFile(String filename)
        {
            try
            {
                XmlDocument l_xmlDoc = new XmlDocument();
                l_xmlDoc.Load(filename);
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Telescopes");
                if (l_xmlRoot == null)
                    return;
                foreach (XmlNode aNode in l_xmlRoot.ChildNodes)
                {
                    // Attributes the node lacks keep RallazoTelescope's defaults, so an entry with
                    // only a Name reads back as 200 mm aperture and 1000 mm focal length.
                    RallazoTelescope l_inNewEntry = new RallazoTelescope();
                    if (l_inNewEntry.ReadXml(aNode) == true)
                        if (l_inNewEntry.Name.Length>0)
                            if (this.DicTelescope.ContainsKey(l_inNewEntry.Name) == false)
                                this.DicTelescope.Add(l_inNewEntry.Name, l_inNewEntry);
                }
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_ReadTelescopeFile_error, e.Message));
            }
        }

        /// <summary>
        /// Rewrites the whole telescope file from the dictionary: it deletes the file, creates a
        /// Telescopes root with one Telescope child per value, and saves. Failures are logged and
        /// not rethrown.
        /// </summary>
        private void SaveTelescopeFile()
        {
            try
            {
                if (RallazoDeviceInventory.TelescopeFilename.Exists)
                    RallazoDeviceInventory.TelescopeFilename.Delete();
                XmlDocument l_xmlDoc = Common.Tools.RallazoXmlTools.CreateXmlDoc();
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Telescopes", true);
                foreach (RallazoTelescope l_inTelescope in this.DicTelescope.Values)
                {
                    XmlNode xmlNode = Common.Tools.RallazoXmlTools.AddNode(l_xmlRoot, RallazoTelescope.XmlNodeName);
                    l_inTelescope.WriteXml(xmlNode);
                }
                l_xmlDoc.Save(RallazoDeviceInventory.TelescopeFilename.FullName);
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_UpdateTelescopeFile_error, e.Message));
            }
        }
        #endregion

        #region Spectroscopes management
        /// <summary>
        /// Adds or replaces the spectroscope under its Name and rewrites the spectroscope file; the
        /// Name must not be null.
        /// </summary>
        public void SetSpectroscope(RallazoSpectroscope p_inSpectroscope)
        {
            if (!this.DicSpectroscope.ContainsKey(p_inSpectroscope.Name))
                this.DicSpectroscope.Add(p_inSpectroscope.Name, p_inSpectroscope);
            else
                this.DicSpectroscope[p_inSpectroscope.Name] = p_inSpectroscope;

            this.SaveSpectroscopeFile();
        }
        #endregion

        #region Spectroscopes file
        /// <summary>
        /// Follows the same pattern as ReadTelescopeFile for a Spectroscopes root. Errors are
        /// logged and leave the dictionary as it was when the exception occurred.
        /// </summary>
        private void ReadSpectroscopeFile(String filename)
        {
            try
            {
                XmlDocument l_xmlDoc = new XmlDocument();
                l_xmlDoc.Load(filename);
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Spectroscopes");
                if (l_xmlRoot == null)
                    return;
                foreach (XmlNode aNode in l_xmlRoot.ChildNodes)
                {
                    RallazoSpectroscope l_inNewEntry = new RallazoSpectroscope();
                    if (l_inNewEntry.ReadXml(aNode) == true)
                        if (l_inNewEntry.Name.Length>0)
                        {
                            if (this.DicSpectroscope.ContainsKey(l_inNewEntry.Name) == false)
                                this.DicSpectroscope.Add(l_inNewEntry.Name, l_inNewEntry);
                        }
                }
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_ReadSpectroscopeFile_error, e.Message));
            }
        }
        /// <summary>
        /// Uses the same delete-and-rewrite pattern as the telescope file. Children are named by
        /// s_xmlspectroKeyName, the name RallazoSpectroscope.ReadXml looks for, so each child is
        /// read back directly.
        /// </summary>
        public void SaveSpectroscopeFile()
        {
            try
            {
                if (RallazoDeviceInventory.SpectroFilename.Exists)
                    RallazoDeviceInventory.SpectroFilename.Delete();
                XmlDocument l_xmlDoc = Common.Tools.RallazoXmlTools.CreateXmlDoc();
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Spectroscopes", true);
                foreach (RallazoSpectroscope l_inSpectroscope in this.DicSpectroscope.Values)
                {
                    XmlNode xmlNode = Common.Tools.RallazoXmlTools.AddNode(l_xmlRoot, RallazoSpectroscope.s_xmlspectroKeyName);
                    l_inSpectroscope.WriteXml(xmlNode);
                }
                l_xmlDoc.Save(RallazoDeviceInventory.SpectroFilename.FullName);
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_UpdateSpectroscopeFile_error, e.Message));
            }
        }
        #endregion

        #region Cameras file
        /// <summary>
        /// Adds or replaces the camera under its Name and rewrites the camera file; the Name must
        /// not be null.
        /// </summary>
        public void SetCamera(RallazoCamera p_inCamera)
        {
            if (!this.DicCamera.ContainsKey(p_inCamera.Name))
                this.DicCamera.Add(p_inCamera.Name, p_inCamera);
            else
                this.DicCamera[p_inCamera.Name] = p_inCamera;

            this.SaveCameraFile();
        }
        /// <summary>
        /// Follows the same pattern as the other device readers for a Cameras root. Entries with an
        /// empty or already-stored name are skipped.
        /// </summary>
        private void ReadCameraFile(String filename)
        {
            try
            {
                XmlDocument l_xmlDoc = new XmlDocument();
                l_xmlDoc.Load(filename);
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Cameras");
                if (l_xmlRoot == null)
                    return;
                foreach(XmlNode aNode in l_xmlRoot.ChildNodes)
                {
                    RallazoCamera l_inNewEntry = new RallazoCamera();
                    if (l_inNewEntry.ReadXml(aNode) == true)
                        if (l_inNewEntry.Name.Length>0)
                        {
                            if (this.DicCamera.ContainsKey(l_inNewEntry.Name) == false)
                                this.DicCamera.Add(l_inNewEntry.Name, l_inNewEntry);
                        }
                }
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_ReadCameraFile_error, e.Message));
            }
        }
        /// <summary>
        /// Uses the same delete-and-rewrite pattern, with children named by
        /// RallazoCamera.s_xmlKeyName.
        /// </summary>
        private void SaveCameraFile()
        {
            try
            {
                if (RallazoDeviceInventory.CameraFilename.Exists)
                    RallazoDeviceInventory.CameraFilename.Delete();
                XmlDocument l_xmlDoc = Common.Tools.RallazoXmlTools.CreateXmlDoc();
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, "Cameras", true);
                foreach (RallazoCamera l_inCamera in this.DicCamera.Values)
                {
                    XmlNode xmlNode = Common.Tools.RallazoXmlTools.AddNode(l_xmlRoot, RallazoCamera.s_xmlKeyName);
                    l_inCamera.WriteXml(xmlNode);
                }
                l_xmlDoc.Save(RallazoDeviceInventory.CameraFilename.FullName);
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoDeviceInventory_UpdateCameraFile_error, e.Message));
            }
        }
        #endregion
    }
    #endregion

    #region About class RallazoInstrument
    /// <summary>
    /// Groups one telescope, spectroscope and camera under a name. It can be stored as an entry in
    /// the inventory file or in its own device sheet file, and both use the same Instrument node
    /// with the devices as child nodes.
    /// </summary>
    public class RallazoInstrument
    {
        #region Data
        static public readonly String XmlNodeName = "Instrument";
        public String Name { get; set; }
        public RallazoTelescope Telescope { get; set; }
        public RallazoSpectroscope Spectroscope { get; set; }
        public RallazoCamera Camera { get; set; }
        #endregion

        #region ctor / dtor
        /// <summary>
        /// A new instance has an empty Name and its own default devices, so the device members are
        /// non-null unless set to null later.
        /// </summary>
        public RallazoInstrument()
        {
            this.Name = "";
            this.Telescope = new RallazoTelescope();
            this.Spectroscope = new RallazoSpectroscope();
            this.Camera = new RallazoCamera();
        }
        #endregion

        #region misc
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Compares only the three devices, each through its own Equals, and ignores Name.
        /// Instruments "A" and "B" whose telescopes, spectroscopes and cameras compare equal are
        /// therefore equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            RallazoInstrument l_inTarget = obj as RallazoInstrument;
            if (l_inTarget == null)
                return false;
            if (this.Telescope.Equals(l_inTarget.Telescope) == false)
                return false;
            if (this.Spectroscope.Equals(l_inTarget.Spectroscope) == false)
                return false;
            if (this.Camera.Equals(l_inTarget.Camera) == false)
                return false;
            return true;
        }
        /// <summary>
        /// Copies Name and calls Duplicate on each device. The telescope and spectroscope copies
        /// are new objects with the same values, so editing them leaves the originals, such as
        /// inventory entries, unchanged.
        /// </summary>
        public RallazoInstrument Duplicate()
        {
            return new RallazoInstrument()
            {
                Name = this.Name,
                Camera = this.Camera.Duplicate(),
                Telescope = this.Telescope.Duplicate(),
                Spectroscope = this.Spectroscope.Duplicate()
            };
        }
        /// <summary>
        /// Returns only Name, the same string used as the inventory key.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }
        /// <summary>
        /// Writes this instrument alone to its own sheet file. It returns true after a successful
        /// save and false when anything throws, with the error logged.
        /// </summary>
        public bool SaveXml()
        {
            try
            {
                // The file name is built from the folder, the instrument name and
                // ".deviceSheet.rallazo.xml". For an instrument named "C11" this gives
                // "C11.deviceSheet.rallazo.xml" in the user folder.
                FileInfo l_instrumentSheet = new FileInfo(MilaVio.Config.RallazoConfig.INSTANCE.UserContextFolder.FullName + this.Name + ".deviceSheet.rallazo.xml");
                XmlDocument l_xmlDoc = Common.Tools.RallazoXmlTools.CreateXmlDoc();
                // The document node is not named Instrument, so WriteXml finds or creates an
                // Instrument node under it and writes there.
                this.WriteXml(l_xmlDoc);
                l_xmlDoc.Save(l_instrumentSheet.FullName);
                return true;
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoInstrument_SaveXml_error, e.Message));
            }
            return false;
        }
        #endregion

        #region Xml Read / Write
        /// <summary>
        /// Returns false only for a null node. When the given node is not an Instrument node, one
        /// is found or created under it. Version "1.0" is written so that ReadXml takes its
        /// child-node branch and skips the legacy name lookup. Each device then writes its own
        /// child node under the instrument node.
        /// </summary>
        public Boolean WriteXml(XmlNode p_inXmlNode)
        {
            if (p_inXmlNode == null)
                return false;

            XmlNode l_xmlRoot = p_inXmlNode;
            if (l_xmlRoot.Name != RallazoInstrument.XmlNodeName)
                l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlRoot, RallazoInstrument.XmlNodeName, true);

            Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Version", "1.0", true);
            Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Name", this.Name, true);
            this.Telescope.WriteXml(l_xmlRoot);
            this.Spectroscope.WriteXml(l_xmlRoot);
            this.Camera.WriteXml(l_xmlRoot);
            return true;
        }

        /// <summary>
        /// Returns true whenever the file loads and contains an Instrument node. ReadXml's own
        /// result is not checked, so true does not mean every device was resolved. Exceptions,
        /// including a missing file, are logged with the path and give false.
        /// </summary>
        public Boolean LoadXml(FileInfo p_inFileInfo)
        {
            try
            {
                XmlDocument l_xmlDoc = new XmlDocument();
                l_xmlDoc.Load(p_inFileInfo.FullName);
                XmlNode l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlDoc, RallazoInstrument.XmlNodeName);
                if (l_xmlRoot == null)
                    return false;
                this.ReadXml(l_xmlRoot);
                return true;
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoInstrument_LoadXml_error, p_inFileInfo.FullName, e.Message));
            }
            return false;
        }

        /// <summary>
        /// Reads the Name and devices from the given Instrument node or from one found under it,
        /// and returns false when none is found. The Version attribute picks the layout: below 1,
        /// devices are given as name attributes resolved against the running context's inventory;
        /// above 0, each device reads its own child node. A version such as 0.5 runs both branches,
        /// while 1.0, as WriteXml produces, runs only the child-node branch.
        /// </summary>
        public Boolean ReadXml(XmlNode p_inNode)
        {
            Boolean l_bResult = true;
            XmlNode l_xmlRoot = p_inNode;

            if (l_xmlRoot.Name != RallazoInstrument.XmlNodeName)
                l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(l_xmlRoot, RallazoInstrument.XmlNodeName);

            if (l_xmlRoot == null)
                return false;

            double l_dVersion = 0;
            Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Version", out l_dVersion);

            // [v1.0022] Read the Instrument Name  
            String l_sValue;
            if (Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Name", out l_sValue))
                this.Name = l_sValue;

            // In the legacy layout each device attribute holds a device name. An empty value keeps
            // the current device and is not a failure. An unknown name is logged, replaces the
            // device with a new default one and makes the result false, but reading continues. A
            // known name assigns the inventory's stored object itself, not a copy.
            if (l_dVersion < 1)
            {
                foreach (XmlAttribute l_inXmlAttribute in l_xmlRoot.Attributes)
                {
                    String l_sData;
                    switch (l_inXmlAttribute.Name)
                    {
                        case "Telescope":
                            l_sData = l_inXmlAttribute.Value;
                            // continue here moves the foreach to the next attribute, skipping the
                            // rest of this case.
                            if (l_sData.Length <= 0)
                                continue;
                            if (Common.Context.RallazoRunningContext.Instance.DeviceInventory.DicTelescope.ContainsKey(l_sData) == false)
                            {
                                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoInstrument_ReadXml_telescopeNotFound, l_sData));
                                this.Telescope = new RallazoTelescope();
                                l_bResult = false;
                                continue;
                            }
                            this.Telescope = Common.Context.RallazoRunningContext.Instance.DeviceInventory.DicTelescope[l_sData];
                            break;

                        case "Spectroscope":
                            l_sData = l_inXmlAttribute.Value;
                            if (l_sData.Length <= 0)
                                continue;
                            if (Common.Context.RallazoRunningContext.Instance.DeviceInventory.DicSpectroscope.ContainsKey(l_sData) == false)
                            {
                                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoInstrument_ReadXml_spectroscopeNotFound, l_sData));
                                this.Spectroscope = new RallazoSpectroscope();
                                l_bResult = false;
                                continue;
                            }
                            this.Spectroscope = Common.Context.RallazoRunningContext.Instance.DeviceInventory.DicSpectroscope[l_sData];
                            break;

                        case "Camera":
                            l_sData = l_inXmlAttribute.Value;
                            if (l_sData.Length <= 0)
                                continue;
                            if (Common.Context.RallazoRunningContext.Instance.DeviceInventory.DicCamera.ContainsKey(l_sData) == false)
                            {
                                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoInstrument_ReadXml_cameraNotFound, l_sData));
                                this.Camera = new RallazoCamera();
                                l_bResult = false;
                                continue;
                            }
                            this.Camera = Common.Context.RallazoRunningContext.Instance.DeviceInventory.DicCamera[l_sData];
                            break;
                    }
                }
            }
            // Device ReadXml results are ignored here, so a missing child node is logged by that
            // device but leaves this method's result unchanged.
            if (l_dVersion > 0)
            {
                this.Telescope.ReadXml(l_xmlRoot);
                this.Spectroscope.ReadXml(l_xmlRoot);
                this.Camera.ReadXml(l_xmlRoot);
            }
            return l_bResult;
        }
        #endregion
    }
    #endregion

    #region About class RallazoSpectroscope
    /// <summary>
    /// Holds a spectroscope's name, description and slit flag as attributes of a Spectroscope node.
    /// That node is either a child of the inventory's Spectroscopes root or a child of an
    /// Instrument node.
    /// </summary>
    public class RallazoSpectroscope
    {
        #region data
        public String Name { get; set; }
        public String Description { get; set; }
        public bool SlitPresence { get; set; }
        #endregion

        #region constructor/destructor
        /// <summary>
        /// Defaults are an empty Name and Description and no slit.
        /// </summary>
        public RallazoSpectroscope()
        {
            this.Name = "";
            this.Description = "";
            this.SlitPresence = false;
        }
        public RallazoSpectroscope Duplicate()
        {
            return new RallazoSpectroscope()
            {
                Name = this.Name,
                Description = this.Description,
                SlitPresence = this.SlitPresence
            };
        }
        #endregion
        #region misc
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Equal when Name, Description and SlitPresence all match; the string comparisons are
        /// ordinal and case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            RallazoSpectroscope l_inTarget = obj as RallazoSpectroscope;
            if (l_inTarget == null)
                return false;
            if (this.Name != l_inTarget.Name)
                return false;
            if (this.Description != l_inTarget.Description)
                return false;
            if (this.SlitPresence != l_inTarget.SlitPresence)
                return false;
            return true;
        }
        public override string ToString()
        {
            return this.Name;
        }
        #endregion

        #region Xml read / write
        /// <summary>
        /// This node name is used both for children of the inventory's Spectroscopes root and for
        /// the child of an Instrument node.
        /// </summary>
        public static readonly String s_xmlspectroKeyName = "Spectroscope";
        /// <summary>
        /// Writes onto the given node if it is already a Spectroscope node, otherwise onto one
        /// found or created under it. It returns false if no node is obtained or anything throws,
        /// with the error logged.
        /// </summary>
        public bool WriteXml(XmlNode p_inRoot)
        {
            try
            {
                XmlNode l_xmlRoot = p_inRoot;
                if (l_xmlRoot.Name != RallazoSpectroscope.s_xmlspectroKeyName)
                {
                    l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(p_inRoot, RallazoSpectroscope.s_xmlspectroKeyName, true);
                    if (l_xmlRoot == null)
                        return false;
                }
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Name", this.Name, true);
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Description", this.Description, true);
                // bool.ToString gives "True" or "False", which bool.TryParse in ReadXml accepts,
                // so the flag round-trips.
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "SlitPresence", this.SlitPresence.ToString(), true);
                return true;
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoSpectroscope_WriteXml_error, e.Message));
            }
            return false;
        }
        /// <summary>
        /// Uses the node itself or a Spectroscope node found under it, and logs and returns false
        /// when there is none. Only attributes that are present change the object, so missing ones
        /// keep their current values and unknown ones are ignored. A null node throws inside the
        /// try and is reported as false.
        /// </summary>
        public bool ReadXml(XmlNode p_inRoot)
        {
            try
            {
                XmlNode l_xmlRoot = null;
                if (p_inRoot.Name == RallazoSpectroscope.s_xmlspectroKeyName)
                    l_xmlRoot = p_inRoot;
                else
                    l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(p_inRoot, RallazoSpectroscope.s_xmlspectroKeyName);
                if (l_xmlRoot == null)
                {
                    MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoSpectroscope_ReadXml_NodeNotFound, RallazoSpectroscope.s_xmlspectroKeyName));
                    return false;
                }

                foreach (XmlAttribute l_xmlAttr in l_xmlRoot.Attributes)
                {
                    switch (l_xmlAttr.Name)
                    {
                        case "Name":
                            this.Name = l_xmlAttr.Value;
                            break;
                        case "Description":
                            this.Description = l_xmlAttr.Value;
                            break;
                        case "SlitPresence":
                            bool l_bValue;
                            // An unparsable value such as "yes" is logged and the previous flag is
                            // kept; the method still returns true.
                            if (bool.TryParse(l_xmlAttr.Value, out l_bValue))
                                this.SlitPresence = l_bValue;
                            else
                                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoSpectroscope_ReadXml_SlitInvalid, l_xmlAttr.Value));
                            break;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoSpectroscope_ReadXml_error, e.Message));
            }
            return false;
        }
        #endregion
    }
    #endregion

    #region About class RallazoTelescope
    /// <summary>
    /// Holds a telescope's name, aperture and focal length in millimetres, and a description, as
    /// attributes of a Telescope node.
    /// </summary>
    public class RallazoTelescope
    {
        #region Data

        public static readonly String XmlNodeName = "Telescope";
        /// <summary>
        /// These defaults apply to any attribute a file lacks, and they are also the values of the
        /// blank telescope a legacy instrument gets when its telescope name is unknown.
        /// </summary>
        public String Name { get; set; } = "";
        public int Diameter_mm { get; set; } = 200;
        public int Focal_mm { get; set; } = 1000;
        public String Description { get; set; } = "";

        #endregion

        #region Constructor / destructor

        public RallazoTelescope()
        {
        }

        public override string ToString()
        {
            return this.Name;
        }

        #endregion

        #region misc
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        /// <summary>
        /// Equal when Name, Diameter_mm, Focal_mm and Description all match.
        /// </summary>
        public override bool Equals(object obj)
        {
            RallazoTelescope l_inTarget = obj as RallazoTelescope;
            if (l_inTarget == null)
                return false;
            if (this.Name != l_inTarget.Name)
                return false;
            if (this.Diameter_mm != l_inTarget.Diameter_mm)
                return false;
            if (this.Focal_mm != l_inTarget.Focal_mm)
                return false;
            if (this.Description != l_inTarget.Description)
                return false;
            return true;
        }
        /// <summary>
        /// Returns a new telescope carrying the same four values, so changes to the copy do not
        /// reach this object.
        /// </summary>
        public RallazoTelescope Duplicate()
        {
            return new RallazoTelescope()
            {
                Name = this.Name,
                Diameter_mm = this.Diameter_mm,
                Focal_mm = this.Focal_mm,
                Description = this.Description
            };
        }
        #endregion

        #region Xml read / write
        /// <summary>
        /// Chooses the node the same way as RallazoSpectroscope.WriteXml. Version 2 is written so
        /// that ReadXml reads Description back.
        /// </summary>
        public bool WriteXml(XmlNode p_inRoot)
        {
            try
            {
                XmlNode l_xmlRoot = p_inRoot;
                if (l_xmlRoot.Name != RallazoTelescope.XmlNodeName)
                {
                    l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(p_inRoot, RallazoTelescope.XmlNodeName, true);
                    if (l_xmlRoot == null)
                        return false;
                }
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Version", 2, true);
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Name", this.Name, true);
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Diameter_mm", this.Diameter_mm.ToString(), true);
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Focal_mm", this.Focal_mm.ToString(), true);
                Common.Tools.RallazoXmlTools.SetAttribute(l_xmlRoot, "Description", this.Description, true);
                return true;
            }
            catch (Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoTelescope_WriteXml_error, e.Message));
            }
            return false;
        }

        /// <summary>
        /// Uses the node itself or a Telescope node found under it. Name, Diameter_mm and Focal_mm
        /// change only when ReadAttribute reports success, so otherwise the current values stay.
        /// Returns false when no node is found or anything throws, with the error logged.
        /// </summary>
        public bool ReadXml(XmlNode p_inRoot)
        {
            try
            {
                XmlNode l_xmlRoot = null;
                if (p_inRoot.Name == RallazoTelescope.XmlNodeName)
                    l_xmlRoot = p_inRoot;
                else
                    l_xmlRoot = Common.Tools.RallazoXmlTools.FindNode(p_inRoot, RallazoTelescope.XmlNodeName);
                if (l_xmlRoot == null)
                {
                    MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoTelescope_ReadXml_NodeNotFound, RallazoTelescope.XmlNodeName));
                    return false;
                }
                double dValue;
                Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Version", out dValue);
                String sValue;
                if (Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Name", out sValue))
                    this.Name = sValue;
                int iValue;
                if (Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Diameter_mm", out iValue))
                    this.Diameter_mm = iValue;
                if (Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Focal_mm", out iValue))
                    this.Focal_mm = iValue;
                // Description is part of the layout only from version 2. At 2 or above it is read,
                // or cleared to "" if absent; below 2 the current Description is left alone. A
                // node with Version="1" and a Description attribute therefore keeps whatever
                // Description the object already had.
                if (dValue >= 2)
                {
                    if (Common.Tools.RallazoXmlTools.ReadAttribute(l_xmlRoot, "Description", out sValue))
                        this.Description = sValue;
                    else
                        this.Description = "";
                }
                return true;
            }
            catch(Exception e)
            {
                MilaVio.Common.Log.RallazoLogger.LogError(String.Format(MilaVio.Resources.Localization.RallazoStrings.RallazoTelescope_ReadXml_error, e.Message));
            }
            return false;
        }
        #endregion
    }
    #endregion
}
