using System;
using System.Collections.Generic;
using System.Xml;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Status.Old {
    /// <summary>
    /// Classe qui encapsule le statut d'un panier d'images pour une étape
    /// </summary>
    public class ProcessStatus_Basket : Dictionary<int, ProcessStatus_Item> {
        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public ProcessStatus_Basket() {
        }

        /// <summary>
        /// Réinitialise
        /// </summary>
        /// <param name="nbNum"></param>
        public void Init(int nbNum) {
            // After Clear the dictionary is empty, so the else branch never runs and every image
            // from 0 to nbNum-1 gets a new Unknown item. When nbNum is 0 or less, the basket ends
            // up empty.
            Clear();

            // On recrée les éléments
            for (var i = 0; i < nbNum; i++) {
                if (!ContainsKey(i)) {
                    Add(i, new ProcessStatus_Item(ERallazoStatus.Unknown));
                } else {
                    this[i].STATUS.Value = ERallazoStatus.Unknown;
                    this[i].LAST_UPDATE = new DateTime();
                }
            }
        }

        public override string ToString() {
            return GetStatus().ToString();
        }

        /// <summary>
        /// Duplique l'objet
        /// </summary>
        /// <returns></returns>
        public ProcessStatus_Basket Duplicate() {
            var psb = new ProcessStatus_Basket();

            foreach (var key in Keys) {
                psb.Add(key, this[key].Duplicate());
            }

            return psb;
        }

        /// <summary>
        /// Réinitialise
        /// </summary>
        public void Reset() {
            foreach (var key in Keys) {
                this[key].Reset();
            }
        }

        /// <summary>
        /// Met à jour le statut à partir des informations fournies
        /// </summary>
        /// <param name="num"></param>
        /// <param name="status"></param>
        /// <param name="date"></param>
        public void Update(int num, ERallazoStatus status, DateTime date) {
            if (!ContainsKey(num)) {
                // Image numbers do not have to be contiguous. An update for a number not yet
                // present adds a new item.
                Add(num, new ProcessStatus_Item(status, date));
            } else {
                this[num].Update(status, date);
            }
        }

        /// <summary>
        /// Retenre le statut le plus inférieur
        /// </summary>
        /// <returns></returns>
        public ERallazoStatus GetStatus() {
            // An empty basket gives Unknown, while a filled one starts at Complete and is lowered
            // by each image's status.
            var result = new ProcessStatus_Item(Count > 0 ? ERallazoStatus.Complete : ERallazoStatus.Unknown);

            foreach (var key in Keys) {
                result.STATUS.Evolve(GetStatus(key));
                if (result.STATUS.Value == ERallazoStatus.Missing) {
                    break;
                }
            }

            return result.STATUS;
        }

        /// <summary>
        /// Retourne le statut le plus inférieur d'un élément spécifique
        /// </summary>
        /// <param name="num"></param>
        /// <returns></returns>
        public ERallazoStatus GetStatus(int num) {
            if (ContainsKey(num)) {
                // This relies on an implicit conversion from RallazoStatus to ERallazoStatus.
                return this[num].STATUS;
            }

            return ERallazoStatus.Unknown;
        }

        /// <summary>
        /// Retourne la date de dernière mise à jour interne
        /// </summary>
        public DateTime LAST_UPDATE {
            get {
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

                // Write all steps
                foreach (var num in Keys) {
                    // Images are written as "N" followed by the number, for example "N3". XmlRead
                    // strips the first character and parses the rest.
                    var numNode = RallazoXmlTools.FindNode(p_node, "N" + num, true);
                    if (numNode == null) {
                        RallazoLogger.LogError("ProcessStepStatus_Basket write error for node " + num);
                        continue;
                    }

                    // Écriture de la version
                    RallazoXmlTools.SetAttribute(numNode, "Version", "1.0");

                    this[num].XmlWrite(numNode);
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "ProcessStatus_Basket", e.Message));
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
                    // Read all steps
                    foreach (XmlNode numNode in p_node.ChildNodes) {
                        RallazoXmlTools.ReadAttribute(numNode, "Version", out version);
                        try {
                            // A child node whose name is not "N" plus an integer throws here. Only
                            // that node is skipped, it is logged, and the result is marked false.
                            var num = int.Parse(numNode.Name.Substring(1));

                            if (!ContainsKey(num)) {
                                Add(num, new ProcessStatus_Item());
                            }

                            // The result of the item read is ignored, so a bad item does not make
                            // this method return false.
                            this[num].XmlRead(numNode);
                        } catch (Exception e) {
                            RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Basket_id",
                                e.Message));
                            result = false;
                        }
                    }
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "ProcessStatus_Basket", e.Message));
                result = false;
            }

            return result;
        }
    };
}
