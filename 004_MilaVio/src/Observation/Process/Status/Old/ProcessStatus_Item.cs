using System;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Status.Old {
    /// <summary>
    /// Classe qui encapsule les informations d'exécution d'une étape d'un ordre ou lors de masters (hors tout ordre)
    /// </summary>
    public class ProcessStatus_Item {
        /// <summary>
        /// Statut de l'étape
        /// </summary>
        public RallazoStatus STATUS {
            get;
            set;
        }

        /// <summary>
        /// Date de dernière mise à jour
        /// </summary>
        public DateTime LAST_UPDATE {
            get;
            set;
        }

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public ProcessStatus_Item() : this(ERallazoStatus.Unknown) {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="status"></param>
        public ProcessStatus_Item(ERallazoStatus status) : this(status, new DateTime()) {
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="status"></param>
        /// <param name="dateTime"></param>
        public ProcessStatus_Item(ERallazoStatus status, DateTime dateTime) {
            // STATUS is built here, so every instance has a non-null RallazoStatus and Update and
            // Reset can assign STATUS.Value without a check.
            STATUS = new RallazoStatus(status);
            LAST_UPDATE = dateTime;
        }

        public override string ToString() {
            return STATUS.Name() + LAST_UPDATE.ToShortTimeString();
        }

        /// <summary>
        /// Réinitialise le statut
        /// </summary>
        public void Reset() {
            // new DateTime() is DateTime.MinValue, so a reset item never counts as newer than
            // anything in the LAST_UPDATE comparisons.
            Update(ERallazoStatus.Unknown, new DateTime());
        }

        /// <summary>
        /// Mise à jour du statut
        /// </summary>
        /// <param name="status"></param>
        /// <param name="date"></param>
        public void Update(ERallazoStatus status, DateTime date) {
            STATUS.Value = status;
            LAST_UPDATE = date;
        }

        public ProcessStatus_Item Duplicate() {
            // The initializer sets Value on the RallazoStatus created by the default constructor, so
            // the copy does not share its status object with the source.
            return new ProcessStatus_Item() {STATUS = {Value = STATUS.Value}, LAST_UPDATE = LAST_UPDATE};
        }


        public bool XmlWrite(XmlNode p_node) {
            var result = true;

            try {
                // Enregistrement de la version
                RallazoXmlTools.SetAttribute(p_node, "StepVersion", "1.0");

                // Enregistrement des attributs
                RallazoXmlTools.SetAttribute(p_node, "Status", STATUS.EnumName);
                // The time is stored as raw ticks, so it round-trips exactly but loses
                // DateTimeKind; XmlRead rebuilds it with new DateTime(ticks).
                RallazoXmlTools.SetAttribute(p_node, "Update_time", LAST_UPDATE.Ticks.ToString());
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "ProcessStatus_Item", e.Message));
                return false;
            }

            return result;
        }


        public bool XmlRead(XmlNode p_node) {
            string status;
            double stepVersion;

            try {
                // The version is read but not checked, so any StepVersion, or none, is accepted.
                RallazoXmlTools.ReadAttribute(p_node, "StepVersion", out stepVersion);

                if (!RallazoXmlTools.ReadAttribute(p_node, "Status", out status)) {
                    RallazoLogger.LogError(string.Format(RallazoStrings.XmlReadAttribute_Error, "Status"));
                } else {
                    STATUS.EnumName = status;
                }

                if (!RallazoXmlTools.ReadAttribute(p_node, "Update_time", out status)) {
                    RallazoLogger.LogError(string.Format(RallazoStrings.XmlReadAttribute_Error, "Update_time"));
                } else {
                    // A non-numeric or out-of-range tick string throws here, and the outer catch
                    // then returns false, leaving STATUS as already read.
                    LAST_UPDATE = new DateTime(long.Parse(status));
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Item", e.Message));
                return false;
            }

            return true;
        }
    }
}
