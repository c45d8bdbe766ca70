/*
 * Scanner used by the app refresh to decide which device files count as app files. It passes an
 * empty include map and a one-entry path mapping to RNF, and fills the known set from the twelve
 * names in al. A file is accepted when its extension has media type 4 or 2 or is in that set.
 */
namespace A {
    using System.Collections.Generic;
    using ZALRELIN.Device;

    internal class PJF : RNF {

        private static Dictionary<string, string> includes;
        private static Dictionary<string, string> mappings;

        private const string AppDomainPrefix = "AppDomain-";
        internal static string[] al;

        private XYE connection;
        private Dictionary<string, int> known = new Dictionary<string, int>();
        /// <summary>
        /// The static constructor runs before the first instance is created, so includes and
        /// mappings are filled when passed to the base constructor.
        /// </summary>
        public PJF(XYE connection)
                : base((IDictionary<string, string>)PJF.includes,
                    (IDictionary<string, string>)PJF.mappings,
                    RNF.QNF.I) {
            this.connection = connection;
            string name;
            string[] names = al;
            int index = 0;
            while (index < (int)CAG.I(names)) {
                name = names[index];
                // known serves as a set, and assigning by index keeps duplicate names in al from
                // throwing.
                this.known[name] = 1;
                index = index + 1;
            }
        }

        public override void VB(XZE item) {
            base.VB(item);
            // For accepted items GB is rebuilt by helper.I from three parts: VZF.I(85), the first
            // two characters of EB, and the result of helper.HB.
            item.EB = VF(item.FB);
            if (item.EB) {
                RJL helper = ((PJL)iz).QE;
                string value = helper.DB(item.GB);
                string[] parts = XZF.I(3);
                parts[0] = VZF.I(85);
                parts[1] = item.EB.Substring(0, 2);
                parts[2] = helper.HB(item.EB, value);
                item.GB = helper.I(parts);
            }
        }

        public override bool WB(string parent, string name, string path, NJL kind) {
            bool result = base.WB(parent, name, path, kind);
            // Only files the base rejected get a second chance, and only under a parent that
            // starts with VZF.I(110).
            if (!result && kind == NJL.File) {
                if (string.IsNullOrEmpty(parent) == false) {
                    if (parent.StartsWith(VZF.I(110))) {
                        result = VF(name);
                    }
                }
            }
            return result;
        }

        static  PJF() {
            PJF.includes = new Dictionary<string, string>();
            PJF.mappings = new Dictionary<string, string>(){{VZF.I(4), VZF.I(85)}};
            string[] names = XZF.I(12);
            names[0] = VZF.I(287);
            names[1] = VZF.I(294);
            names[2] = VZF.I(301);
            names[3] = VZF.I(308);
            names[4] = VZF.I(317);
            names[5] = VZF.I(324);
            names[6] = VZF.I(333);
            names[7] = VZF.I(340);
            names[8] = VZF.I(349);
            names[9] = VZF.I(364);
            names[10] = VZF.I(375);
            names[11] = VZF.I(382);
            al = names;
        }

        private bool VF(string name) {
            bool result = false;
            string extension = CVK.Z(RPK.CB(name));
            if (string.IsNullOrEmpty(extension) == false) {
                ZALRELIN.Device.MediaType type = GQK.BB(extension);
                switch (type) {
                    case (ZALRELIN.Device.MediaType)4:
                    case (ZALRELIN.Device.MediaType)2:
                        result = true;
                        break;
                    default:
                        // The lookup uses the dictionary's default case-sensitive comparer, so a
                        // match depends on CVK.Z giving the same form as the names in al; an empty
                        // extension is never accepted.
                        result = this.known.ContainsKey(extension);
                        break;
                }
            }
            return result;
        }
    }
}
