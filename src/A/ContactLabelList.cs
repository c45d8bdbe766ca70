/*
 * Keeps an in-memory table of labels that is seeded in the constructor and searched by linear
 * scans in list order, so the first matching entry wins. Entries are found either by id together
 * with an exact category, or by case-insensitive name with category and origin tested as bit
 * masks. The NHB overloads that take a name append a new entry with id 0 when the name is missing,
 * so lookups through them can grow the list.
 */
using System.Collections.Generic;
using TPF;

namespace A
{
    internal class ContactLabelList : List<IZH>, HZH
    {
        /// <summary>
        /// Seeds the fixed entries. The same id recurs under several categories (id 1 appears under
        /// bj, bl, bp, bo and bq), so an id is only unique together with its category; within each
        /// seeded category the ids are distinct. Keep the order, because every search returns the
        /// first hit.
        /// </summary>
        public ContactLabelList()
        {
            this.I(1, VZF.I(10382), BJN.I(VZF.I(10391), VZF.I(10382)), KZH.bj);
            this.I(3, VZF.I(10408), BJN.I(VZF.I(10421), VZF.I(10408)), KZH.bj);
            this.I(2, VZF.I(10442), BJN.I(VZF.I(10451), VZF.I(10442)), KZH.bj);
            this.I(6, VZF.I(10468), BJN.I(VZF.I(10485), VZF.I(10468)), KZH.bj);
            this.I(5, VZF.I(10508), BJN.I(VZF.I(10525), VZF.I(10508)), KZH.bj);
            this.I(7, VZF.I(10548), BJN.I(VZF.I(10567), VZF.I(10548)), KZH.bj);
            this.I(8, VZF.I(10592), BJN.I(VZF.I(10603), VZF.I(10592)), KZH.bj);
            this.I(0, VZF.I(10622), BJN.I(VZF.I(10633), VZF.I(10622)), KZH.bj);
            this.I(4, VZF.I(10652), BJN.I(VZF.I(10661), VZF.I(10652)), KZH.bj);
            this.I(12, VZF.I(10678), BJN.I(VZF.I(10691), VZF.I(10678)), KZH.bj, JZH.bn);
            this.I(14, VZF.I(10712), BJN.I(VZF.I(10723), VZF.I(10712)), KZH.bj, JZH.bn);
            this.I(13, VZF.I(10742), BJN.I(VZF.I(10771), VZF.I(10742)), KZH.bj, JZH.bn);
            this.I(1, VZF.I(10382), BJN.I(VZF.I(10391), VZF.I(10382)), KZH.bl);
            this.I(2, VZF.I(10442), BJN.I(VZF.I(10451), VZF.I(10442)), KZH.bl);
            this.I(0, VZF.I(10622), BJN.I(VZF.I(10633), VZF.I(10622)), KZH.bl);
            this.I(13, VZF.I(10742), BJN.I(VZF.I(10771), VZF.I(10742)), KZH.bl, JZH.bn);
            this.I(1, VZF.I(10382), BJN.I(VZF.I(10391), VZF.I(10382)), KZH.bp);
            this.I(2, VZF.I(10442), BJN.I(VZF.I(10451), VZF.I(10442)), KZH.bp);
            this.I(9, VZF.I(10808), BJN.I(VZF.I(10827), VZF.I(10808)), KZH.bp);
            this.I(0, VZF.I(10622), BJN.I(VZF.I(10633), VZF.I(10622)), KZH.bp);
            this.I(13, VZF.I(10742), BJN.I(VZF.I(10771), VZF.I(10742)), KZH.bp, JZH.bn);
            this.I(10, VZF.I(10852), BJN.I(VZF.I(10875), VZF.I(10852)), KZH.br);
            this.I(11, VZF.I(10906), BJN.I(VZF.I(10923), VZF.I(10906)), KZH.br);
            this.I(0, VZF.I(10622), BJN.I(VZF.I(10633), VZF.I(10622)), KZH.br);
            this.I(13, VZF.I(10742), BJN.I(VZF.I(10771), VZF.I(10742)), KZH.br, JZH.bn);
            this.I(1, VZF.I(10382), BJN.I(VZF.I(10391), VZF.I(10382)), KZH.bo);
            this.I(2, VZF.I(10442), BJN.I(VZF.I(10451), VZF.I(10442)), KZH.bo);
            this.I(0, VZF.I(10622), BJN.I(VZF.I(10633), VZF.I(10622)), KZH.bo);
            this.I(13, VZF.I(10742), BJN.I(VZF.I(10771), VZF.I(10742)), KZH.bo, JZH.bn);
            this.I(1, VZF.I(10382), BJN.I(VZF.I(10391), VZF.I(10382)), KZH.bq);
            this.I(2, VZF.I(10442), BJN.I(VZF.I(10451), VZF.I(10442)), KZH.bq);
            this.I(0, VZF.I(10622), BJN.I(VZF.I(10633), VZF.I(10622)), KZH.bq);
            this.I(13, VZF.I(10742), BJN.I(VZF.I(10771), VZF.I(10742)), KZH.bq);
            this.I(25, VZF.I(10948), BJN.I(VZF.I(10953), VZF.I(10948)), KZH.bq);
            this.I(15, VZF.I(10966), BJN.I(VZF.I(10973), VZF.I(10966)), KZH.bq);
            this.I(16, VZF.I(10988), BJN.I(VZF.I(10995), VZF.I(11010)), KZH.bq);
            this.I(17, VZF.I(11037), BJN.I(VZF.I(11048), VZF.I(11067)), KZH.bq);
            this.I(18, VZF.I(11098), BJN.I(VZF.I(11105), VZF.I(11098)), KZH.bq);
            this.I(19, VZF.I(11120), BJN.I(VZF.I(11133), VZF.I(11120)), KZH.bq);
            this.I(20, VZF.I(11154), BJN.I(VZF.I(11159), VZF.I(11154)), KZH.bq);
            this.I(22, VZF.I(11172), BJN.I(VZF.I(11195), VZF.I(11172)), KZH.bq);
            this.I(23, VZF.I(11224), BJN.I(VZF.I(11261), VZF.I(11224)), KZH.bq);
            this.I(21, VZF.I(11286), BJN.I(VZF.I(11297), VZF.I(11286)), KZH.bq);
            this.I(24, VZF.I(11316), BJN.I(VZF.I(11335), VZF.I(11316)), KZH.bq);
            this.I(25, VZF.I(10948), BJN.I(VZF.I(10953), VZF.I(10948)), KZH.bs);
            this.I(15, VZF.I(10966), BJN.I(VZF.I(10973), VZF.I(10966)), KZH.bs);
            this.I(16, VZF.I(10988), BJN.I(VZF.I(10995), VZF.I(11010)), KZH.bs);
            this.I(17, VZF.I(11037), BJN.I(VZF.I(11048), VZF.I(11067)), KZH.bs);
            this.I(18, VZF.I(11098), BJN.I(VZF.I(11105), VZF.I(11098)), KZH.bs);
            this.I(19, VZF.I(11120), BJN.I(VZF.I(11133), VZF.I(11120)), KZH.bs);
            this.I(20, VZF.I(11154), BJN.I(VZF.I(11159), VZF.I(11154)), KZH.bs);
            this.I(22, VZF.I(11172), BJN.I(VZF.I(11195), VZF.I(11172)), KZH.bs);
            this.I(23, VZF.I(11224), BJN.I(VZF.I(11261), VZF.I(11224)), KZH.bs);
            this.I(21, VZF.I(11286), BJN.I(VZF.I(11297), VZF.I(11286)), KZH.bs);
            this.I(24, VZF.I(11316), BJN.I(VZF.I(11335), VZF.I(11316)), KZH.bs);
            this.I(2, VZF.I(10442), BJN.I(VZF.I(10451), VZF.I(10442)), KZH.by);
            this.I(31, VZF.I(11352), BJN.I(VZF.I(11365), VZF.I(11352)), KZH.bu);
            this.I(32, VZF.I(11386), BJN.I(VZF.I(11399), VZF.I(11386)), KZH.bu);
            this.I(33, VZF.I(11420), BJN.I(VZF.I(11433), VZF.I(11420)), KZH.bu);
            this.I(36, VZF.I(11454), BJN.I(VZF.I(11465), VZF.I(11454)), KZH.bu);
            this.I(34, VZF.I(11484), BJN.I(VZF.I(11499), VZF.I(11484)), KZH.bu);
            this.I(35, VZF.I(11522), BJN.I(VZF.I(11535), VZF.I(11522)), KZH.bu);
            this.I(37, VZF.I(11556), BJN.I(VZF.I(11569), VZF.I(11556)), KZH.bu);
            this.I(38, VZF.I(11590), BJN.I(VZF.I(11603), VZF.I(11590)), KZH.bu);
            this.I(39, VZF.I(11624), BJN.I(VZF.I(11639), VZF.I(11624)), KZH.bu);
            this.I(40, VZF.I(11662), BJN.I(VZF.I(11681), VZF.I(11662)), KZH.bu);
            this.I(41, VZF.I(11708), BJN.I(VZF.I(11723), VZF.I(11708)), KZH.bu);
            this.I(26, VZF.I(11746), BJN.I(VZF.I(11765), VZF.I(11792)), KZH.bu);
            this.I(27, VZF.I(11813), BJN.I(VZF.I(11828), VZF.I(11813)), KZH.bu);
            // Id 23 also appears under bq and bs with a different name argument; id lookups
            // compare the category too, so OD(23, KZH.bu) returns this entry rather than the
            // earlier ones.
            this.I(23, VZF.I(11851), BJN.I(VZF.I(11261), VZF.I(11851)), KZH.bu);
            this.I(28, VZF.I(11868), BJN.I(VZF.I(11881), VZF.I(11868)), KZH.bu);
            this.I(29, VZF.I(11902), BJN.I(VZF.I(11919), VZF.I(11902)), KZH.bu);
            this.I(30, VZF.I(11944), BJN.I(VZF.I(11959), VZF.I(11944)), KZH.bu);
        }

        /// <summary>
        /// Appends at the end without checking for duplicates, so a repeated key is found only
        /// after the earlier entries.
        /// </summary>
        public ContactLabel I(int id, string name, string displayName, KZH category, JZH origin)
        {
            var label = new ContactLabel(id, name, displayName, category, origin);
            Add(label);
            return label;
        }

        /// <summary>
        /// Interface form that forwards to the public overload and returns the entry typed as IZH.
        /// </summary>
        IZH HZH.I(int id, string name, string displayName, KZH category, JZH origin)
        {
            return this.I(id, name, displayName, category, origin);
        }

        /// <summary>
        /// Entries given without an origin are stored with JZH.bo.
        /// </summary>
        public ContactLabel I(int id, string name, string displayName, KZH category)
        {
            return this.I(id, name, displayName, category, JZH.bo);
        }

        /// <summary>
        /// Returns the first entry whose category shares a bit with category, whose origin shares a
        /// bit with origin, and whose name equals name ignoring case. Returns null when nothing
        /// matches, including on an empty list.
        /// </summary>
        public IZH OD(string name, KZH category, JZH origin)
        {
            using (var enumerator = GetEnumerator())
            {
                IZH label;
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    if ((label.BJ & category) == (KZH)0) continue;
                    if ((label.VI & origin) != (JZH)0 && string.Compare(name, label.AJ, true) == 0) return label;
                }
            }
            return null;
        }

        public IZH NHB(string name)
        {
            return NHB(name, KZH.cq);
        }

        /// <summary>
        /// Null, empty or integer text such as "42" returns null and adds nothing. Any other name
        /// is looked up, or created, under KZH.cq with origin JZH.bn.
        /// </summary>
        public IZH NHB(string name, KZH category)
        {
            var number = 0;
            // TryParse leaves number at 0 when it fails, so any name that reaches the block below
            // gets id 0.
            if (!string.IsNullOrEmpty(name) && !int.TryParse(name, out number))
            {
                var label = OD(name, KZH.cq, JZH.bn);
                if (label == null)
                {
                    // Example: "abc" not yet present is added with id 0, name and display "abc",
                    // KZH.cq and JZH.bn; a later call with "ABC" then finds it through the
                    // case-insensitive compare.
                    label = this.I(number, name, name, KZH.cq, JZH.bn);
                }

                return label;
            }

            return null;
        }

        /// <summary>
        /// Same find-or-create flow keyed on source.label, but numeric text is not rejected, so a
        /// label of "42" is stored as a name with id 0.
        /// </summary>
        public IZH NHB(OPF source, KZH category)
        {
            var number = 0;
            if (!string.IsNullOrEmpty(source.label))
            {
                var label = OD(source.label, KZH.cq, JZH.bn);
                if (label == null)
                {
                    label = this.I(number, source.label, source.label, KZH.cq, JZH.bn);
                }

                return label;
            }

            return null;
        }

        /// <summary>
        /// The category is compared with == rather than as a mask, so a combined flag value matches
        /// only entries stored with exactly that value. Returns the first hit or null.
        /// </summary>
        public IZH OD(int id, KZH category)
        {
            using (var enumerator = GetEnumerator())
            {
                IZH label;
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    if (label.TB != id) continue;

                    if (label.BJ == category) return label;
                }
            }

            return null;
        }

        /// <summary>
        /// Routes by text form: "7" goes to the id lookup with the given category, while "abc" goes
        /// to the name lookup under KZH.cq and JZH.bn.
        /// </summary>
        public IZH OD(string name, KZH category)
        {
            if (int.TryParse(name, out var number))
            {
                return OD(number, category);
            }

            return OD(name, KZH.cq, JZH.bn);
        }

        /// <summary>
        /// Returns the display text of the first entry with this id and exactly this category, or
        /// string.Empty rather than null when none matches.
        /// </summary>
        public string NHB(int id, KZH category)
        {
            using (var enumerator = GetEnumerator())
            {
                IZH label;
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    if (label.TB == id && label.BJ == category) return label.BE;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects, in list order, every entry whose category shares a bit with the mask; a zero
        /// mask gives an empty array. ToArray returns a new array, so changing the result leaves
        /// the list untouched.
        /// </summary>
        public IZH[] YI(KZH category)
        {
            var list = new List<IZH>();
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var label = enumerator.Current;
                    if ((label.BJ & category) != (KZH)0) list.Add(label);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Passes straight to the List indexer, which throws ArgumentOutOfRangeException outside 0
        /// to Count-1.
        /// </summary>
        IZH HZH.this[int index] => base[index];
    }
}
