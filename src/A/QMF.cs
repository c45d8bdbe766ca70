/*
 * Wraps a TPF record in QMF. Its scalar fields are exposed as properties, and its repeating
 * entries are held in thirteen typed lists that are created together and watched for edits. The
 * device constructor reads source id, name and tag from the device's SMF, creates every list, and
 * then subscribes OnListChanged to all of them. The record-taking constructor also turns the
 * record's nickname, notes, organisation fields and birthday into list entries. A list edit calls
 * BAB while FAB reads Unchanged, and AB builds an OQF for this object through AF and hands it to
 * device.OHB.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace A
{
    /// <summary>
    /// Scalar properties read and write straight through BT, so they change the record object
    /// itself. sourceId, sourceName and fn live only on this wrapper and are not part of BT.
    /// </summary>
    internal class QMF : GTB<TPF>, PZH, QZH, FWH, RBI, GZH, GHK
    {
        /// <summary>
        /// Set once at construction. It supplies the source values, receives sync items in AB, and
        /// is reached by BMF.BE through the owner to look up groups via device.EH.
        /// </summary>
        private SLF device;

        /// <summary>
        /// The only list built with an owner, so HMF can stamp this QMF onto every BMF it adds.
        /// </summary>
        private HMF groupMemberships;

        private KMF phoneNumbers;

        private KMF emailAddresses;

        private LMF instantMessages;

        private KMF urls;

        private MMF addresses;

        private OMF organizations;

        private PMF dates;

        private KMF relatedNames;

        private NMF nicknames;

        private NMF notes;
        /// <summary>
        /// Taken from SMF.NHB at construction and exposed as PHB; it is kept on the wrapper, not in
        /// BT.
        /// </summary>
        private int sourceId;
        /// <summary>
        /// Taken from SMF.UI at construction and exposed as NG; like sourceId it is not stored in
        /// the record.
        /// </summary>
        private string sourceName;
        private KMF extraValues;
        private LMF socialProfiles;
        /// <summary>
        /// Backing field of State. No constructor here sets it, so a new QMF starts with 0.
        /// </summary>
        internal int fn;

        /// <summary>
        /// Source values are copied only when device.YT.NHB is non-null. Otherwise sourceId stays
        /// 0, sourceName stays null and MG keeps whatever BT already holds. The lists must all
        /// exist before AttachListHandlers runs, which is why that call comes last.
        /// </summary>
        internal QMF(SLF device)
        {
            this.device = device;
            SMF s = device.YT.NHB;
            if (s != null)
            {
                sourceId = s.NHB;
                // MG writes into BT, so it lands in whichever record object BT refers to at this
                // moment.
                MG = s.BE;
                sourceName = s.UI;
            }
            groupMemberships = new HMF(this);
            phoneNumbers = new KMF();
            emailAddresses = new KMF();
            instantMessages = new LMF();
            urls = new KMF();
            addresses = new MMF();
            organizations = new OMF();
            relatedNames = new KMF();
            nicknames = new NMF();
            notes = new NMF();
            dates = new PMF();
            extraValues = new KMF();
            socialProfiles = new LMF();
            AttachListHandlers();
        }

        /// <summary>
        /// Chains to the device constructor, so the lists already exist and are already watched by
        /// the time the entries below are added.
        /// </summary>
        internal QMF(SLF device, TPF record) : this(device)
        {
            // Replacing BT drops the MG value the chained constructor wrote into the previous
            // record object, so the source block below runs again to put it into the new one.
            BT = record;
            SMF s = device.YT.NHB;
            if (s != null)
            {
                sourceId = s.NHB;
                MG = s.BE;
                sourceName = s.UI;
            }
            // Null or empty text adds no entry. A non-empty nickname becomes a single AMF in
            // nicknames, and AU is called on it only after ListAdd has put it in the list.
            if (!string.IsNullOrEmpty(record.nickname))
            {
                AMF i = new AMF(record.nickname);
                nicknames.ListAdd(i);
                i.AU();
            }
            // Notes follow the same rule as the nickname: one AMF in notes only for non-empty
            // text.
            if (!string.IsNullOrEmpty(record.notes))
            {
                AMF i = new AMF(record.notes);
                notes.ListAdd(i);
                i.AU();
            }
            // One EMF is created when any one of job title, department or company is non-empty.
            // The other two are passed as they are, so the entry can carry null or empty parts.
            if (!string.IsNullOrEmpty(record.jobtitle) || !string.IsNullOrEmpty(record.department) || !string.IsNullOrEmpty(record.companyname))
            {
                // Uses the four-argument EMF so the department is kept; the type is passed as the
                // string form of the integer.
                EMF i = new EMF((2).ToString(), record.department, record.companyname, record.jobtitle);
                organizations.ListAdd(i);
                i.AU();
            }
            // The birthday becomes a dated entry only when JCG.I accepts it against
            // DateTime.MinValue. Otherwise dates stays empty.
            if (JCG.I(record.birthday, DateTime.MinValue))
            {
                FMF i = new FMF((11).ToString(), record.birthday);
                dates.ListAdd(i);
                i.AU();
            }
        }

        /// <summary>
        /// Subscribes OnListChanged to the OHB event of all thirteen list fields through their FTB
        /// view. Calling it a second time would subscribe the handler twice, so each edit would
        /// reach it twice.
        /// </summary>
        private void AttachListHandlers()
        {
            ((FTB)groupMemberships).OHB += new MWH(OnListChanged);
            ((FTB)phoneNumbers).OHB += new MWH(OnListChanged);
            ((FTB)emailAddresses).OHB += new MWH(OnListChanged);
            ((FTB)instantMessages).OHB += new MWH(OnListChanged);
            ((FTB)urls).OHB += new MWH(OnListChanged);
            ((FTB)addresses).OHB += new MWH(OnListChanged);
            ((FTB)organizations).OHB += new MWH(OnListChanged);
            ((FTB)relatedNames).OHB += new MWH(OnListChanged);
            ((FTB)nicknames).OHB += new MWH(OnListChanged);
            ((FTB)notes).OHB += new MWH(OnListChanged);
            ((FTB)dates).OHB += new MWH(OnListChanged);
            ((FTB)extraValues).OHB += new MWH(OnListChanged);
            ((FTB)socialProfiles).OHB += new MWH(OnListChanged);
        }

        /// <summary>
        /// Only ItemAdded, ItemRemoved and ItemChanged count; any other value of e.I falls through
        /// the switch. BAB is called only while FAB reads IWH.Unchanged, so once FAB holds anything
        /// else, further list edits make no call.
        /// </summary>
        private void OnListChanged(object sender, NWH e)
        {
            switch (e.I)
            {
                case JWH.ItemAdded:
                case JWH.ItemRemoved:
                case JWH.ItemChanged:
                    if (FAB == IWH.Unchanged)
                    {
                        BAB();
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the very ITK object that was passed to device.OHB, typed as AGK, so the caller
        /// holds the same item the device received.
        /// </summary>
        public AGK AB(SyncItemCompletedHandler handler, object state)
        {
            ITK i = AF(handler, state);
            device.OHB(i);
            return i;
        }

        /// <summary>
        /// Only builds the OQF, bound to this QMF, the handler and the state; it does not hand it
        /// to the device the way AB does.
        /// </summary>
        internal ITK AF(SyncItemCompletedHandler handler, object state)
        {
            return new OQF(this, handler, state);
        }

        /// <summary>
        /// Exposes the device given at construction; BMF.BE reaches device.EH through the owner
        /// field instead.
        /// </summary>
        internal SLF IGB
        {
            get
            {
                return device;
            }
        }

        /// <summary>
        /// The id lives in the record through its HPF view, so it moves with BT whenever BT is
        /// replaced.
        /// </summary>
        public int TB
        {
            get
            {
                return ((HPF)BT).I;
            }
            set
            {
                ((HPF)BT).I = value;
            }
        }

        /// <summary>
        /// Plain accessor over fn, with no link to FAB or to the list-change handling.
        /// </summary>
        internal int State
        {
            get
            {
                return fn;
            }
            set
            {
                fn = value;
            }
        }

        /// <summary>
        /// Stored in BT.AB; both constructors fill it from the device's SMF.BE when one is present.
        /// </summary>
        public string MG
        {
            get
            {
                return BT.AB;
            }
            set
            {
                BT.AB = value;
            }
        }

        public int OHB
        {
            get
            {
                return BT.ms;
            }
            set
            {
                BT.ms = value;
            }
        }

        public string OG
        {
            get
            {
                return BT.firstname;
            }
            set
            {
                BT.firstname = value;
            }
        }

        public string QG
        {
            get
            {
                return BT.middlename;
            }
            set
            {
                BT.middlename = value;
            }
        }

        public string RG
        {
            get
            {
                return BT.lastname;
            }
            set
            {
                BT.lastname = value;
            }
        }

        public string BU
        {
            get
            {
                return BT.maidenname;
            }
            set
            {
                BT.maidenname = value;
            }
        }

        public string SG
        {
            get
            {
                return BT.EB;
            }
            set
            {
                BT.EB = value;
            }
        }

        public string TG
        {
            get
            {
                return BT.Z;
            }
            set
            {
                BT.Z = value;
            }
        }

        public string UG
        {
            get
            {
                return BT.BB;
            }
            set
            {
                BT.BB = value;
            }
        }

        /// <summary>
        /// Returns the record's own array reference, so changing its bytes changes the image held
        /// in BT.
        /// </summary>
        public byte[] VG
        {
            get
            {
                return BT.image;
            }
            set
            {
                BT.image = value;
            }
        }

        public string WG
        {
            get
            {
                return BT.CB;
            }
            set
            {
                BT.CB = value;
            }
        }

        /// <summary>
        /// XG and SB pass DateTime values straight to the record's mt and mu fields with no checks.
        /// </summary>
        public DateTime XG
        {
            get
            {
                return BT.mt;
            }
            set
            {
                BT.mt = value;
            }
        }

        public DateTime SB
        {
            get
            {
                return BT.mu;
            }
            set
            {
                BT.mu = value;
            }
        }

        public string YG
        {
            get
            {
                return BT.prefix;
            }
            set
            {
                BT.prefix = value;
            }
        }

        public string ZG
        {
            get
            {
                return BT.suffix;
            }
            set
            {
                BT.suffix = value;
            }
        }

        /// <summary>
        /// A null or empty value is stored as ECG.I instead. The getter returns the record field
        /// unchanged, so a record loaded with null still reads null here until the setter is used.
        /// </summary>
        public string AH
        {
            get
            {
                return BT.firstnameyomi;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    BT.firstnameyomi = ECG.I;
                }
                else
                {
                    BT.firstnameyomi = value;
                }
            }
        }

        /// <summary>
        /// Same null-or-empty replacement with ECG.I as AH, applied to the last-name field.
        /// </summary>
        public string BH
        {
            get
            {
                return BT.lastnameyomi;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    BT.lastnameyomi = ECG.I;
                }
                else
                {
                    BT.lastnameyomi = value;
                }
            }
        }

        /// <summary>
        /// Same null-or-empty replacement with ECG.I as AH, applied to the middle-name field.
        /// </summary>
        public string CH
        {
            get
            {
                return BT.middlenameyomi;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    BT.middlenameyomi = ECG.I;
                }
                else
                {
                    BT.middlenameyomi = value;
                }
            }
        }

        /// <summary>
        /// Reads and writes the record's mv flag directly.
        /// </summary>
        public bool DH
        {
            get
            {
                return BT.mv;
            }
            set
            {
                BT.mv = value;
            }
        }

        /// <summary>
        /// The public and PZH views return the same list object, so an edit made through either one
        /// reaches the same list and raises the same change event.
        /// </summary>
        public HMF EH
        {
            get
            {
                return groupMemberships;
            }
        }

        /// <summary>
        /// Explicit PZH member that exposes the list as SZH. The other explicit PZH and QZH members
        /// below follow the same pattern for their lists.
        /// </summary>
        SZH PZH.EH
        {
            get
            {
                return groupMemberships;
            }
        }

        /// <summary>
        /// KMF list; emailAddresses, urls, relatedNames and extraValues use the same type.
        /// </summary>
        public KMF FH
        {
            get
            {
                return phoneNumbers;
            }
        }

        VZH PZH.FH
        {
            get
            {
                return phoneNumbers;
            }
        }

        public KMF GH
        {
            get
            {
                return emailAddresses;
            }
        }

        VZH PZH.GH
        {
            get
            {
                return emailAddresses;
            }
        }

        public LMF HH
        {
            get
            {
                return instantMessages;
            }
        }

        WZH PZH.HH
        {
            get
            {
                return instantMessages;
            }
        }

        public MMF IH
        {
            get
            {
                return addresses;
            }
        }

        AAI PZH.IH
        {
            get
            {
                return addresses;
            }
        }

        public OMF JH
        {
            get
            {
                return organizations;
            }
        }

        YZH PZH.JH
        {
            get
            {
                return organizations;
            }
        }

        public KMF KH
        {
            get
            {
                return relatedNames;
            }
        }

        VZH PZH.KH
        {
            get
            {
                return relatedNames;
            }
        }

        public NMF LH
        {
            get
            {
                return nicknames;
            }
        }

        XZH PZH.LH
        {
            get
            {
                return nicknames;
            }
        }

        public NMF MH
        {
            get
            {
                return notes;
            }
        }

        XZH PZH.MH
        {
            get
            {
                return notes;
            }
        }

        public PMF NH
        {
            get
            {
                return dates;
            }
        }

        ZZH PZH.NH
        {
            get
            {
                return dates;
            }
        }

        public KMF OH
        {
            get
            {
                return urls;
            }
        }

        VZH PZH.OH
        {
            get
            {
                return urls;
            }
        }

        /// <summary>
        /// DU and CU are exposed through QZH rather than PZH, but they are still watched by
        /// OnListChanged like the other lists.
        /// </summary>
        public KMF DU
        {
            get
            {
                return extraValues;
            }
        }

        VZH QZH.DU
        {
            get
            {
                return extraValues;
            }
        }

        public LMF CU
        {
            get
            {
                return socialProfiles;
            }
        }

        WZH QZH.CU
        {
            get
            {
                return socialProfiles;
            }
        }

        /// <summary>
        /// Goes through the HPF view of BT, as TB does, so the value is held in the record.
        /// </summary>
        internal string NHB
        {
            get
            {
                return ((HPF)BT).Z;
            }
            set
            {
                ((HPF)BT).Z = value;
            }
        }

        /// <summary>
        /// Kept on the wrapper only; unlike MG it is never written into BT.
        /// </summary>
        public string NG
        {
            get
            {
                return sourceName;
            }
            set
            {
                sourceName = value;
            }
        }

        /// <summary>
        /// Wrapper-held source id, set from the device's SMF at construction.
        /// </summary>
        public int PHB
        {
            get
            {
                return sourceId;
            }
            set
            {
                sourceId = value;
            }
        }
        /// <summary>
        /// Base wrapper for sub-records. The record lives in BT, and the properties below read and
        /// write through it, so copying a wrapper's data means copying BT.
        /// </summary>
        internal class WLF<TRecord> : GTB<TRecord>, EAI, ICloneable, RBI, FWH where TRecord : TPF.KPF, new()
        {
            public WLF()
            {
            }

            /// <summary>
            /// Keeps the given record object itself, so edits through this wrapper show up in the
            /// caller's record.
            /// </summary>
            public WLF(TRecord record)
            {
                BT = record;
            }

            public int TB
            {
                get
                {
                    return ((HPF)BT).I;
                }
                set
                {
                    ((HPF)BT).I = value;
                }
            }

            /// <summary>
            /// Reads the KPF view of BT, a different member from the HPF id that TB uses.
            /// </summary>
            public string NHB
            {
                get
                {
                    return ((TPF.KPF)BT).I;
                }
                set
                {
                    ((TPF.KPF)BT).I = value;
                }
            }

            /// <summary>
            /// Replaces BT with the result of the source record's Clone, so the two wrappers no
            /// longer share one record object. The cast throws InvalidCastException if Clone
            /// returns another type, and no wrapper field outside BT is copied.
            /// </summary>
            public virtual void ND(WLF<TRecord> source)
            {
                BT = (TRecord)source.BT.Clone();
            }

            /// <summary>
            /// Creates the runtime type through its public parameterless constructor, so every
            /// subclass needs one, and then copies the record with ND. Fields outside BT, such as
            /// FMF.flagged or BMF.I, keep their default values in the copy.
            /// </summary>
            public virtual object Clone()
            {
                WLF<TRecord> r = (WLF<TRecord>)Activator.CreateInstance(GetType());
                r.ND(this);
                return r;
            }
        }

        /// <summary>
        /// Adds a type string (BE) and a label, both on the NPF part of the record.
        /// </summary>
        internal class XLF<TRecord> : WLF<TRecord>, FAI, EAI, ICloneable, RBI, FWH where TRecord : TPF.NPF, new()
        {
            public XLF()
            {
            }

            public XLF(TRecord record) : base(record)
            {
            }

            /// <summary>
            /// Type key: IMF.NHB compares it with ZZF.I, and IMF.I(type) sets it.
            /// </summary>
            public string BE
            {
                get
                {
                    return ((TPF.NPF)BT).I;
                }
                set
                {
                    ((TPF.NPF)BT).I = value;
                }
            }

            public string AJ
            {
                get
                {
                    return ((TPF.NPF)BT).label;
                }
                set
                {
                    ((TPF.NPF)BT).label = value;
                }
            }
        }

        /// <summary>
        /// Adds a text value (WH) and an integer (XH), both read from the OPF part of the record.
        /// </summary>
        internal class YLF<TRecord> : XLF<TRecord>, IAI, FAI, EAI, ICloneable, RBI, FWH where TRecord : TPF.OPF, new()
        {
            public YLF()
            {
            }

            public YLF(TRecord record) : base(record)
            {
            }

            public string WH
            {
                get
                {
                    return ((TPF.OPF)BT).value;
                }
                set
                {
                    ((TPF.OPF)BT).value = value;
                }
            }

            public int XH
            {
                get
                {
                    return ((TPF.OPF)BT).I;
                }
                set
                {
                    ((TPF.OPF)BT).I = value;
                }
            }
        }

        /// <summary>
        /// Concrete type-and-text entry held by KMF lists.
        /// </summary>
        internal class ZLF : YLF<TPF.OPF>
        {
            public ZLF()
            {
            }

            /// <summary>
            /// Sets the type through the NPF view and the text into value. BT is not assigned here,
            /// so the record comes from the base.
            /// </summary>
            public ZLF(string type, string text)
            {
                ((TPF.NPF)BT).I = type;
                BT.value = text;
            }

            public ZLF(TPF.OPF record) : base(record)
            {
            }
        }

        /// <summary>
        /// Single-text entry held by NMF lists, which QMF uses for nicknames and notes.
        /// </summary>
        internal class AMF : WLF<TPF.MPF>, KAI, EAI, ICloneable, RBI, FWH
        {
            public AMF()
            {
            }

            public AMF(TPF.MPF record) : base(record)
            {
            }

            public AMF(string text)
            {
                BT.value = text;
            }

            public string WH
            {
                get
                {
                    return BT.value;
                }
                set
                {
                    BT.value = value;
                }
            }
        }

        internal class BMF : WLF<TPF.LPF>, HAI, EAI, ICloneable, RBI, FWH
        {
            /// <summary>
            /// Stays null after the parameterless or record constructor until HMF.Add assigns the
            /// owner.
            /// </summary>
            internal QMF I;

            public BMF()
            {
            }

            public BMF(TPF.LPF record) : base(record)
            {
            }

            public BMF(QMF owner)
            {
                this.I = owner;
            }

            public int VH
            {
                get
                {
                    return BT.I;
                }
                set
                {
                    BT.I = value;
                }
            }

            public string BE
            {
                get
                {
                    BAI bai = I.device.EH.OD(VH);
                    if (bai != null)
                    {
                        return bai.BE;
                    }
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Entry with a user (WH), a service (YH) and an integer (XH) on the PPF record; QMF holds
        /// these in LMF lists for instant messages and social profiles.
        /// </summary>
        internal class CMF : XLF<TPF.PPF>, JAI, IAI, FAI, EAI, ICloneable, RBI, FWH
        {
            public CMF()
            {
            }

            public CMF(string type, string user)
            {
                ((TPF.NPF)BT).I = type;
                BT.user = user;
            }

            public CMF(TPF.PPF record) : base(record)
            {
            }

            /// <summary>
            /// Sets the type key from a user and an optional service; a null or empty user changes
            /// nothing. The UPF value comes from serviceKey through VPF.I when one is given,
            /// otherwise from serviceName through VPF.BB, and otherwise from the user itself
            /// through VPF.BB.
            /// </summary>
            internal void NHB(string user, string serviceName, string serviceKey)
            {
                if (string.IsNullOrEmpty(user))
                    return;

                try
                {
                    UPF bb = UPF.Z;
                    if (!string.IsNullOrEmpty(serviceKey))
                    {
                        bb = VPF.I(serviceKey);
                    }
                    else if (!string.IsNullOrEmpty(serviceName))
                    {
                        bb = VPF.BB(serviceName);
                        if (bb != UPF.I)
                        {
                            serviceKey = VPF.Z(bb);
                        }
                    }
                    else
                    {
                        bb = VPF.BB(user);
                    }

                    if (bb != UPF.UNKNOWN &&
                        bb != UPF.I)
                    {
                        BE = ((int)bb).ToString();
                    }
                    else if (string.IsNullOrEmpty(serviceName))
                    {
                        BE = ((int)bb).ToString();
                    }
                    else
                    {
                        BE = serviceName;
                        YH = serviceName;
                    }
                }
                catch
                {
                    // Any exception from the lookups leaves the raw service name as the type, and
                    // YH is not touched on this path.
                    BE = serviceName;
                }
            }

            /// <summary>
            /// Service text in the record; NHB writes it only when the given service name is kept
            /// as the type.
            /// </summary>
            public string YH
            {
                get
                {
                    return BT.service;
                }
                set
                {
                    BT.service = value;
                }
            }

            public string WH
            {
                get
                {
                    return BT.user;
                }
                set
                {
                    BT.user = value;
                }
            }

            public int XH
            {
                get
                {
                    return BT.I;
                }
                set
                {
                    BT.I = value;
                }
            }
        }

        /// <summary>
        /// Address entry whose parts (street, city, state, postcode, country and others) are fields
        /// of the RPF record.
        /// </summary>
        internal class DMF : XLF<TPF.RPF>, LAI, FAI, EAI, ICloneable, RBI, FWH
        {
            public DMF()
            {
            }

            public DMF(TPF.RPF record) : base(record)
            {
            }

            /// <summary>
            /// Sets only the type; every address part keeps the record's initial value.
            /// </summary>
            public DMF(string type)
            {
                ((TPF.NPF)BT).I = type;
            }

            public string AI
            {
                get
                {
                    return BT.country;
                }
                set
                {
                    BT.country = value;
                }
            }

            public string CI
            {
                get
                {
                    return BT.state;
                }
                set
                {
                    BT.state = value;
                }
            }

            public string DI
            {
                get
                {
                    return BT.city;
                }
                set
                {
                    BT.city = value;
                }
            }

            public string BI
            {
                get
                {
                    return BT.sublocality;
                }
                set
                {
                    BT.sublocality = value;
                }
            }

            public string EI
            {
                get
                {
                    return BT.street;
                }
                set
                {
                    BT.street = value;
                }
            }

            public string ZH
            {
                get
                {
                    return BT.address;
                }
                set
                {
                    BT.address = value;
                }
            }

            public string FI
            {
                get
                {
                    return BT.postcode;
                }
                set
                {
                    BT.postcode = value;
                }
            }

            public string GI
            {
                get
                {
                    return BT.I;
                }
                set
                {
                    BT.I = value;
                }
            }

            public string HI
            {
                get
                {
                    return BT.Z;
                }
                set
                {
                    BT.Z = value;
                }
            }

            public string II
            {
                get
                {
                    return BT.countrycode;
                }
                set
                {
                    BT.countrycode = value;
                }
            }
        }

        /// <summary>
        /// Organisation entry. KI reads the company and JI the department, and MI reads the title
        /// set by the constructors.
        /// </summary>
        internal class EMF : XLF<TPF.SPF>, MAI, FAI, EAI, ICloneable, RBI, FWH
        {
            public EMF()
            {
            }

            public EMF(TPF.SPF record) : base(record)
            {
            }

            /// <summary>
            /// Three-argument form used by OMF.I. It leaves the department unset.
            /// </summary>
            public EMF(string type, string company, string title)
            {
                ((TPF.NPF)BT).I = type;
                BT.I = company;
                BT.BB = title;
            }

            /// <summary>
            /// Four-argument form used by the QMF record constructor. It also writes the department
            /// into BT.Z.
            /// </summary>
            public EMF(string type, string department, string company, string title)
            {
                ((TPF.NPF)BT).I = type;
                BT.Z = department;
                BT.I = company;
                BT.BB = title;
            }

            public string KI
            {
                get
                {
                    return BT.I;
                }
                set
                {
                    BT.I = value;
                }
            }

            public string JI
            {
                get
                {
                    return BT.Z;
                }
                set
                {
                    BT.Z = value;
                }
            }

            public string LI
            {
                get
                {
                    return BT.AB;
                }
                set
                {
                    BT.AB = value;
                }
            }

            public string MI
            {
                get
                {
                    return BT.BB;
                }
                set
                {
                    BT.BB = value;
                }
            }

            public string NI
            {
                get
                {
                    return BT.CB;
                }
                set
                {
                    BT.CB = value;
                }
            }

            public string OI
            {
                get
                {
                    return BT.DB;
                }
                set
                {
                    BT.DB = value;
                }
            }

            public string PI
            {
                get
                {
                    return BT.EB;
                }
                set
                {
                    BT.EB = value;
                }
            }
        }

        /// <summary>
        /// Dated entry whose value is a DateTime in the record; its flag is held on the wrapper.
        /// </summary>
        internal class FMF : XLF<TPF.QPF>, GAI, FAI, EAI, ICloneable, RBI, FWH
        {
            /// <summary>
            /// Not part of the record, so Clone and ND do not carry it over and a clone starts with
            /// false.
            /// </summary>
            private bool flagged;

            public FMF()
            {
            }

            public FMF(TPF.QPF record)
            {
                BT = record;
            }

            /// <summary>
            /// Writes the type to BT.I directly, without the NPF cast that the other type-taking
            /// constructors use.
            /// </summary>
            public FMF(string type, DateTime date)
            {
                BT.I = type;
                BT.value = date;
            }

            public DateTime WH
            {
                get
                {
                    return BT.value;
                }
                set
                {
                    BT.value = value;
                }
            }

            public bool NHB
            {
                get
                {
                    return flagged;
                }
                set
                {
                    flagged = value;
                }
            }
        }

        /// <summary>
        /// Base entry list. TItem needs a parameterless constructor so that I() can build one, and
        /// the explicit RZH members expose the same list through the interface type.
        /// </summary>
        internal class GMF<TItem, TInterface> : DataItemList<TItem, TInterface>, RZH<TInterface> where TItem : class, FWH, TInterface, new()
                where TInterface : class, EAI
        {
            /// <summary>
            /// Set only by the QMF-taking constructor; lists built with the parameterless
            /// constructor keep it null.
            /// </summary>
            protected QMF owner;

            public GMF()
            {
            }

            public GMF(QMF owner) : this()
            {
                this.owner = owner;
            }

            /// <summary>
            /// Adds the new item through Add, which HMF overrides, so group entries made this way
            /// also receive their owner.
            /// </summary>
            public virtual TItem I()
            {
                TItem i = new TItem();
                Add(i);
                return i;
            }

            TInterface RZH<TInterface>.I()
            {
                return (TInterface)I();
            }

            TInterface RZH<TInterface>.OD(int index)
            {
                return (TInterface)OD(index);
            }

            void RZH<TInterface>.RejectChanges()
            {
                base.RejectChanges();
            }
        }

        internal class HMF : GMF<BMF, HAI>, SZH
        {
            public HMF(QMF owner) : base(owner)
            {
            }

            /// <summary>
            /// Stamps the owner onto every item before adding it, so BMF.BE can reach the device
            /// however the item was built.
            /// </summary>
            public override void Add(BMF item)
            {
                item.I = owner;
                base.Add(item);
            }

            /// <summary>
            /// Builds the entry with the owner already set and the group id in VH, then passes it
            /// through Add, which sets the same owner again.
            /// </summary>
            public HAI I(int groupId)
            {
                BMF b = new BMF(owner);
                b.VH = groupId;
                Add(b);
                return b;
            }

            /// <summary>
            /// Linear scan over all entries by group id; an empty list returns false.
            /// </summary>
            public bool Contains(int groupid)
            {
                foreach (BMF i in this)
                {
                    if(i.VH == groupid)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        internal class IMF<TItem, TInterface> : GMF<TItem, TInterface>, TZH<TInterface> where TItem : class, TInterface, new()
                where TInterface : class, FAI
        {
            public IMF()
            {
            }

            /// <summary>
            /// Returns the first entry whose BE matches type under ZZF.I, or null when none matches
            /// or the list is empty. With duplicates, list order decides which entry is returned.
            /// </summary>
            public TInterface NHB(string type)
            {
                using (IEnumerator<TInterface> enumerator = GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        TItem current = (TItem)enumerator.Current;
                        string value = current.BE;
                        if (ZZF.I(value, type))
                        {
                            return current;
                        }
                    }
                    return null;
                }
            }

            /// <summary>
            /// The item is created and added through base.I() before its type is set, so it is
            /// already in the list when BE changes.
            /// </summary>
            public TInterface I(string type)
            {
                TItem ret = base.I();
                TInterface bef = (TInterface)ret;
                bef.BE = type;
                return bef;
            }

            /// <summary>
            /// The integer type is stored as its decimal text, for example 3 becomes "3", so later
            /// lookups by NHB use that string form.
            /// </summary>
            public TInterface I(int type)
            {
                return I(type.ToString());
            }

            TInterface TZH<TInterface>.I(string type)
            {
                return I(type);
            }

            TInterface TZH<TInterface>.I(int type)
            {
                return I(type);
            }
        }

        internal class JMF<TItem, TInterface> : IMF<TItem, TInterface> where TItem : class, TInterface, new()
                where TInterface : class, IAI
        {
            public JMF()
            {
            }

            /// <summary>
            /// Creates a typed entry through IMF.I and then sets its text through WH.
            /// </summary>
            public TInterface I(string type, string text)
            {
                TInterface ret = base.I(type);
                ret.WH = text;
                return ret;
            }

            public TInterface I(int type, string text)
            {
                return I(type.ToString(), text);
            }
        }

        /// <summary>
        /// Type-and-text list of ZLF. QMF uses it for phone numbers, email addresses, URLs, related
        /// names and extra values.
        /// </summary>
        internal class KMF : JMF<ZLF, IAI>, VZH, UZH<IAI>
        {
            public KMF()
            {
            }

            IAI UZH<IAI>.I(string type, string text)
            {
                return I(type, text);
            }

            IAI UZH<IAI>.I(int type, string text)
            {
                return I(type, text);
            }
        }

        /// <summary>
        /// List of CMF entries; QMF uses it for instant messages and social profiles.
        /// </summary>
        internal class LMF : JMF<CMF, JAI>, WZH, UZH<JAI>
        {
            public LMF()
            {
            }

            /// <summary>
            /// Sets the record id of the entry at index. When OD returns null, nothing changes.
            /// </summary>
            public void TH(int index, int id)
            {
                CMF j = OD(index);
                if (j != null)
                {
                    j.TB = id;
                }
            }

            JAI UZH<JAI>.I(string type, string text)
            {
                return I(type, text);
            }

            JAI UZH<JAI>.I(int type, string text)
            {
                return I(type, text);
            }
        }

        /// <summary>
        /// Address list. Entries are added by type only and have no text overload.
        /// </summary>
        internal class MMF : IMF<DMF, LAI>, AAI
        {
            public MMF()
            {
            }

            public void TH(int index, int id)
            {
                DMF j = OD(index);
                if (j != null)
                {
                    j.TB = id;
                }
            }
        }

        /// <summary>
        /// Single-text list of AMF, used by QMF for nicknames and notes.
        /// </summary>
        internal class NMF : GMF<AMF, KAI>, XZH
        {
            public NMF()
            {
            }

            /// <summary>
            /// Builds the AMF from the text and adds it in one step.
            /// </summary>
            public KAI I(string text)
            {
                AMF a = new AMF(text);
                Add(a);
                return a;
            }

            public void TH(int index, int id)
            {
                AMF a = OD(index);
                if (a != null)
                {
                    a.TB = id;
                }
            }
        }

        internal class OMF : IMF<EMF, MAI>, YZH
        {
            public OMF()
            {
            }

            /// <summary>
            /// Uses the three-argument EMF, so an entry added here has no department.
            /// </summary>
            public MAI I(string type, string company, string title)
            {
                EMF e = new EMF(type, company, title);
                Add(e);
                return e;
            }

            public MAI I(int type, string company, string title)
            {
                return I(type.ToString(), company, title);
            }

            public void TH(int index, int id)
            {
                EMF e = OD(index);
                if (e != null)
                {
                    e.TB = id;
                }
            }
        }

        internal class PMF : IMF<FMF, GAI>, ZZH
        {
            public PMF()
            {
            }

            /// <summary>
            /// Builds the FMF with both type and date before adding it, unlike IMF.I(type), which
            /// sets the type after the item is already in the list.
            /// </summary>
            public GAI I(string type, DateTime date)
            {
                GAI g = new FMF(type, date);
                base.Add(g);
                return g;
            }

            public GAI I(int type, DateTime date)
            {
                return I(type.ToString(), date);
            }

            public void TH(int index, int id)
            {
                FMF j = OD(index);
                if (j != null)
                {
                    j.TB = id;
                }
            }
        }
    }
}
