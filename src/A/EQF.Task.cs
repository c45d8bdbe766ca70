/*
 * Commits a collection of DQF tasks by one of two routes. It first tries a BAE store found through
 * the device's volume. If that fails and SOK.Z is false, it tries the JAE libraries matched by
 * manufacturer, model and custom name. The store route maps each task's path to the task, asks
 * ZZD.I which paths are pending, and writes the per-path results back into each task's RC. The
 * library route applies every task to each library in turn and stops at the first library where
 * all tasks succeed.
 */
using System;
using System.Collections.Generic;

namespace A
{
    internal partial class EQF : ITK
    {
        private NYF device;

        /// <summary>
        /// Set the first time the IC/JC bracket in CommitThroughStore runs, so later calls on the
        /// same instance skip that bracket.
        /// </summary>
        private bool deviceReconnected;

        private ICollection<DQF> items;

        public EQF(NYF device, ICollection<DQF> items, ZALRELIN.Device.SyncCompletedHandler completed, object state)
            : base(completed, state)
        {
            this.device = device;
            this.items = items;
        }

        protected override bool I(object state)
        {
            bool flag = true;
            VPK.I(VZF.I(29478), UPK.AlwaysShow);
            // Starts at the item count. CommitThroughStore adds one to it once it finds a store.
            base.VF = this.items.Count;
            VPK.I(VZF.I(29531), UPK.AlwaysShow);
            flag = this.CommitThroughStore();
            // The fallback runs only when the store route returned false and SOK.Z is false. When
            // SOK.Z is true, a failed store commit is not retried.
            if (!flag && !SOK.Z)
            {
                VPK.I(VZF.I(29598), UPK.AlwaysShow);
                flag = this.CommitThroughLibrary();
            }
            flag = this.XF();
            return flag;
        }

        private bool CommitThroughStore()
        {
            bool flag = false;
            LVD volume = MEG.I(this.device.FC.DE);
            if (null != volume)
            {
                EVD node = volume.KBB.MB;
                // Only a DN_UNINSTALLED node skips the reconnect block. A null node still enters
                // it, and the node is read again afterwards. Only a node that is still null skips
                // the store commit.
                if (null == node || node.GC != ZALRELIN.Device.DeviceNodeStatus.DN_UNINSTALLED)
                {
                    // Runs at most once per instance, and only when SOK.Z is true and NEG.I
                    // returns non-null. IC(SVD.All) is paired with JC(true) in finally, so JC runs
                    // even if a request throws.
                    if (!this.deviceReconnected && SOK.Z)
                    {
                        VVD driver = NEG.I(this.device.FC);
                        if (null != driver)
                        {
                            this.deviceReconnected = true;
                            ((RVD)this.device.FC).IC(SVD.All);
                            try
                            {
                                AGK item = this.device.FC.WB(AWD.Device_DisplayType, MWD.Default, null, WZF.I);
                                if (base.UE(item))
                                {
                                    // Sent only after UE accepts the first request. base.VE waits
                                    // for it up to 20000 ms (20 s), and then the node is read from
                                    // the volume again.
                                    AGK request = this.device.FC.VB(BWD.Value_AppleData, System.IntPtr.Zero, MWD.Default, null, WZF.I);
                                    int timeout = 20000;
                                    bool waited = base.VE(request, timeout);
                                    node = volume.KBB.MB;
                                }
                            }
                            finally
                            {
                                ((RVD)this.device.FC).JC(true);
                            }
                        }
                    }
                }
                if (null != node)
                {
                    BAE store = ZZD.I(node.EB, ((SUD)volume).XX);
                    if (null != store)
                    {
                        base.VF = base.VF + 1;
                        // Keys are paths and values the DQF tasks. Each task's key is its KB, with
                        // VZF.I(29665) appended when ZQI.Z holds for MB. Items with LEB set and a
                        // non-empty MEB add MEB as a second key. Assigning through the indexer
                        // means a later task with the same path replaces an earlier one instead of
                        // throwing.
                        Dictionary<string, object> tasksByPath = new Dictionary<string, object>();
                        foreach (DQF task in this.items)
                        {
                            BWF item = task.Item;
                            string text = item.KB;
                            if (ZQI.Z(item.MB))
                            {
                                text = System.IO.Path.Combine(item.KB, VZF.I(29665));
                            }
                            tasksByPath[text] = task;
                            if (item.LEB)
                            {
                                if (!string.IsNullOrEmpty(item.MEB))
                                {
                                    tasksByPath[item.MEB] = task;
                                }
                            }
                            base.ZF();
                        }
                        // An empty pending map makes the method return false without the second
                        // ZZD.I call.
                        Dictionary<string, string> pending = ZZD.I(store, tasksByPath);
                        if (pending.Count > 0)
                        {
                            IList<int> list = null;
                            flag = ZZD.I(store, pending.Keys, ref list);
                            if (flag)
                            {
                                // Results in list are matched to pending.Values by position, so
                                // they are applied only when both counts are equal. For example,
                                // values [a, b] with list [0, 5] give a's task RC 0 and b's task
                                // RC 5. On a count mismatch nothing is written back, and flag
                                // keeps ZZD.I's result.
                                if (list.Count == pending.Count)
                                {
                                    int num = 0;
                                    foreach (string path in pending.Values)
                                    {
                                        object value;
                                        if (tasksByPath.TryGetValue(path, out value))
                                        {
                                            DQF task = (DQF)value;
                                            ((KTK)task).RC = list[num];
                                            // An RC of 0 leads to ZE(true) only when FB on the
                                            // connection does not find the task's LB path.
                                            if (0 == ((KTK)task).RC)
                                            {
                                                if (!this.device.VC.I.FB(task.Item.LB))
                                                {
                                                    ((KTK)task).ZE(0 == ((KTK)task).RC);
                                                }
                                            }
                                        }
                                        // num advances for every pending value, including those
                                        // with no task in tasksByPath, so indexes stay aligned
                                        // with list.
                                        num++;
                                    }
                                }
                            }
                        }
                        else
                        {
                            flag = false;
                        }
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Candidate libraries come from HAE.I, using a path joined from Manufacturer, VZF.I(439)
        /// and WEB, plus the custom name and the node's RB. With no volume, node or libraries, the
        /// method returns false.
        /// </summary>
        private bool CommitThroughLibrary()
        {
            bool flag = false;
            EYF info = this.device.SC;
            string text = info.CustomName;
            GNB volume = KEG.I(this.device.FC.DE);
            if (null != volume)
            {
                EVD node = volume.KBB.MB;
                if (null != node)
                {
                    string model = System.IO.Path.Combine(info.Manufacturer, VZF.I(439), info.WEB);
                    JAE[] libraries = HAE.I(model, text, node.RB);
                    if (null != libraries)
                    {
                        if (libraries.Length > 0)
                        {
                            for (int i = 0; i < libraries.Length; i++)
                            {
                                JAE library = libraries[i];
                                flag = true;
                                using (IEnumerator<DQF> enumerator = this.items.GetEnumerator())
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        DQF task = enumerator.Current;
                                        // &= still calls Apply on every task after one fails, so
                                        // each task's WF is set for this library. The loop stops
                                        // at the first library where every Apply returned true,
                                        // otherwise flag ends as the last library's result. With
                                        // no items, the first library counts as success.
                                        flag &= task.Apply(library);
                                        base.ZF();
                                    }
                                }
                                if (flag)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return flag;
        }
    }
}
