/*
 * Keeps two settings objects, a calibration choice and an instrumental response. Each can report a
 * completion status, copy itself, and save to or load from attributes of a named child of a given
 * XML node. XmlWrite and ReadXml use the same attribute names, so values written by one are read
 * back by the other. An observation-based response gets its status from the named observation of
 * the current session, reached through RallazoRunningContext. Both classes report failures,
 * including caught exceptions, as a false return after logging, never by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Xml;

using MilaVio.Common.Log;
using MilaVio.Resources.Localization;
using MilaVio.Common.Tools;
using MilaVio.Common.Context;

namespace MilaVio.Observation.Process
{
    public class RallazoCalibration
    {
        // contenu de l'objet calibration
        public bool UseImage { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Element name looked up under the given node by both XmlWrite and ReadXml; changing it
        /// makes ReadXml return false on files saved with the old name.
        /// </summary>
        public static readonly string s_strHeaderName = "Calibration";
        /**
         * Construit un objet calibration vide
         * par défaut l'option d'utilisation de l'image est à true
         * et la note est vide
         */

        public RallazoCalibration()
        {
            this.UseImage = true;
            this.Note = "";
        }


        /// <summary>
        /// Incomplete only when the image is not used and the note is empty. UseImage false with
        /// Note "" gives Incomplete, UseImage false with Note "x" gives Complete, and UseImage true
        /// gives Complete whatever the note.
        /// </summary>
        public Observation.Common.ERallazoStatus Status
        {
            get
            {
                if (!this.UseImage && this.Note.Length == 0)
                    return Observation.Common.ERallazoStatus.Incomplete;
                else
                    return Observation.Common.ERallazoStatus.Complete;
            }
        }
        /// <summary>
        /// Returns a separate object, so edits made through the copy leave this calibration
        /// unchanged.
        /// </summary>
        public RallazoCalibration Duplicate()
        {
            return new RallazoCalibration() { UseImage = this.UseImage, Note = this.Note };
        }

        /**
         * Ecriture d'un noeud calibration dans un fichier xml
         **/
        public bool XmlWrite(ref XmlNode p_xmlCalibration)
        {
            bool bRes = true;
            try
            {
                // The lookup passes true as its last argument, where ReadXml passes false; a null
                // result ends the write with false and no attributes set.
                XmlNode xmlEmptyCalibration = RallazoXmlTools.FindNode(p_xmlCalibration, s_strHeaderName, true);
                if (xmlEmptyCalibration == null)
                    return false;

                // bool.ToString writes "True" or "False", which bool.TryParse in ReadXml accepts
                // because it ignores case.
                RallazoXmlTools.SetAttribute(xmlEmptyCalibration, "UseImage", this.UseImage.ToString(), true);
                RallazoXmlTools.SetAttribute(xmlEmptyCalibration, "Note", this.Note, true);
            }
            catch (Exception ex)
            {
                // Any exception is logged with its message and turned into a false return, so
                // callers must check the result.
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoCalibration_XmlWrite_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return bRes;
        }

        /**
         * Lecture d'un noeud xml calibration
         **/
        public bool ReadXml(XmlNode p_xmlNodeRoot)
        {
            bool bRes = true;

            try
            {
                // With no Calibration child the method returns false and leaves both properties as
                // they were.
                XmlNode xmlNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strHeaderName, false);
                if (xmlNode == null)
                    return false;

                // Attributes missing from the node keep the current values, so reading into a new
                // object keeps the constructor defaults (UseImage true, Note empty); unknown
                // attributes are ignored.
                foreach (XmlAttribute objAttribute in xmlNode.Attributes)
                {
                    if (objAttribute.Name == "UseImage")
                    {
                        bool bVal;
                        // An unparsable value such as "yes" keeps the previous UseImage and makes
                        // the method return false, but the loop goes on and Note is still read.
                        if (bool.TryParse(objAttribute.Value, out bVal))
                            this.UseImage = bVal;
                        else
                            bRes = false;
                    }
                    else if (objAttribute.Name == "Note")
                    {
                        this.Note = objAttribute.Value;
                    }
                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoCalibration_ReadXml_error, ex.Message),LogLevel.Basic, false);
                return false;
            }
            return bRes;
        }
    }

    /// <summary>
    /// objet embarquant un réponse instrumentale
    /// </summary>
    public class RallazoInstrumentalResponse
    {
        /// <summary>
        /// Members are written to XML by name, so renaming one stops ReadXml from parsing files
        /// that hold the old name.
        /// </summary>
        public enum EInstrumentalResponseKind { Empty = 0, FileBased, ObservationBased };
        // contenu
        public EInstrumentalResponseKind IRKind { get; set; }
        public string RefFileName { get; set; }
        public string RefObservationName { get; set; }
        public string Note { get; set; }

        public static readonly string s_strHeaderName = "InstrumentalResponse";
        /**
         * Construit un objet réponse instrumentale vide
         */

        public RallazoInstrumentalResponse()
        {
            this.IRKind = EInstrumentalResponseKind.Empty;
            this.Note = "";
            this.RefFileName = "";
            this.RefObservationName = "";
            
        }

        /// <summary>
        /// Empty needs nothing and is Complete, FileBased checks the file on disk, and
        /// ObservationBased asks the referenced observation. Any other value, such as an undefined
        /// number read from XML, is Missing. The list is only passed on in the ObservationBased
        /// case.
        /// </summary>
        public Observation.Common.ERallazoStatus Status(ref List<string> p_lstObsNameUsed)
        {
            switch (this.IRKind)
            {
                case EInstrumentalResponseKind.Empty:
                    return Observation.Common.ERallazoStatus.Complete;

                case EInstrumentalResponseKind.FileBased:
                    return this.Status_FileBased();

                case EInstrumentalResponseKind.ObservationBased:
                    return Status_ObservationBased(ref p_lstObsNameUsed);

                default:
                    return Observation.Common.ERallazoStatus.Missing;
            }


        }

        public Observation.Common.ERallazoStatus Status_FileBased()
        {
            // The length test short-circuits so FileInfo is never built from an empty string,
            // which throws. Existence is checked on disk at each call, so the status changes if
            // the file is moved or deleted.
            if (this.RefFileName.Length > 0 && (new FileInfo(this.RefFileName)).Exists == true)
            {
               return Observation.Common.ERallazoStatus.Complete;
            }
          
           return Observation.Common.ERallazoStatus.Missing;
        }
        public Observation.Common.ERallazoStatus Status_ObservationBased(ref List<string> p_lstObsNameUsed)
        {
            // si le nom de la réponse est vide : missing
            if (this.RefObservationName.Length == 0)
                return Observation.Common.ERallazoStatus.Missing;

            // si la session ne contient pas d'obs correspondante : missing
            if (RallazoRunningContext.Instance.Session.OBSERVATIONS.ContainsKey(this.RefObservationName) == false)
                return Observation.Common.ERallazoStatus.Missing;

            // The ContainsKey test above keeps this indexer from throwing. The result is the
            // referenced observation's own GetStatus_SourceData, given the caller's list by
            // reference.
            return RallazoRunningContext.Instance.Session.OBSERVATIONS[this.RefObservationName].GetStatus_SourceData(ref p_lstObsNameUsed);
        }

        public RallazoInstrumentalResponse Duplicate()
        {
            return new RallazoInstrumentalResponse() { IRKind = this.IRKind, Note = this.Note,  RefObservationName = this.RefObservationName, RefFileName = this.RefFileName };
        }

        /**
         * Ecriture d'un noeud réponse instrumentale dans un fichier xml
         **/
        public bool XmlWrite(ref XmlNode p_xmlCalibration)
        {
            bool bRes = true;
            try
            {
                XmlNode xmlEmptyCalibration = RallazoXmlTools.FindNode(p_xmlCalibration, s_strHeaderName, true);
                if (xmlEmptyCalibration == null)
                    return false;

                // The kind is stored as its member name, for example "FileBased".
                RallazoXmlTools.SetAttribute(xmlEmptyCalibration, "Kind", this.IRKind.ToString(), true);
                RallazoXmlTools.SetAttribute(xmlEmptyCalibration, "Note", this.Note, true);
                RallazoXmlTools.SetAttribute(xmlEmptyCalibration, "RefFileName", this.RefFileName, true);
                // The attribute is named RefObsName rather than after the property; ReadXml
                // matches this name.
                RallazoXmlTools.SetAttribute(xmlEmptyCalibration, "RefObsName", this.RefObservationName, true);
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(String.Format(RallazoStrings.RallazoInstrumentalResponse_XmlWrite_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return bRes;
        }

        /**
         * Lecture d'un noeud xml réponse instrumentale
         **/
        public bool ReadXml(XmlNode p_xmlNodeRoot)
        {
            bool bRes = true;

            try
            {
                XmlNode xmlNode = RallazoXmlTools.FindNode(p_xmlNodeRoot, s_strHeaderName, false);
                if (xmlNode == null)
                    return false;

                foreach (XmlAttribute objAttribute in xmlNode.Attributes)
                {
                    if (objAttribute.Name == "Kind")
                    {
                        // déclaraqtions intermédiaires nécessaires
                        EInstrumentalResponseKind enumValue ;
                        // Enum.TryParse matches member names case-sensitively and also takes
                        // numeric strings. So "1" gives FileBased, while "7" gives an undefined
                        // kind that Status maps to Missing. A value such as "file" keeps the
                        // previous kind and makes the method return false.
                        if (Enum.TryParse<EInstrumentalResponseKind>(objAttribute.Value, out enumValue))
                            this.IRKind = enumValue;
                        else
                            bRes = false;
                    }
                    else if (objAttribute.Name == "Note")
                    {
                        this.Note = objAttribute.Value;
                    }
                    else if (objAttribute.Name == "RefFileName")
                    {
                        this.RefFileName = objAttribute.Value;
                    }
                    else if (objAttribute.Name == "RefObsName")
                    {
                        this.RefObservationName = objAttribute.Value;
                    }

                }
            }
            catch (Exception ex)
            {
                RallazoLogger.LogError(string.Format(RallazoStrings.RallazoInstrumentalResponse_ReadXml_error, ex.Message), LogLevel.Basic, false);
                return false;
            }
            return bRes;
        }
    }
}
