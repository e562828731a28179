/*
 * Converts the data of an OldProcessStatusMgr into a ProcessStatusMgr with the Alpy600 layout. It
 * takes the order stored under key -1 and detects whether the old baskets are numbered 0 or 1.
 * Each old status and time is written under the 1-numbered basket ids. Most steps copy entry 0 of
 * each basket, while preprocess, geometry and extraction copy one status per image after the image
 * entries are created. Any exception, such as a missing step, basket or image key, makes the
 * method return false, and updates applied before it stay in new_mgr.
 */
using MilaVio.Observation.Basket;
using MilaVio.Observation.Process.Common;
using MilaVio.Observation.Process.Status.Old;
using System;
using System.Linq;

namespace MilaVio.Observation.Process.Status
{
    class ProcessStatusMgrConverter
    {
        public static bool Alpy(OldProcessStatusMgr old_manager, ProcessStatusMgr new_mgr, ERallazoProcessType process_type)
        {
            try
            {
                ProcessStatus_Order order = old_manager[-1];
                ProcessStatus_Step step = order[ERallazoProcessStep.master];

                BasketId basket_id_offset = BasketId.Offset1;
                BasketId basket_id_dark = BasketId.Dark1;
                BasketId basket_id_flat = BasketId.Flat1;
                BasketId basket_id_obj = BasketId.Object1;
                BasketId basket_id_calib = BasketId.Calibration1;

                // An Offset0 basket in the old master step switches all five old ids to the
                // 0-numbered set together; the targets in new_mgr stay the 1-numbered ids.
                if (step.ContainsKey(BasketId.Offset0))
                {
                    basket_id_offset = BasketId.Offset0;
                    basket_id_dark = BasketId.Dark0;
                    basket_id_flat = BasketId.Flat0;
                    basket_id_obj = BasketId.Object0;
                    basket_id_calib = BasketId.Calibration0;
                }

                // Each master basket takes its status and time from entry 0.
                new_mgr.Update(ERallazoProcessStep.master, BasketId.Offset1, step[basket_id_offset][0].STATUS.Value, step[basket_id_offset][0].LAST_UPDATE, false);
                new_mgr.Update(ERallazoProcessStep.master, BasketId.Dark1, step[basket_id_dark][0].STATUS.Value, step[basket_id_dark][0].LAST_UPDATE, false);
                new_mgr.Update(ERallazoProcessStep.master, BasketId.Flat1, step[basket_id_flat][0].STATUS.Value, step[basket_id_flat][0].LAST_UPDATE, false);

                step = order[ERallazoProcessStep.preprocess];

                ProcessStatus_Basket obj_basket = step[basket_id_obj];

                var step_steps = new ERallazoProcessStep[] { ERallazoProcessStep.preprocess, ERallazoProcessStep.geometry, ERallazoProcessStep.extraction };

                // new_mgr must already hold these steps with Object1 and Calibration1 nodes;
                // otherwise Get returns null and the lookup throws, which ends in false. The image
                // counts for all three steps come from the old preprocess baskets.
                foreach (var step_step in step_steps)
                {
                    ((ProcessStatusNode)new_mgr.Get(step_step).Children[BasketId.Object1]).FillBasketWithImages(step[basket_id_obj].Count);
                    ((ProcessStatusNode)new_mgr.Get(step_step).Children[BasketId.Calibration1]).FillBasketWithImages(step[basket_id_calib].Count);
                }

                // Old image keys are one lower than new image numbers: old key 0 is written as
                // image 1. Every step is read at the same key, so a key present in preprocess but
                // missing in geometry or extraction throws.
                foreach (var image_idx in obj_basket.Keys)
                {
                    foreach (var step_step in step_steps)
                    {
                        new_mgr.Update(step_step, BasketId.Object1, image_idx + 1, order[step_step][basket_id_obj][image_idx].STATUS.Value, order[step_step][basket_id_obj][image_idx].LAST_UPDATE, false);
                    }
                }

                // step is still the preprocess step, so the calibration image keys also come from
                // preprocess.
                obj_basket = step[basket_id_calib];

                foreach (var image_idx in obj_basket.Keys)
                {
                    foreach (var step_step in step_steps)
                    {
                        new_mgr.Update(step_step, BasketId.Calibration1, image_idx + 1, order[step_step][basket_id_calib][image_idx].STATUS.Value, order[step_step][basket_id_calib][image_idx].LAST_UPDATE, false);
                    }
                }


                step = order[ERallazoProcessStep.stack];

                new_mgr.Update(ERallazoProcessStep.stack, BasketId.Object1, step[basket_id_obj][0].STATUS.Value, step[basket_id_obj][0].LAST_UPDATE, false);
                new_mgr.Update(ERallazoProcessStep.stack, BasketId.Calibration1, step[basket_id_calib][0].STATUS.Value, step[basket_id_calib][0].LAST_UPDATE, false);

                // calibX and calibIR are copied for the object basket only.
                step = order[ERallazoProcessStep.calibX];

                new_mgr.Update(ERallazoProcessStep.calibX, BasketId.Object1, step[basket_id_obj][0].STATUS.Value, step[basket_id_obj][0].LAST_UPDATE, false);

                step = order[ERallazoProcessStep.calibIR];

                new_mgr.Update(ERallazoProcessStep.calibIR, BasketId.Object1, step[basket_id_obj][0].STATUS.Value, step[basket_id_obj][0].LAST_UPDATE, false);

                // Without an old Scale step, Scale is marked Complete with Crop's time when Crop
                // is Complete, and is otherwise left as it is.
                if (order.Keys.Contains(ERallazoProcessStep.Scale))
                {
                    step = order[ERallazoProcessStep.Scale];
                    new_mgr.Update(ERallazoProcessStep.Scale, BasketId.Object1, step[basket_id_obj][0].STATUS.Value, step[basket_id_obj][0].LAST_UPDATE, false);
                }
                else if (order[ERallazoProcessStep.Crop][basket_id_obj][0].STATUS.Value == Observation.Common.ERallazoStatus.Complete)
                    new_mgr.Update(ERallazoProcessStep.Scale, BasketId.Object1, Observation.Common.ERallazoStatus.Complete, order[ERallazoProcessStep.Crop][basket_id_obj][0].LAST_UPDATE, false);

                step = order[ERallazoProcessStep.Crop];
                new_mgr.Update(ERallazoProcessStep.Crop, BasketId.Object1, step[basket_id_obj][0].STATUS.Value, step[basket_id_obj][0].LAST_UPDATE, false);


                // Final is optional in old data and is skipped when absent.
                if (order.Keys.Contains(ERallazoProcessStep.Final))
                {
                    step = order[ERallazoProcessStep.Final];
                    new_mgr.Update(ERallazoProcessStep.Final, BasketId.Object1, step[basket_id_obj][0].STATUS.Value, step[basket_id_obj][0].LAST_UPDATE, false);
                }

                return true;
            }
            catch
            {
                return false;
            }



        }
    }
}
