/*
 * Holds the files of one FJF app. VF appends a JJF for a device path with an empty local path, so
 * the file works out its local location on first use. OD returns the first file whose LB equals
 * the path by ordinal comparison, or null.
 */
namespace A {
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class HJF : DataItemList<JJF, WVH>, VVH, System.Collections.ICollection, System.Collections.IEnumerable, HWH, System.Collections.Generic.IEnumerable<WVH> {
        private FJF app;
        public HJF(FJF app) {
            this.app = app;
        }

        public WVH VF(string path) {
            JJF file = new JJF(app, path, string.Empty);
            Add(file);
            return file;
        }

        public WVH OD(string path) {
            foreach (WVH file in (IEnumerable<WVH>)this) {
                if (string.Equals(((JXH) file).LB, path)) {
                    return file;
                }
            }
            return null;
        }

        bool VVH.QN(WVH file) { return base.Contains(file); }

        void VVH.Clear() {
            base.Clear();
        }

        bool VVH.RN(WVH file) {
            return base.Remove(file);
        }

        void VVH.RemoveAt(int index) {
            base.RemoveAt(index);
        }

        WVH VVH.this[int index] { get { return base[index]; } }
    }
}
