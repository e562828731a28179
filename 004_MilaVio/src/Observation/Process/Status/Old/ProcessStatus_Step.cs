using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Status.Old {
    /// <summary>
    /// Classe qui encapsule le statut d'une étape du process
    /// </summary>
    public class ProcessStatus_Step : Dictionary<BasketId, ProcessStatus_Basket> {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public ProcessStatus_Step() {
        }

        /// <summary>
        /// Remplace l'ensemble des éléments par ceux de stepStatus
        /// </summary>
        /// <param name="stepStatus"></param>
        public void SetStep(ProcessStatus_Step stepStatus) {
            try {
                foreach (var split in stepStatus.Keys) {
                    if (!ContainsKey(split)) {
                        // The incoming ProcessStatus_Basket objects are stored by reference, not
                        // copied, so later changes to stepStatus show up in this step as well.
                        Add(split, stepStatus[split]);
                    } else {
                        this[split] = stepStatus[split];
                    }
                }
            } catch (Exception e) {
                RallazoLogger.LogError("ici : " + e.Message);
            }
        }

        /// <summary>
        /// Duplique l'objet
        /// </summary>
        /// <returns></returns>
        public ProcessStatus_Step Duplicate() {
            var pss = new ProcessStatus_Step();

            foreach (var key in Keys) {
                pss.Add(key, this[key].Duplicate());
            }

            return pss;
        }

        /// <summary>
        /// Réinitialise le statut
        /// </summary>
        public void Reset() {
            // Only the values change and no key is added or removed, so enumerating Keys while
            // doing this is allowed.
            foreach (var key in Keys) {
                this[key].Reset();
            }
        }

        /// <summary>
        /// Met à jour le statut
        /// </summary>
        /// <param name="step"></param>
        /// <param name="num"></param>
        /// <param name="status"></param>
        /// <param name="date"></param>
        /// <param name="resetFollowers"></param>
        public void Update(BasketId step, int num, ERallazoStatus status, DateTime date, bool resetFollowers) {
            var found = false;

            try {
                // Keys are visited in the dictionary's enumeration order, which is taken here as
                // the order of the batches. With resetFollowers set, every batch after the
                // matching one is reset. Keys before the match are left unchanged.
                foreach (var key in Keys) {
                    if (resetFollowers && found) {
                        this[key].Reset();
                    } else if (key.IsEqual(step)) {
                        this[key].Update(num, status, date);
                        found = true;
                    }
                }
            } catch (Exception e) {
                RallazoLogger.LogError(
                    string.Format(RallazoStrings.ProcessStatusMgr_UpdateStatusFailure, step.ToString(),
                        num.ToString(), e.Message), LogLevel.Basic, true);
                // found is not read after this point, so a failure only shows up in the log.
                found = false;
            }
        }

        /// <summary>
        /// Retourne le statut le plus inférieur pour toutes les étapes
        /// </summary>
        /// <returns></returns>
        public ERallazoStatus GetStatus() {
            if (Count > 0) {
                // The overall status is the status taken up to the last batch in enumeration
                // order, which covers every batch.
                return GetStatus(Keys.Last());
            }

            return ERallazoStatus.Unknown;
        }

        /// <summary>
        /// Retourne le statut le plus inférieur pour une étape spécifique
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public ERallazoStatus GetStatus(BasketId step) {
            // LAST_UPDATE of this fresh item is DateTime.MinValue, so the check further down
            // compares against MinValue.
            var result = new ProcessStatus_Item(ERallazoStatus.Complete);
            var lastUpdate = result.LAST_UPDATE;

            foreach (var key in Keys) {
                var status = this[key].GetStatus();

                result.STATUS.Evolve(status);
                if (result.STATUS.Value == ERallazoStatus.Missing) {
                    break;
                }

                // A batch whose date is earlier than the preceding batch's date counts as out of
                // date and makes the result Missing.
                if (lastUpdate > this[key].LAST_UPDATE) {
                    result.STATUS.Value = ERallazoStatus.Missing;
                    break;
                }
                lastUpdate = this[key].LAST_UPDATE;

                // The loop stops at the batch equal in value to the requested step.
                if (key.IsEqual(step)) {
                    break;
                }
            }

            return result.STATUS;
        }

        /// <summary>
        /// Retourne la date de dernière mise à jour
        /// </summary>
        public DateTime LAST_UPDATE {
            get {
                // The result starts at DateTime.MinValue, so an empty step returns MinValue.
                var result = new DateTime();

                foreach (var item in Values) {
                    if (item.LAST_UPDATE > result) {
                        result = item.LAST_UPDATE;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Ecriture
        /// </summary>
        /// <param name="p_node"></param>
        /// <returns></returns>
        public bool XmlWrite(XmlNode p_node) {
            var result = true;

            try {
                // Écriture de la version
                RallazoXmlTools.SetAttribute(p_node, "StepVersion", "1.0");

                foreach (var id in Keys) {
                    // The child node name comes from BasketId.ToIdString, and XmlRead relies on
                    // BasketId.FromIdString to turn that name back into the id.
                    var idNode = RallazoXmlTools.FindNode(p_node, id.ToIdString(), true);
                    if (idNode == null) {
                        RallazoLogger.LogError("ProcessStepStatus write error for node " + id.ToIdString());
                        continue;
                    }

                    // Écriture de la version
                    RallazoXmlTools.SetAttribute(idNode, "Version", "1.0");

                    this[id].XmlWrite(idNode);
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "ProcessStatus_Step", e.Message));
                return false;
            }

            return result;
        }


        public bool XmlRead(XmlNode p_node) {
            var result = true;

            try {
                double version;

                // Read version
                if (!RallazoXmlTools.ReadAttribute(p_node, "StepVersion", out version)) {
                    result = false;
                } else {
                    // Reset all values in case the file does not contains all info
                    Reset();

                    // Read all basket
                    foreach (XmlNode idNode in p_node.ChildNodes) {
                        RallazoXmlTools.ReadAttribute(idNode, "Version", out version);
                        var id = BasketId.FromIdString(idNode.Name);

                        if (!ContainsKey(id)) {
                            // Batches that appear only in the file are added, and ones already
                            // held but not in the file are kept in their reset state.
                            Add(id, new ProcessStatus_Basket());
                        }

                        if (!this[id].XmlRead(idNode)) {
                            result = false;
                        }
                    }
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Step", e.Message));
                result = false;
            }

            return result;
        }
    };
}
