using System;
using System.Collections.ObjectModel;
using System.Xml;
using System.IO;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;
using MilaVio.Img;
using MilaVio.Resources.Localization;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process;
using FITS;
using MilaVio.Observation.Process.Common;
using System.Windows;
using System.Windows.Controls;

namespace MilaVio.Observation.Basket
{
    /// <summary>
    /// collection of acquisition image
    /// the acquisition image belong to a same basket only if they fail into
    /// these three criteria
    /// -> same RallazoImageClass
    /// -> all acquisition period must be contiguous 
    ///     more precisely, period i+1 starts before the end of period i plus 2 times its exposure duration.
    ///     less than this limit, we consider this as background
    /// -> same binning
    /// </summary>
    public class RallazoBasket : Collection<String>
    {
        /// <summary>
        /// Node name used for writing; reading also accepts "Socket".
        /// </summary>
        public static readonly string s_strBasketClass = "Basket";
        /// <summary>
        /// create a basket of the same class as the current one.
        /// </summary>
        /// <returns></returns>
        public virtual RallazoBasket CreateInstance()
        {
            return new RallazoBasket();
        }
        /// <summary>
        /// informations on the type of image comprised by this basket
        /// </summary>
        public BasketHeader Header { get; set; }
        #region Public property
        /// <summary>
        /// status of the basket
        /// </summary>
        public ERallazoStatus Status
        {
            get
            {
                ERallazoStatus status;
                // A basket counts as complete as soon as it holds one image; the files themselves
                // are not checked.
                if (Count > 0)
                    status = ERallazoStatus.Complete;
                else
                    status = ERallazoStatus.Missing;
                return status;
            }
        }
        #endregion Public property

        #region Constructor
        public RallazoBasket()
        {
            Header = new BasketHeader();
        }
        #endregion Constructor

        public override string ToString()
        {
            return Header.Name;
        }
        public virtual RallazoBasket Duplicate()
        {
            // CreateInstance keeps the derived basket type in the copy; the header is copied,
            // while file names are strings shared as they stand.
            RallazoBasket clone = CreateInstance();
            clone.Header = Header.Duplicate();
            foreach(string FileName in this)
                clone.Add(FileName);
            return clone;
        }

        /// <summary>
        /// return the exposure recorded in image header
        /// </summary>
        /// <returns>only the first image in list is read</returns>
        public bool GetExposure_FirstImageOnly(out int p_outDuration_ms)
        {
            // init
            p_outDuration_ms = -1;
            // check list
            if (Count == 0)
                return false;
            //init
            RallazoImageAcq image;
            // get an image already acquired
            if (!RallazoImageLibrary.Instance.GetImage(this[0], out image))
            {
                // The exposure is read through the image library, not from the file, and only for
                // the first entry.
                RallazoLogger.LogError(string.Format("Image {0} not found", this[0]),
                    LogLevel.Basic, false);
                return false;
            }
            // get exposure recorded in image header
            p_outDuration_ms = image.Exposure_ms;
            return true;
        }
        // warning : accept to fail
        public int GetBinningY(string folder)
        {
            // check list
            if (Count == 0)
                return 1; // acccept

            // get an image already acquired
            FitsHeader header;
            // Only the first file is examined, so the result assumes every image in the basket
            // shares its binning.
            FileInfo fi = new FileInfo(folder + "\\" + this[0]);

            if (!fi.Exists)
                return 1; // accept

            if (!FitsReader.LoadHeader(fi.FullName, out header))
                return 1; // accept -> get 9999 exposure

            // binning is redunded in both BIN1 and BIN2
            FitsKey keyBin;
            // Only BIN2 is read; any failure along the way yields binning 1 instead of an error.
            if (!header.GetKey("BIN2", out keyBin))
                return 1;// accept
            return keyBin.KEYVAL_INT;
        }
        /// <summary>
        /// return the exposure recorded in image header.
        /// A best fit calculation is made to reject outlier.
        /// </summary>
        /// <returns>all images file are mandatory</returns>
        public bool GetExposure(string folder, out double exptime_s,out double exposure_s)
        {
            DateTime start, end;
            // start and end are discarded; exptime_s is the observed span and exposure_s the
            // summed exposure.
            return GetFilesPeriodAndFitExposure(folder, out start, out end, out exptime_s, out exposure_s);
        }
        public bool GetFilesPeriod(string folder, out DateTime start, out DateTime end)
        {
            double exptime_s;
            double exposure_s;
            // Only the period is kept; the exposure outputs are discarded.
            return GetFilesPeriodAndFitExposure(folder, out start, out end, out exptime_s, out exposure_s);
        }
        public bool GetFilesPeriodAndFitExposure(string folder, out DateTime start, out DateTime end, 
            out double exptime_s, out double exposure_s)
        {
            // init
            exptime_s = 0d;
            exposure_s = 0d;
            // Start at the extremes so the first readable image sets both bounds; start still at
            // MaxValue afterwards means no image was read.
            start = DateTime.MaxValue;
            end = DateTime.MinValue;
            FitsHeader header;
            // loop on image
            foreach (string FileName in this)
            {
                FileInfo fi = new FileInfo(folder + "\\" + FileName);
                // Missing or unreadable files are skipped without failing; only a header lacking a
                // date or exposure key aborts the whole call.
                if (fi.Exists && FitsReader.LoadHeader(fi.FullName, out header))
                {
                    // get image date
                    FitsKey keyDate;
                    if (!header.GetKey("DATE-OBS", out keyDate))
                        return false;
                    // get image exposure
                    FitsKey keyExp;

                    // The EXPOSURE key is tried only when EXPTIME is absent; when both are present
                    // EXPTIME wins.
                    if (!header.GetKey("EXPTIME", out keyExp))
                        // KPG has no EXPTIME : try EXPOSURE  
                        if (!header.GetKey("EXPOSURE", out keyExp))
                            return false;

                    // Summed before the date is parsed, so a frame whose DATE-OBS fails to parse
                    // has already added its exposure when false is returned.
                    exposure_s += keyExp.KEYVAL_DOUBLE;
                    // parse the acquisition time
                    DateTime acqTime;
                    // The header date is read as UTC, so start and end are UTC values.
                    if (!FitsConst.ReadDateTime(keyDate.KEYVAL_STR, System.DateTimeKind.Utc, out acqTime))
                        return false;
                    // convert the acquisition time to acquisition period
                    DateTime endTime = acqTime.AddSeconds(keyExp.KEYVAL_DOUBLE);
                    // get acquisition period
                    if (start > acqTime)
                        start = acqTime;
                    if (end < endTime)
                        end = endTime;
                    // exptime_s is the span from the earliest start to the latest end, so gaps
                    // count; e.g. two 10 s frames starting at 0 s and 30 s give 40 s, while
                    // exposure_s sums to 20 s.
                    exptime_s = (end - start).TotalSeconds;
                }
            }
            // return acquisition period 
            if (start == DateTime.MaxValue)
                return false;
            return true;
        }

        public bool WriteXml(ref XmlNode p_xmlNodeRoot)
        {
            bool ok = true;
            try
            {
                XmlNode xmlNode_basket = RallazoXmlTools.AddNode(p_xmlNodeRoot, s_strBasketClass);
                // Basket node format version 1; the header carries its own version.
                RallazoXmlTools.SetAttribute(xmlNode_basket, "Version", "1", true);

                // header
                Header.WriteXml(xmlNode_basket);

                // name of images
                XmlNode xmlNode_imageList = RallazoXmlTools.FindNode(xmlNode_basket, "ImageList", true);
                if (xmlNode_imageList == null)
                    return false;

                foreach (string FileName in this)
                    RallazoXmlTools.AddElemWithAttribute(xmlNode_imageList, "Image", "FileName", FileName);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasket_WriteXml_error, ex.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return ok;
        }
        public virtual bool ReadXml(XmlNode p_xmlNodeRoot)
        {
            bool ok = true;
            try
            {
                // looking for RallazoBasket class node
                XmlNode node_basket = p_xmlNodeRoot;
                // "Socket" is accepted as an older name for the basket node, both as the root
                // itself and when searched below it.
                if (node_basket.Name != s_strBasketClass && node_basket.Name != "Socket")
                {
                    node_basket = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strBasketClass, false);
                    if (node_basket == null)
                    {
                        // old class name
                        node_basket = RallazoXmlTools.FindNode(p_xmlNodeRoot, "Socket", false);
                    }
                    if (node_basket == null)
                        return false;
                }

                // read version
                int version;
                // The version is read but does not change how the basket is parsed.
                RallazoXmlTools.ReadAttribute(node_basket, "Version", out version);

                // load header
                BasketHeader header;
                // A header that fails to load leaves the default header in place but the image
                // list is still read; the method then returns false.
                if (BasketHeader.CreateFromXml(node_basket, out header) == false)
                    ok = false;
                else
                    Header = header;
                // looking for list of images
                XmlNode node_imageList = RallazoXmlTools.FindNode(node_basket, "ImageList", false);
                if (node_imageList == null)
                    return false;
                // read image list
                foreach (XmlElement xmlElemImageList in node_imageList.ChildNodes)
                {
                    // for each Image node
                    if (xmlElemImageList.Name == "Image")
                        foreach (XmlAttribute xmlAtt in xmlElemImageList.Attributes)
                        {
                            // for each attibute
                            if (xmlAtt.Name == "FileName")
                            {
                                // Paths stored with a folder are cut to the bare file name, which
                                // also rewrites the attribute in the source document; images are
                                // later looked up in the session folder by name.
                                if (xmlAtt.Value.Contains("\\"))
                                    xmlAtt.Value = new FileInfo(xmlAtt.Value).Name;
                                Add(xmlAtt.Value);
                            }
                        }// next attribute
                }// next image
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasket_ReadXml_error, ex.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return ok;
        }

        /// <summary>
        /// load images stored in basket
        /// </summary>
        public RallazoImageProcess[] LoadImages_Process(RallazoLogger p_inTracer)
        {
            // allocate
            RallazoImageProcess[] listImg = new RallazoImageProcess[Count];
            int index = 0;

            // find session folder
            string sessionFolder = RallazoRunningContext.Instance.Session.Folder.FullName;

            // for each image in basket
            foreach (string strFile in this)
            {
                // build image fullname
                FileInfo fiImg = new FileInfo(strFile);
                // Only the file name is kept and joined to the current session folder, whatever
                // folder the stored entry had.
                fiImg = new FileInfo(sessionFolder + "\\" + fiImg.Name);
                RallazoImageProcess img = new RallazoImageProcess();
                // Images that fail to load are skipped, so the result can be shorter than Count
                // and indices no longer match basket positions.
                if (img.Load(fiImg.FullName, true)) // used update request because basket must be created from live image (blank calculated from last hr)
                {
                    listImg[index++] = img;
                    if (p_inTracer != null)
                        p_inTracer.Info(ERallazoProcessStep.global,
                            string.Format(RallazoStrings.RallazoBasket_ImageName_trace_LoadImage, strFile),
                            LogLevel.Basic);
                }
            } // next image

            // if image is missing then we must redimension listImg
            if (index != Count)
            {
                RallazoImageProcess[] listImgOk = new RallazoImageProcess[index];
                for (int indexOk = 0; indexOk < index; indexOk++)
                    listImgOk[indexOk] = listImg[indexOk]; // copy
                return listImgOk;
            }
            // return result
            return listImg;
        }
        public RallazoImageAcq[] LoadImages_Acq(RallazoLogger p_inTracer)
        {
            // allocate
            RallazoImageAcq[] listImg = new RallazoImageAcq[Count];
            int index = 0;

            // find session folder
            string sessionFolder = RallazoRunningContext.Instance.Session.Folder.FullName;
            // for each image in basket
            RallazoImageAcq img;
            foreach (string strFile in this)
            {
                // build image fullname
                FileInfo fiImg = new FileInfo(strFile);
                // Same rule as for process images: the session folder replaces any stored folder.
                fiImg = new FileInfo(sessionFolder + "\\" + fiImg.Name);
                if (RallazoImageLibrary.Instance.GetImage(fiImg.FullName, out img)) // used update request because basket must be created from live image (blank calculated from last hr)
                {
                    listImg[index++] = img;
                    if (p_inTracer != null)
                        p_inTracer.Info(ERallazoProcessStep.global,
                            string.Format(RallazoStrings.RallazoBasket_ImageName_trace_LoadImage, strFile),
                            LogLevel.Basic);
                }
            } // next image
            // if image is missing then we must redimension listImg
            if (index != Count)
            {
                RallazoImageAcq[] listImgOk = new RallazoImageAcq[index];
                for (int indexOk = 0; indexOk < index; indexOk++)
                    listImgOk[indexOk] = listImg[indexOk]; // copy
                return listImgOk;
            }
            // return result
            return listImg;
        }

        public bool LoadImage(int index, out RallazoImageAcq image, RallazoLogger logger = null)
        {
            image = null;
            // An out of range index returns false rather than throwing.
            if (index < 0 || index >= Count)
                return false;

            string fileName = this[index];

            // build image fullname
            FileInfo fiImg = new FileInfo(fileName);
            // The stored folder is ignored; the image is taken from the session folder by file
            // name.
            FileInfo fiImgInSessionFolder = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + fiImg.Name);

            if (RallazoImageLibrary.Instance.GetImage(fiImgInSessionFolder.FullName, out image))
            {
                if (logger != null)
                    logger.Info(ERallazoProcessStep.global,
                        string.Format(RallazoStrings.RallazoBasket_ImageName_trace_LoadImage, fileName),
                        LogLevel.Basic);
                return true;
            }
            return false;
        }
        public bool LoadImage(int index, out RallazoImageProcess image, RallazoLogger logger = null)
        {
            image = null;
            if (index < 0 || index >= Count)
                return false;

            string fileName = this[index];

            // build image fullname
            FileInfo fiImg = new FileInfo(fileName);
            // Same lookup as the acquisition overload, returning the process form of the image.
            FileInfo fiImgInSessionFolder = new FileInfo(RallazoRunningContext.Instance.Session.Folder.FullName + "\\" + fiImg.Name);

            if (RallazoImageLibrary.Instance.GetImage(fiImgInSessionFolder.FullName, out image))
            {
                if (logger != null)
                    logger.Info(ERallazoProcessStep.global,
                        string.Format(RallazoStrings.RallazoBasket_ImageName_trace_LoadImage, fileName),
                        LogLevel.Basic);
                return true;
            }
            return false;
        }
    }


    /// <summary>
    /// the basket header must be able to specify characteristic of each type of image
    /// => encapsulate a RallazoImageClass (which have this responsibility)
    /// 
    /// //One basket must refer to same
    /// - image class => if otherwise then composite image will fail
    /// - binning Y => AO can fail if spectrum is mixed with spec 
    ///       because slit height can be different
    ///       why binning Y ? because the main discriminent parameter in spatial 
    ///       dimension for basket type
    /// </summary>
    public class BasketHeader
    {
        #region Attribute
        /// <summary>
        /// xml node name
        /// </summary>
        public static readonly string s_xmlNodeName = "BasketHeader";
        #endregion Attribute

        #region Public property
        /// <summary>
        /// name of the group
        /// </summary>
        public String Name { get; set; }
        /// <summary>
        /// id helping to sort the basket.
        /// </summary>
        public BasketId Id { get; set; }
        /// <summary>
        /// True if image of the group...
        /// ...are duplicated and processed in twice (for AO or JUPITER/IO simulation)
        /// ...or processed only one time (global intensity, flat etc)
        /// </summary>
        public bool Duplicated { get; set; }
        public EBasketType ClassType = new EBasketType();
        #endregion Public property

        #region Constructor
        /// default
        public BasketHeader()
        {
            // Defaults: generic type, empty name, new id, and images duplicated.
            ClassType = new EBasketType(EnumBasketType.Generic);
            Name = "";
            Id = new BasketId();
            Duplicated = true;
        }
        #endregion Constructor

        #region Equal
        public bool IsEqual(BasketHeader obj)
        {
            return Equals(obj);
        }
        public override int GetHashCode()
        {
            // The hash is by reference while Equals compares content, so two equal headers can
            // hash differently and will not match as dictionary keys.
            return base.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            BasketHeader p_header1 = this;
            BasketHeader p_header2 = obj as BasketHeader;
            return Equals(p_header1,p_header2);
        }
        /// <summary>
        /// Two headers are equal only when type, name, id and the duplicated flag all match; a null
        /// side is never equal.
        /// </summary>
        public bool Equals(BasketHeader obj1, BasketHeader obj2)
        {
            if (obj1 == null || obj2 == null)
                return false;
            // ajout du type d' imagerie comme élèment de décision pour savoir si 2 corbeilles sont
            // identiques. Ajout pour le démarrage du pipeline automatique après la création d'une
            // corbeille pOl => la corbeille en cours était déclarée identique à la corbeille Solar.
            // pas testé pour le reste, mais on pourrait peut etre aussi ajouter le nom de corbeille.
            if (
                obj1.ClassType.Value != obj2.ClassType.Value ||
                obj1.Name != obj2.Name ||
                !(obj1.Id.IsEqual(obj2.Id)) ||
                obj1.Duplicated != obj2.Duplicated
                )
                return false;
            return true;
        }
        #endregion Equal
        
        #region Factory
        public virtual BasketHeader CreateInstance()
        {
            return new BasketHeader();
        }
        /// <summary>
        /// create a basket compatible with this header.
        /// </summary>
        /// <returns></returns>
        public virtual RallazoBasket CreateBasket()
        {
            // The basket always gets a copy, so later changes to this header do not reach it.
            return new RallazoBasket()
            {
                Header = this.Duplicate()
            };
        }
        #endregion Factory

        public virtual System.Windows.Controls.UserControl GetUserControl()
        {
            return new UserControl();
        }
        public override string ToString()
        {
            return Id.ToString();
        }

        #region Duplicate
        public virtual BasketHeader Duplicate()
        {
            // ClassType is copied, so the clone keeps the type of this header.
            BasketHeader clone = CreateInstance();
            clone.ClassType = new EBasketType(this.ClassType.Value);
            clone.Name = this.Name;
            clone.Id = Id.Duplicate();
            clone.Duplicated = this.Duplicated;
            return clone;
        }
        #endregion Duplicate

        #region Read/write
        /// <summary>
        /// store this in an xml node. version 2 at creation
        /// </summary>
        /// <param name="p_xmlRoot"></param>
        /// <returns></returns>
        public virtual XmlNode WriteXml(XmlNode p_xmlRoot)
        {
            try
            {
                // add header node
                XmlNode xmlNodeHeader = RallazoXmlTools.AddNode(p_xmlRoot, BasketHeader.s_xmlNodeName);
                // add version attribute
                RallazoXmlTools.SetAttribute(xmlNodeHeader, "Version", "2", true);

                // add name
                RallazoXmlTools.SetAttribute(xmlNodeHeader,
                    "Name", Name, true);
                // add duplicated
                RallazoXmlTools.SetAttribute(xmlNodeHeader,
                    "Duplicated", Duplicated.ToString(), true);
                // add image type
                ClassType.WriteXml(xmlNodeHeader);
                // add basket id
                Id.WriteXml(xmlNodeHeader);

                return xmlNodeHeader;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and null returned; the caller ignores the result.
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasketHeader_WriteXml_error, ex.Message),
                    LogLevel.Basic, false);
                return null;
            }
        }
        public static bool CreateFromXml(XmlNode p_node, out BasketHeader p_header)
        {
            // Read first as a plain header to learn the type; a polarimetry header is then read
            // again from the same node so its own fields load.
            p_header = new BasketHeader();
            if (!p_header.ReadXml(p_node))
                return false;

            if (p_header.ClassType.Value==EnumBasketType.Polarimetry)
            {
                p_header = new BasketHeaderPolarimetry();
                if (!p_header.ReadXml(p_node))
                    return false;
               
            }
            return true;
        }
        
        /// <summary>
        /// retore from node created by writeXml
        /// </summary>
        /// <param name="p_xmlNodeRoot"></param>
        /// <returns></returns>
        public virtual bool ReadXml(XmlNode p_xmlNodeRoot)
        {
            bool error = false;
            try
            {
                XmlNode xmlNodeHeader = p_xmlNodeRoot;
                // looking for folder node
                xmlNodeHeader = RallazoXmlTools.FindNode(p_xmlNodeRoot, BasketHeader.s_xmlNodeName, false);
                if (xmlNodeHeader == null)
                    return false;
                // read version
                int version=0;
                // A missing version attribute leaves 0 and falls to the old attribute format.
                RallazoXmlTools.ReadAttribute(xmlNodeHeader, "Version", out version);

                // for each attribute
                foreach (XmlAttribute xmlAtt in xmlNodeHeader.Attributes)
                {
                    switch (xmlAtt.Name)
                    {
                        case "Name":
                            this.Name = xmlAtt.Value;
                            break;
                        case "Duplicated":
                            bool dupl;
                            // An unparsable Duplicated value is logged and the default kept; it
                            // does not mark the read as failed.
                            if (Boolean.TryParse(xmlAtt.Value, out dupl))
                                this.Duplicated = dupl;
                            else
                                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasketHeader_ReadXml_readAttributeError,
                                    xmlAtt.Name, xmlAtt.Value), LogLevel.Basic, false);
                            break;
                    }
                }// next attribute
                // later version : type + id in two nodes
                if (version >= 2)
                {
                    if (ClassType.ReadXml(xmlNodeHeader) == false)
                        error = true;
                    if (Id.ReadXml(xmlNodeHeader) == false)
                        error = true;                  
                }
                else
                {// old version : type + id in a node
                    foreach (XmlAttribute xmlAtt in xmlNodeHeader.Attributes)
                    {
                        switch (xmlAtt.Name)
                        {
                            case "Name":
                                this.Name = xmlAtt.Value;
                                break;
                            // Older files store the image class as an attribute; an unparsable
                            // value is only logged.
                            case "ImageRallazoType":
                                EnumRallazoImageClass rallazoType;
                                if (ERallazoImageClass.TryParse(xmlAtt.Value, out rallazoType))
                                    Id.RallazoType = (ERallazoImageClass)rallazoType;
                                else
                                    RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasketHeader_ReadXml_readAttributeError,
                                        xmlAtt.Name, xmlAtt.Value), LogLevel.Basic, false);
                                break;
                            case "Id":
                                int iNum;
                                // An unparsable Id marks the whole read as failed, unlike the
                                // other attributes.
                                if (Int32.TryParse(xmlAtt.Value, out iNum))
                                    this.Id.Num = iNum;
                                else
                                    error = true;
                                break;
                        }// end of switch case
                    }// next attribute
                }

            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoImageBasketHeader_ReadXml_error, ex.Message),
                    LogLevel.Basic, false);
                return false;
            }
            return !error;
        }
        #endregion Read/write
    }
}
