/*
 * Builds a fixed, in-memory catalogue of label types and answers lookups against it. Each entry
 * pairs a numeric id with an internal name, a localized display name, one or more platform flags
 * and a kind (standard or custom). The constructor fills the list once, repeating the same id
 * under several platforms, so most lookups need both an id or name and a platform mask to pick one
 * entry. GetOrAdd extends the catalogue at run time with custom labels created from free text, and
 * every search returns the first match in insertion order.
 */
using System.Collections.Generic;

namespace IOSDevice
{
    /// <summary>
    /// Derives from List&lt;ILabelType&gt;, so ordinary list methods such as Add(ILabelType),
    /// Remove and Clear stay reachable. Insertion order therefore decides which entry a lookup
    /// returns when several match.
    /// </summary>
    internal class LabelTypeList : List<ILabelType>, ILabelTypeList
    {
        /// <summary>
        /// Seeds the catalogue grouped by platform. Each call passes the id, a pooled name, and a
        /// display name localized from a pooled key with the pooled name as its second argument.
        /// </summary>
        public LabelTypeList()
        {
            Add(1, StringPool.Get(7643), Localizer.GetString(StringPool.Get(7652), StringPool.Get(7643))
                , LabelPlatform.Primary);

            Add(3, StringPool.Get(7669), Localizer.GetString(StringPool.Get(7682), StringPool.Get(7669))
                , LabelPlatform.Primary);

            Add(2, StringPool.Get(7703), Localizer.GetString(StringPool.Get(7712), StringPool.Get(7703))
                , LabelPlatform.Primary);

            Add(6, StringPool.Get(7729), Localizer.GetString(StringPool.Get(7746), StringPool.Get(7729))
                , LabelPlatform.Primary);

            Add(5, StringPool.Get(7769), Localizer.GetString(StringPool.Get(7786), StringPool.Get(7769))
                , LabelPlatform.Primary);

            Add(7, StringPool.Get(7809), Localizer.GetString(StringPool.Get(7828), StringPool.Get(7809))
                , LabelPlatform.Primary);

            Add(8, StringPool.Get(7853), Localizer.GetString(StringPool.Get(7864), StringPool.Get(7853))
                , LabelPlatform.Primary);

            Add(0, StringPool.Get(7883), Localizer.GetString(StringPool.Get(7894), StringPool.Get(7883))
                , LabelPlatform.Primary);

            Add(4, StringPool.Get(7913), Localizer.GetString(StringPool.Get(7922), StringPool.Get(7913))
                , LabelPlatform.Primary);

            // These three Primary entries carry LabelKind.Custom, so the name-based custom
            // searches in GetOrAdd can match them as well as run-time additions.
            Add(12, StringPool.Get(7939), Localizer.GetString(StringPool.Get(7952), StringPool.Get(7939))
                , LabelPlatform.Primary, LabelKind.Custom);

            Add(14, StringPool.Get(7973), Localizer.GetString(StringPool.Get(7984), StringPool.Get(7973))
                , LabelPlatform.Primary, LabelKind.Custom);

            Add(13, StringPool.Get(8003), Localizer.GetString(StringPool.Get(8032), StringPool.Get(8003))
                , LabelPlatform.Primary, LabelKind.Custom);

            // The Secondary group reuses ids and names from the Primary group. Lookups that
            // compare platform by equality return the entry for the exact platform asked for.
            Add(1, StringPool.Get(7643), Localizer.GetString(StringPool.Get(7652), StringPool.Get(7643))
                , LabelPlatform.Secondary);

            Add(2, StringPool.Get(7703), Localizer.GetString(StringPool.Get(7712), StringPool.Get(7703))
                , LabelPlatform.Secondary);

            Add(0, StringPool.Get(7883), Localizer.GetString(StringPool.Get(7894), StringPool.Get(7883))
                , LabelPlatform.Secondary);

            Add(13, StringPool.Get(8003), Localizer.GetString(StringPool.Get(8032), StringPool.Get(8003))
                , LabelPlatform.Secondary, LabelKind.Custom);

            // The Legacy group adds id 9, which appears under no other platform in this list.
            Add(1, StringPool.Get(7643), Localizer.GetString(StringPool.Get(7652), StringPool.Get(7643))
                , LabelPlatform.Legacy);

            Add(2, StringPool.Get(7703), Localizer.GetString(StringPool.Get(7712), StringPool.Get(7703))
                , LabelPlatform.Legacy);

            Add(9, StringPool.Get(8069), Localizer.GetString(StringPool.Get(8088), StringPool.Get(8069))
                , LabelPlatform.Legacy);

            Add(0, StringPool.Get(7883), Localizer.GetString(StringPool.Get(7894), StringPool.Get(7883))
                , LabelPlatform.Legacy);

            Add(13, StringPool.Get(8003), Localizer.GetString(StringPool.Get(8032), StringPool.Get(8003))
                , LabelPlatform.Legacy, LabelKind.Custom);

            // Ids 10 and 11 appear only in the Regional group.
            Add(10, StringPool.Get(8113), Localizer.GetString(StringPool.Get(8136), StringPool.Get(8113))
                , LabelPlatform.Regional);

            Add(11, StringPool.Get(8167), Localizer.GetString(StringPool.Get(8184), StringPool.Get(8167))
                , LabelPlatform.Regional);

            Add(0, StringPool.Get(7883), Localizer.GetString(StringPool.Get(7894), StringPool.Get(7883))
                , LabelPlatform.Regional);

            Add(13, StringPool.Get(8003), Localizer.GetString(StringPool.Get(8032), StringPool.Get(8003))
                , LabelPlatform.Regional, LabelKind.Custom);

            Add(1, StringPool.Get(7643), Localizer.GetString(StringPool.Get(7652), StringPool.Get(7643))
                , LabelPlatform.Compact);

            Add(2, StringPool.Get(7703), Localizer.GetString(StringPool.Get(7712), StringPool.Get(7703))
                , LabelPlatform.Compact);

            Add(0, StringPool.Get(7883), Localizer.GetString(StringPool.Get(7894), StringPool.Get(7883))
                , LabelPlatform.Compact);

            Add(13, StringPool.Get(8003), Localizer.GetString(StringPool.Get(8032), StringPool.Get(8003))
                , LabelPlatform.Compact, LabelKind.Custom);

            Add(1, StringPool.Get(7643), Localizer.GetString(StringPool.Get(7652), StringPool.Get(7643))
                , LabelPlatform.Extended);

            Add(2, StringPool.Get(7703), Localizer.GetString(StringPool.Get(7712), StringPool.Get(7703))
                , LabelPlatform.Extended);

            Add(0, StringPool.Get(7883), Localizer.GetString(StringPool.Get(7894), StringPool.Get(7883))
                , LabelPlatform.Extended);

            // This Extended entry for id 13 passes no kind, so it gets LabelKind.Standard through
            // the four-argument overload and is skipped by searches that require LabelKind.Custom.
            Add(13, StringPool.Get(8003), Localizer.GetString(StringPool.Get(8032), StringPool.Get(8003))
                , LabelPlatform.Extended);

            // Extended and Full share ids 15 to 25, and the same sequence is repeated for both
            // platforms.
            Add(25, StringPool.Get(8209), Localizer.GetString(StringPool.Get(8214), StringPool.Get(8209))
                , LabelPlatform.Extended);

            Add(15, StringPool.Get(8227), Localizer.GetString(StringPool.Get(8234), StringPool.Get(8227))
                , LabelPlatform.Extended);

            // For ids 16 and 17, the second argument to Localizer.GetString is a different pool
            // entry from the label's own name, unlike the other entries.
            Add(16, StringPool.Get(8249), Localizer.GetString(StringPool.Get(8256), StringPool.Get(8271))
                , LabelPlatform.Extended);

            Add(17, StringPool.Get(8298), Localizer.GetString(StringPool.Get(8309), StringPool.Get(8328))
                , LabelPlatform.Extended);

            Add(18, StringPool.Get(8359), Localizer.GetString(StringPool.Get(8366), StringPool.Get(8359))
                , LabelPlatform.Extended);

            Add(19, StringPool.Get(8381), Localizer.GetString(StringPool.Get(8394), StringPool.Get(8381))
                , LabelPlatform.Extended);

            Add(20, StringPool.Get(8415), Localizer.GetString(StringPool.Get(8420), StringPool.Get(8415))
                , LabelPlatform.Extended);

            Add(22, StringPool.Get(8433), Localizer.GetString(StringPool.Get(8456), StringPool.Get(8433))
                , LabelPlatform.Extended);

            Add(23, StringPool.Get(8485), Localizer.GetString(StringPool.Get(8522), StringPool.Get(8485))
                , LabelPlatform.Extended);

            Add(21, StringPool.Get(8547), Localizer.GetString(StringPool.Get(8558), StringPool.Get(8547))
                , LabelPlatform.Extended);

            Add(24, StringPool.Get(8577), Localizer.GetString(StringPool.Get(8596), StringPool.Get(8577))
                , LabelPlatform.Extended);

            Add(25, StringPool.Get(8209), Localizer.GetString(StringPool.Get(8214), StringPool.Get(8209))
                , LabelPlatform.Full);

            Add(15, StringPool.Get(8227), Localizer.GetString(StringPool.Get(8234), StringPool.Get(8227))
                , LabelPlatform.Full);

            Add(16, StringPool.Get(8249), Localizer.GetString(StringPool.Get(8256), StringPool.Get(8271))
                , LabelPlatform.Full);

            Add(17, StringPool.Get(8298), Localizer.GetString(StringPool.Get(8309), StringPool.Get(8328))
                , LabelPlatform.Full);

            Add(18, StringPool.Get(8359), Localizer.GetString(StringPool.Get(8366), StringPool.Get(8359))
                , LabelPlatform.Full);

            Add(19, StringPool.Get(8381), Localizer.GetString(StringPool.Get(8394), StringPool.Get(8381))
                , LabelPlatform.Full);

            Add(20, StringPool.Get(8415), Localizer.GetString(StringPool.Get(8420), StringPool.Get(8415))
                , LabelPlatform.Full);

            Add(22, StringPool.Get(8433), Localizer.GetString(StringPool.Get(8456), StringPool.Get(8433))
                , LabelPlatform.Full);

            Add(23, StringPool.Get(8485), Localizer.GetString(StringPool.Get(8522), StringPool.Get(8485))
                , LabelPlatform.Full);

            Add(21, StringPool.Get(8547), Localizer.GetString(StringPool.Get(8558), StringPool.Get(8547))
                , LabelPlatform.Full);

            Add(24, StringPool.Get(8577), Localizer.GetString(StringPool.Get(8596), StringPool.Get(8577))
                , LabelPlatform.Full);

            // Minimal gets a single entry, id 2.
            Add(2, StringPool.Get(7703), Localizer.GetString(StringPool.Get(7712), StringPool.Get(7703))
                , LabelPlatform.Minimal);
        }

        /// <summary>
        /// Builds the immutable LabelType, appends it to the end of the list and returns the
        /// concrete instance so callers can keep it.
        /// </summary>
        public LabelType Add(int id, string name, string displayName, LabelPlatform platforms, LabelKind kind)
        {
            LabelType label = new LabelType(id, name, displayName, platforms, kind);
            this.Add(label);
            return label;
        }
        /// <summary>
        /// Explicit interface implementation that forwards to the public overload, so interface
        /// callers receive the same appended instance typed as ILabelType.
        /// </summary>
        ILabelType ILabelTypeList.Add(int id, string name,
            string displayName, LabelPlatform platforms, LabelKind kind)
        {
            return this.Add(id, name, displayName, platforms, kind);
        }
        /// <summary>
        /// Convenience overload that fixes the kind to LabelKind.Standard.
        /// </summary>
        public LabelType Add(int id, string name, string displayName, LabelPlatform platforms)
        {
            return Add(id, name, displayName, platforms, LabelKind.Standard);
        }

        /// <summary>
        /// Linear scan that returns the first entry sharing at least one platform flag and at least
        /// one kind flag with the masks given, and whose name matches. Returns null when nothing
        /// matches.
        /// </summary>
        public ILabelType Find(string name, LabelPlatform platforms, LabelKind kind)
        {
            ILabelType label;
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    // Uses a bitwise overlap test rather than equality, so a mask such as
                    // LabelPlatform.All matches an entry tagged with any single platform.
                    if ((label.Platforms & platforms) != LabelPlatform.None)
                    {
                        if ((label.Kind & kind) != LabelKind.None)
                        {
                            // Passing true makes string.Compare ignore case, so "Work" and "WORK"
                            // find the same label.
                            if (string.Compare(name, label.Name, true) == 0)
                            {
                                return label;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Uses LabelPlatform.All as the platform mask.
        /// </summary>
        public ILabelType GetOrAdd(string name)
        {
            return GetOrAdd(name, LabelPlatform.All);
        }

        /// <summary>
        /// Turns free text into a custom label. Null, empty and numeric text return null, and for
        /// any other text an existing custom entry is reused or a new one is created.
        /// </summary>
        public ILabelType GetOrAdd(string name, LabelPlatform platforms)
        {
            int id = 0;
            if (!string.IsNullOrEmpty(name))
            {
                // When the text parses as an integer, for example "12", this branch is skipped and
                // the method falls through to return null. When parsing fails, TryParse leaves id
                // at 0.
                if (!int.TryParse(name, out id))
                {
                    // The search spans every platform and requires the custom kind, so standard
                    // entries with the same name are not matched here.
                    ILabelType label = Find(name
                        , LabelPlatform.All, LabelKind.Custom);
                    if (label == null)
                    {
                        // The new entry gets id 0, its name doubles as the display name, and it is
                        // tagged LabelPlatform.All and LabelKind.Custom. A repeat call with the
                        // same text, in any letter case, then finds this entry instead of adding
                        // another.
                        label = this.Add(
                            id,
                            name,
                            name,
                            LabelPlatform.All,
                            LabelKind.Custom);
                    }

                    return label;
                }
            }
            return null;
        }
        /// <summary>
        /// Same reuse-or-create logic as the string overload, keyed on value.label. No integer test
        /// is made, so numeric text such as "12" also becomes a custom label with id 0.
        /// </summary>
        public ILabelType GetOrAdd(DeviceContact.LabeledValue value, LabelPlatform platforms)
        {
            int id = 0;
            if (!string.IsNullOrEmpty(value.label))
            {
                ILabelType label = Find(value.label
                    , LabelPlatform.All, LabelKind.Custom);
                if (label == null)
                {
                    label = this.Add(
                        id,
                        value.label,
                        value.label,
                        LabelPlatform.All,
                        LabelKind.Custom);
                }

                return label;
            }
            return null;
        }

        /// <summary>
        /// Matches on id and requires label.Platforms to equal platform exactly, not merely
        /// overlap. A custom label stored with LabelPlatform.All is returned here only when
        /// platform is LabelPlatform.All.
        /// </summary>
        public ILabelType Find(int id, LabelPlatform platform)
        {
            ILabelType label;
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    if (label.Id == id)
                    {
                        if (label.Platforms == platform)
                        {
                            return label;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the text. A numeric string such as "2" goes to the id lookup with the
        /// given platform, while other text goes to the case-insensitive custom-name search across
        /// all platforms.
        /// </summary>
        public ILabelType Find(string value, LabelPlatform platform)
        {
            int id;
            if (int.TryParse(value, out id))
            {
                return Find(id, platform);
            }
            return Find(value, LabelPlatform.All
                , LabelKind.Custom);
        }

        /// <summary>
        /// Uses the same id and exact-platform test as Find(int, LabelPlatform) but returns the
        /// display name.
        /// </summary>
        public string GetDisplayName(int id, LabelPlatform platform)
        {
            ILabelType label;
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    if (label.Id == id)
                    {
                        if (label.Platforms == platform)
                        {
                            return label.DisplayName;
                        }
                    }
                }
            }
            // A missing entry yields string.Empty rather than null, so callers can use the result
            // directly as text.
            return string.Empty;
        }

        /// <summary>
        /// Collects, in list order, every entry whose platform flags overlap the mask. Passing
        /// LabelPlatform.All, for example, returns shared ids once per platform they were added
        /// under.
        /// </summary>
        public ILabelType[] GetByPlatform(LabelPlatform platforms)
        {
            var result = new List<ILabelType>();
            ILabelType label;
            using (var enumerator = GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    label = enumerator.Current;
                    if ((label.Platforms & platforms) != LabelPlatform.None)
                    {
                        result.Add(label);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Read-only indexer for interface callers, delegating to List&lt;T&gt;'s indexer, which
        /// throws ArgumentOutOfRangeException for an index outside 0..Count-1.
        /// </summary>
        ILabelType ILabelTypeList.this[int index]
        {
            get { return base[index]; }
        }
    }
    /// <summary>
    /// Immutable value holder. All fields are set once in the constructor and exposed through
    /// getters only.
    /// </summary>
    internal class LabelType : ILabelType
    {
        private int id;
        private string displayName;
        private string name;
        private LabelPlatform platforms;
        private LabelKind kind;
        public LabelType(int id, string name, string displayName, LabelPlatform platforms, LabelKind kind)
        {
            this.id = id;
            this.name = name;
            this.displayName = displayName;
            this.platforms = platforms;
            this.kind = kind;
        }

        /// <summary>
        /// Returns the localized display name, so list controls and string formatting show that
        /// name rather than the type name.
        /// </summary>
        public override string ToString()
        {
            return displayName;
        }

        public int Id { get { return id; } }
        public string DisplayName { get { return displayName; } }
        public string Name { get { return name; } }
        public LabelPlatform Platforms { get { return platforms; } }
        public LabelKind Kind { get { return kind; } }
    }
}
