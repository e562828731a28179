using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using MilaVio.Common.Context;
using MilaVio.Common.Log;
using MilaVio.Common.Tools;
using MilaVio.Observation.Basket;
using MilaVio.Observation.Common;
using MilaVio.Observation.Process.Common;
using MilaVio.Resources.Localization;

namespace MilaVio.Observation.Process.Status.Old {
    /// <summary>
    /// Classe qui encapsule tous les statuts du process, soit pour toutes les étapes de chacun des ordres
    /// </summary>
    public class OldProcessStatusMgr {
        /// <summary>
        /// Dictionnaire qui à un index d'ordre fait correspondre son statut
        /// </summary>
        private Dictionary<int, ProcessStatus_Order> m_dicOrderStepStatus;

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        public OldProcessStatusMgr() {
            m_dicOrderStepStatus = new Dictionary<int, ProcessStatus_Order>();
        }

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="orderCapacity"></param>
        public OldProcessStatusMgr(int orderCapacity) {
            m_dicOrderStepStatus = new Dictionary<int, ProcessStatus_Order>(orderCapacity);
        }


        /// <summary>
        /// Itérateur d'ordres
        /// </summary>
        public Dictionary<int, ProcessStatus_Order>.KeyCollection Keys => m_dicOrderStepStatus.Keys;

        /// <summary>
        /// Itérateur sur les ordres
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public ProcessStatus_Order this[int key] => m_dicOrderStepStatus[key];


        /// <summary>
        /// Modifie un statut
        /// </summary>
        /// <param name="step"></param>
        /// <param name="stepStatus"></param>
        public void Set(ERallazoProcessStep step, ProcessStatus_Step stepStatus) {
            // The key -1 holds the masters, the calibration statuses that belong to no order, and
            // it matches OrderIdentifier.GlobalOrderId.
            Set(-1, step, stepStatus);
        }


        /// <summary>
        /// Remplace un objet stepStatus à un ordre spécifié
        /// </summary>
        /// <param name="order"></param>
        /// <param name="step"></param>
        /// <param name="stepStatus"></param>
        public void Set(int order, ERallazoProcessStep step, ProcessStatus_Step stepStatus) {
            // s_lock is static, so every manager instance shares one lock and calls on different
            // managers also block each other.
            lock (s_lock) {
                // Ajoute l'ordre s'il n'existe pas
                if (!m_dicOrderStepStatus.ContainsKey(order)) {
                    m_dicOrderStepStatus.Add(order, new ProcessStatus_Order());
                }

                // The step is merged through SetStep, not replaced, so the other steps already
                // held for this order are kept.
                m_dicOrderStepStatus[order].SetStep(step, stepStatus);
            }
        }

        /// <summary>
        /// Duplique l'objet
        /// </summary>
        /// <returns></returns>
        public OldProcessStatusMgr Duplicate() {
            // The copy gets its own ProcessStatus_Order for each key and never shares one with the
            // source, so later updates on either side stay apart.
            var dup = new OldProcessStatusMgr(m_dicOrderStepStatus.Count);

            lock (s_lock) {
                foreach (var key in m_dicOrderStepStatus.Keys) {
                    // This runs under s_lock, so a Set or RemoveOrderAll cannot change the
                    // dictionary during the enumeration.
                    dup.m_dicOrderStepStatus.Add(key, m_dicOrderStepStatus[key].Duplicate());
                }
            }

            return dup;
        }

        /// <summary>
        /// initialise les ordres avec un paramétrage donné
        /// </summary>
        /// <param name="baskets"></param>
        /// <param name="onlyOrder"></param>
        public void Init(RallazoBasketArray baskets, bool onlyOrder = false) {
            lock (s_lock) {
                foreach (var order in m_dicOrderStepStatus.Keys) {
                    // With onlyOrder set, the masters keep their current entries and only the real
                    // orders are rebuilt from the baskets.
                    if (onlyOrder && order == -1) {
                        continue;
                    }

                    m_dicOrderStepStatus[order].Init(baskets);
                }
            }
        }

        /// <summary>
        /// Remplace un ordre spécifique de la liste
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="pso"></param>
        public void Set(int orderId, ProcessStatus_Order pso) {
            lock (s_lock) {
                if (!m_dicOrderStepStatus.ContainsKey(orderId)) {
                    m_dicOrderStepStatus.Add(orderId, pso);
                } else {
                    m_dicOrderStepStatus[orderId] = pso;
                }
            }
        }

        /// <summary>
        /// Remplace les statuts masters
        /// </summary>
        /// <param name="pso"></param>
        public void Set(ProcessStatus_Order pso) {
            Set(-1, pso);
        }

        /// <summary>
        /// Supprime toutes les données, sauf les masters
        /// </summary>
        public void RemoveOrderAll() {
            lock (s_lock) {
                // The keys are copied first because removing from a Dictionary while enumerating
                // its Keys throws InvalidOperationException.
                var keyList = new int[m_dicOrderStepStatus.Keys.Count];
                var i = 0;
                foreach (int key in m_dicOrderStepStatus.Keys) {
                    keyList[i++] = key;
                }

                foreach (var key in keyList) {
                    // The masters entry is kept so that calibration progress survives clearing
                    // every order.
                    if (key != -1) {
                        m_dicOrderStepStatus.Remove(key);
                    }
                }
            }
        }

        /// <summary>
        /// Reset tous les status
        /// </summary>
        public void Reset() {
            lock (s_lock) {
                foreach (var order in m_dicOrderStepStatus.Keys) {
                    // notify is false here so the whole reset raises one notification at the end,
                    // not one per order.
                    Reset(order, false);
                }
            }

            // The notification is sent outside the lock, so handlers that call back into this
            // manager cannot deadlock on s_lock.
            RallazoRunningContext.NotifyProcessStatusChanged();
        }

        /// <summary>
        /// Reset du status d'un ordre spécifique
        /// </summary>
        /// <param name="order"></param>
        /// <param name="notify"></param>
        public void Reset(int order, bool notify = true) {
            lock (s_lock) {
                if (!m_dicOrderStepStatus.ContainsKey(order)) {
                    // An unknown order is ignored and no notification is sent.
                    return;
                }

                m_dicOrderStepStatus[order].Reset();
            }

            if (notify) {
                RallazoRunningContext.NotifyProcessStatusChanged();
            }
        }


        /// <summary>
        /// Reset un statut spécifique dans les masters
        /// </summary>
        /// <param name="step"></param>
        public void Reset(ERallazoProcessStep step) {
            Reset(-1, step);
        }

        /// <summary>
        /// Reset un statut spécifique d'un ordre spécifique
        /// </summary>
        /// <param name="order"></param>
        /// <param name="step"></param>
        public void Reset(int order, ERallazoProcessStep step) {
            lock (s_lock) {
                if (!m_dicOrderStepStatus.ContainsKey(order)) {
                    return;
                }

                m_dicOrderStepStatus[order].Reset(step);
            }

            // Unlike the other Reset overloads, this one always notifies when the order exists,
            // since it has no notify flag.
            RallazoRunningContext.NotifyProcessStatusChanged();
        }


        /// <summary>
        /// Met à jour le statut
        /// </summary>
        /// <param name="step"></param>
        /// <param name="id"></param>
        /// <param name="imgNum"></param>
        /// <param name="status"></param>
        /// <param name="date"></param>
        /// <param name="resetSubStepFollower"></param>
        /// <param name="notify"></param>
        public void Update(ERallazoProcessStep step, BasketId id, int imgNum, ERallazoStatus status, DateTime date,
            bool resetSubStepFollower, bool notify) {
            Update(-1, step, id, imgNum, status, date, resetSubStepFollower, notify);
        }

        /// <summary>
        /// Met à jour le statut
        /// </summary>
        /// <param name="order"></param>
        /// <param name="step"></param>
        /// <param name="basket_id"></param>
        /// <param name="image_num"></param>
        /// <param name="status"></param>
        /// <param name="date"></param>
        /// <param name="reset_follower"></param>
        /// <param name="notify"></param>
        public void Update(int order, ERallazoProcessStep step, BasketId basket_id, int image_num, ERallazoStatus status,
            DateTime date, bool reset_follower, bool notify) {
            Update(order, step, step, basket_id, image_num, status, date, reset_follower, notify);
        }

        /// <summary>
        /// Met à jour le statut
        /// </summary>
        /// <param name="order"></param>
        /// <param name="step"></param>
        /// <param name="reset_step"></param>
        /// <param name="basket_id"></param>
        /// <param name="image_num"></param>
        /// <param name="status"></param>
        /// <param name="date"></param>
        /// <param name="reset_follower"></param>
        /// <param name="notify"></param>
        public void Update(int order, ERallazoProcessStep step, ERallazoProcessStep reset_step, BasketId basket_id, int image_num,
            ERallazoStatus status, DateTime date, bool reset_follower, bool notify) {
            lock (s_lock) {
                // If the target order does not exist, nothing is updated, even when order is -1
                // and the other orders would otherwise be reset.
                if (!m_dicOrderStepStatus.ContainsKey(order)) {
                    return;
                }

                // Each order's data depends on the masters. When the masters (-1) are updated,
                // every other order has reset_step reset so that it is processed again against the
                // new calibration. When a normal order is updated, the other orders are left
                // alone.
                foreach (var ord in m_dicOrderStepStatus.Keys) {
                    if (ord == order) {
                        m_dicOrderStepStatus[ord].Update(step, basket_id, image_num, status, date, reset_follower);
                    } else if (order == -1) {
                        // Si on est sur le master, il faut reset l'intégralité des statuts des ordres
                        m_dicOrderStepStatus[ord].Reset(reset_step);
                    }
                }
            }

            if (notify) {
                RallazoRunningContext.NotifyProcessStatusChanged();
            }
        }

        /// <summary>
        /// Retourne le statut le plus inférieur pour tous les ordres (incluant les masters)
        /// </summary>
        /// <returns></returns>
        public ERallazoStatus GetStatus() {
            lock (s_lock) {
                // The result starts at Complete and can only move down through Evolve, so an empty
                // manager reports Complete.
                var result = new RallazoStatus(ERallazoStatus.Complete);

                foreach (var key in m_dicOrderStepStatus.Keys) {
                    result.Evolve(GetStatus(key));
                    // Missing is the lowest status, so once it is reached no other order can
                    // change the result and the loop stops.
                    if (result.Value == ERallazoStatus.Missing) {
                        break;
                    }
                }

                return result.Value;
            }
        }

        /// <summary>
        /// Retourne le statut le plus inférieur from a given order
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public ERallazoStatus GetStatus(int orderId) {
            lock (s_lock) {
                if (!m_dicOrderStepStatus.ContainsKey(orderId)) {
                    // An unknown order reports Unknown rather than throwing.
                    return ERallazoStatus.Unknown;
                }

                return m_dicOrderStepStatus[orderId].GetStatus();
            }
        }

        /// <summary>
        /// Retourne le statut le plus inférieur from a given step in masters
        /// </summary>
        /// <param name="step"></param>
        /// <returns></returns>
        public ERallazoStatus GetStatus(ERallazoProcessStep step) {
            return GetStatus(-1, step);
        }

        /// <summary>
        /// Retourne le statut le plus inférieur from a given order and step
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="step"></param>
        /// <returns></returns>
        public ERallazoStatus GetStatus(int orderId, ERallazoProcessStep step) {
            lock (s_lock) {
                if (!m_dicOrderStepStatus.ContainsKey(orderId)) {
                    return ERallazoStatus.Unknown;
                }

                return m_dicOrderStepStatus[orderId].GetStatus(step);
            }
        }

        public bool XmlWrite(XmlNode p_node) {
            var result = true;

            try {
                // Find or create the main node
                var stepParamNode = RallazoXmlTools.FindNode(p_node, "OrderStatus", true);
                RallazoXmlTools.SetAttribute(stepParamNode, "Version", "1.0");

                // For each order status
                foreach (var order in m_dicOrderStepStatus.Keys) {
                    // Find or create the node
                    var stateNode = RallazoXmlTools.FindNode(stepParamNode, OrderIdentifier.Generate(order), true);
                    m_dicOrderStepStatus[order].XmlWrite(stateNode);
                }
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlWrite_Error, "Order status", e.Message));
                return false;
            }

            return result;
        }

        public bool XmlRead(XmlNode p_node) {
            try {
                // First in case it is an old save
                var stepStatusNode = RallazoXmlTools.FindNode(p_node, "StepStatus", false);
                if (stepStatusNode != null) {
                    ProcessStatus_Order pso;

                    // Get masters object
                    if (!m_dicOrderStepStatus.ContainsKey(-1)) {
                        pso = new ProcessStatus_Order();
                        m_dicOrderStepStatus.Add(-1, pso);
                    } else {
                        pso = m_dicOrderStepStatus[-1];
                    }

                    return pso.XmlRead(stepStatusNode);
                }

                var result = true;

                double version;
                // The Version attribute is read from p_node: ProcessStatusMgr.XmlRead comes here
                // only with a node whose Version is 1 to 3.
                RallazoXmlTools.ReadAttribute(p_node, "Version", out version);
                if (version >= 1.0) {
                    var orderStatusNode = RallazoXmlTools.FindNode(p_node, "OrderStatus", false);
                    // When Version is at least 1.0 but the OrderStatus node is missing,
                    // orderStatusNode is null and the access throws. The catch then logs the error
                    // and returns false.
                    foreach (XmlNode stateNode in orderStatusNode.ChildNodes) {
                        ProcessStatus_Order pso;
                        // GetIndex gives -1 for "Global" and for any name it cannot parse, so such
                        // nodes merge into the masters.
                        var order = OrderIdentifier.GetIndex(stateNode.Name);

                        // if not exist, create the object
                        if (!m_dicOrderStepStatus.ContainsKey(order)) {
                            pso = new ProcessStatus_Order();
                            m_dicOrderStepStatus.Add(order, pso);
                        } else {
                            pso = m_dicOrderStepStatus[order];
                        }

                        // One order that fails to read marks the result as false, but the
                        // remaining orders are still loaded.
                        if (!pso.XmlRead(stateNode)) {
                            result = false;
                        }
                    }
                }

                return result;
            } catch (Exception e) {
                RallazoLogger.LogError(string.Format(RallazoStrings.XmlRead_Error, "OrderStatus", e.Message));
                return false;
            }
        }


        private static object s_lock = new object();
    };
}
