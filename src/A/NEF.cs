/*
 * Defines the sync-services entity names for contact and calendar records. It converts between
 * those names, the MEF enum, the record classes and the dictionary form of a record, which is a
 * pair of record key and field dictionary. Reading goes from the dictionary's RecordEntityName
 * field to an MEF value and then to a class; an NLJ instance builds the object, and the pair's key
 * is written into its Z property. Writing sets the record's entity type and serializes the record
 * into an ILJ dictionary under its key. OEF keeps entity name and type, and key and numeric id,
 * consistent, while UEF and WEF expand one stored code into serialized type, label and service
 * fields and rebuild it on deserialization.
 */
namespace A {
    using System;
    using System.Collections.Generic;
    
    
    internal static class NEF {
        public const string en = "com.apple.syncservices.RecordEntityName";
        
        public const string eo = "com.apple.contacts.Contact";
        
        public const string AB = "com.apple.contacts.Group";
        
        public const string BB = "com.apple.contacts.Email Address";
        
        public const string CB = "com.apple.contacts.Phone Number";
        
        public const string DB = "com.apple.contacts.Street Address";
        
        public const string EB = "com.apple.contacts.URL";
        
        public const string FB = "com.apple.contacts.Related Name";
        
        public const string GB = "com.apple.contacts.IM";
        
        public const string HB = "com.apple.contacts.Date";
        
        public const string IB = "com.apple.calendars.Event";
        
        public const string JB = "com.apple.calendars.DisplayAlarm";
        
        public const string KB = "com.apple.calendars.AudioAlarm";
        
        public const string LB = "com.apple.calendars.Recurrence";
        
        public const string MB = "com.apple.calendars.Calendar";
        
        /// <summary>
        /// These are the seven contact sub-entry entity names, each of whose classes in
        /// recordTypesByEntity derives from AFF.UEF.
        /// </summary>
        public static readonly string[] ep;
        
        /// <summary>
        /// Each of the fourteen entity names maps to one MEF member; MEF.I has no name here.
        /// </summary>
        private static Dictionary<string, MEF> entityTypesByName;
        
        /// <summary>
        /// This table mirrors entityTypesByName but is filled separately, so an edit to one table
        /// needs the same edit in the other for I(string) and Z to stay inverse.
        /// </summary>
        private static Dictionary<MEF, string> entityNamesByType;
        
        private static Dictionary<MEF, Type> recordTypesByEntity;

        static NEF() {
            string[] entryNames = new string[] {
                    "com.apple.contacts.Phone Number",
                    "com.apple.contacts.Email Address",
                    "com.apple.contacts.Street Address",
                    "com.apple.contacts.IM",
                    "com.apple.contacts.Date",
                    "com.apple.contacts.Related Name",
                    "com.apple.contacts.URL"};
            ep = entryNames;
            entityTypesByName = new Dictionary<string, MEF>() {
                    {
                            "com.apple.contacts.Contact",
                            MEF.Z},
                    {
                            "com.apple.contacts.Group",
                            MEF.AB},
                    {
                            "com.apple.contacts.Phone Number",
                            MEF.CB},
                    {
                            "com.apple.contacts.Email Address",
                            MEF.BB},
                    {
                            "com.apple.contacts.Street Address",
                            MEF.DB},
                    {
                            "com.apple.contacts.IM",
                            MEF.FB},
                    {
                            "com.apple.contacts.Date",
                            MEF.EB},
                    {
                            "com.apple.contacts.Related Name",
                            MEF.HB},
                    {
                            "com.apple.contacts.URL",
                            MEF.GB},
                    {
                            "com.apple.calendars.DisplayAlarm",
                            MEF.KB},
                    {
                            "com.apple.calendars.AudioAlarm",
                            MEF.LB},
                    {
                            "com.apple.calendars.Recurrence",
                            MEF.MB},
                    {
                            "com.apple.calendars.Calendar",
                            MEF.IB},
                    {
                            "com.apple.calendars.Event",
                            MEF.JB}};
            entityNamesByType = new Dictionary<MEF, string>() {
                    {
                            MEF.Z,
                            "com.apple.contacts.Contact"},
                    {
                            MEF.AB,
                            "com.apple.contacts.Group"},
                    {
                            MEF.CB,
                            "com.apple.contacts.Phone Number"},
                    {
                            MEF.BB,
                            "com.apple.contacts.Email Address"},
                    {
                            MEF.DB,
                            "com.apple.contacts.Street Address"},
                    {
                            MEF.FB,
                            "com.apple.contacts.IM"},
                    {
                            MEF.EB,
                            "com.apple.contacts.Date"},
                    {
                            MEF.HB,
                            "com.apple.contacts.Related Name"},
                    {
                            MEF.GB,
                            "com.apple.contacts.URL"},
                    {
                            MEF.KB,
                            "com.apple.calendars.DisplayAlarm"},
                    {
                            MEF.LB,
                            "com.apple.calendars.AudioAlarm"},
                    {
                            MEF.MB,
                            "com.apple.calendars.Recurrence"},
                    {
                            MEF.IB,
                            "com.apple.calendars.Calendar"},
                    {
                            MEF.JB,
                            "com.apple.calendars.Event"}};
            // Several entities share one class: phone, email, URL and related-name entries all
            // become AFF.VEF. The class alone therefore does not identify the entity; the record's
            // EntityName does. MEF.I has no entry.
            recordTypesByEntity = new Dictionary<MEF, Type>() {
                    {
                            MEF.Z,
                            typeof(AFF)},
                    {
                            MEF.AB,
                            typeof(PEF)},
                    {
                            MEF.CB,
                            typeof(AFF.VEF)},
                    {
                            MEF.BB,
                            typeof(AFF.VEF)},
                    {
                            MEF.DB,
                            typeof(AFF.YEF)},
                    {
                            MEF.GB,
                            typeof(AFF.VEF)},
                    {
                            MEF.HB,
                            typeof(AFF.VEF)},
                    {
                            MEF.FB,
                            typeof(AFF.WEF)},
                    {
                            MEF.EB,
                            typeof(AFF.XEF)},
                    {
                            MEF.JB,
                            Type.GetTypeFromHandle(IPF.I())},
                    {
                            MEF.KB,
                            Type.GetTypeFromHandle(KPF.I())},
                    {
                            MEF.LB,
                            Type.GetTypeFromHandle(KPF.I())},
                    {
                            MEF.MB,
                            Type.GetTypeFromHandle(MPF.I())},
                    {
                            MEF.IB,
                            Type.GetTypeFromHandle(GPF.I())}};
        }
        
        /// <summary>
        /// The lookup is exact and case-sensitive; an unknown name returns default(MEF), which is
        /// MEF.I because that member is 0, and a null name throws ArgumentNullException.
        /// </summary>
        public static MEF I(string entityName) {
            MEF entityType;
            bool found = NEF.entityTypesByName.TryGetValue(entityName, out entityType);
            return entityType;
        }
        
        /// <summary>
        /// Reads the entity name from the record's value, passing string.Empty as GB's fallback,
        /// and compares it ignoring case against each known name. So "COM.APPLE.CONTACTS.GROUP"
        /// gives MEF.AB here but MEF.I from I(string); an unmatched name returns MEF.I.
        /// </summary>
        public static MEF I(KeyValuePair<string, object> record) {
            string entityName = FPF.I(record.Value).GB("com.apple.syncservices.RecordEntityName", string.Empty);
            KeyValuePair<MEF, string> entry;
            using (Dictionary<MEF, string>.Enumerator enumerator = NEF.entityNamesByType.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    entry = enumerator.Current;
                    if (entry.Value.Equals(entityName, StringComparison.OrdinalIgnoreCase)) {
                        return entry.Key;
                    }
                }
            }
            
            return MEF.I;
        }
        
        /// <summary>
        /// Returns null for MEF.I, which has no entry, and OEF.CB copies that null into EntityName.
        /// </summary>
        public static string Z(MEF entityType) {
            string entityName;
            bool found = NEF.entityNamesByType.TryGetValue(entityType, out entityName);
            return entityName;
        }
        
        /// <summary>
        /// Returns null for MEF.I; the calendar entries come from runtime type handles returned by
        /// IPF, KPF, MPF and GPF, and KB and LB share KPF's type.
        /// </summary>
        public static Type I(MEF entityType) {
            Type recordType;
            bool found = NEF.recordTypesByEntity.TryGetValue(entityType, out recordType);
            return recordType;
        }
        
        /// <summary>
        /// An unknown name gives MEF.I from the case-sensitive lookup, and then null from the class
        /// lookup.
        /// </summary>
        public static Type zz(string entityName) {
            return NEF.I(NEF.I(entityName));
        }
        
        /// <summary>
        /// Builds TRecord itself instead of choosing the class from the stored entity name.
        /// </summary>
        public static TRecord I<TRecord>(KeyValuePair<string, object> record) where TRecord : LEF {
            return NEF.I<TRecord>(record, typeof(TRecord));
        }
        
        /// <summary>
        /// NLJ builds a recordType instance from the dictionary that FPF.I makes of the pair's
        /// value, and the cast throws InvalidCastException unless recordType is TRecord or derives
        /// from it. The pair's key is assigned last, so for OEF records it replaces the GUID key
        /// made by the constructor, and the Z setter also runs ParseKey to recover et.
        /// </summary>
        public static TRecord I<TRecord>(KeyValuePair<string, object> record, Type recordType) where TRecord : LEF {
            NLJ serializer = new NLJ();
            TRecord result = ((TRecord)((object)(serializer.I(FPF.I(record.Value), recordType))));
            string key = record.Key;
            result.Z = key;
            return result;
        }
        
        /// <summary>
        /// Same steps as the generic overload, but ZQF.I turns the built object into LEF instead of
        /// a cast, so aaa can call it without knowing the record type at compile time.
        /// </summary>
        public static LEF I(KeyValuePair<string, object> record, Type recordType) {
            NLJ serializer = new NLJ();
            LEF result = ZQF.I((object)serializer.I(FPF.I(record.Value), recordType));
            result.Z = record.Key;
            return result;
        }
        
        /// <summary>
        /// The entity name is matched case-sensitively through zz, unlike in I(KeyValuePair); an
        /// empty or unknown name returns null instead of throwing.
        /// </summary>
        public static LEF aaa(KeyValuePair<string, object> record) {
            string entityName = FPF.I(record.Value).GB("com.apple.syncservices.RecordEntityName", string.Empty);
            Type recordType = NEF.zz(entityName);
            if ((recordType != null)) {
                return NEF.I(record, recordType);
            }
            return null;
        }
        
        /// <summary>
        /// Converts value to LEF with ZQF.I, so that the change-based overload decides whether the
        /// record is serialized at all.
        /// </summary>
        public static KeyValuePair<string, object> I(YVD change, object value, MEF entityType) {
            return NEF.I(change, ZQF.I(value), entityType);
        }
        
        /// <summary>
        /// Uses the item's BU as the change and its AQ as the record value.
        /// </summary>
        public static KeyValuePair<string, object> I(XVD item, MEF entityType) {
            return NEF.I(item.BU, (object)item.AQ, entityType);
        }
        
        /// <summary>
        /// Assigning CB first makes the serialized RecordEntityName match entityType for OEF
        /// records, because OEF's CB setter rewrites EntityName. The key is read from Z after
        /// serialization; for an OEF whose stored key is null or empty, that is FormatKey's output.
        /// </summary>
        public static KeyValuePair<string, object> I(LEF record, MEF entityType) {
            NLJ serializer = new NLJ();
            ILJ dictionary = new ILJ();
            record.CB = entityType;
            serializer.Z(dictionary, (object)record);
            return new KeyValuePair<string, object>(record.Z, dictionary);
        }
        
        /// <summary>
        /// DUR, VUR and BUR give the full serialized record, and AV gives only the key with an
        /// empty string as the value. Any other change gives the default pair, with null key and
        /// value, after YQF.I receives it by reference.
        /// </summary>
        public static KeyValuePair<string, object> I(YVD change, LEF record, MEF entityType) {
            KeyValuePair<string, object> result = new KeyValuePair<string, object>();
            switch (change) {
                case YVD.DUR:
                case YVD.VUR:
                case YVD.BUR:
                    return NEF.I(record, entityType);
                case YVD.AV:
                    return new KeyValuePair<string, object>(record.Z, "");
            }
            YQF.I(ref result);
            return result;
        }
        
        public enum MEF {
            
            I = 0,
            
            Z = 1,
            
            AB = 2,
            
            BB = 3,
            
            CB = 4,
            
            DB = 5,
            
            EB = 12,
            
            FB = 13,
            
            GB = 22,
            
            HB = 23,
            
            IB = 30,
            
            JB = 31,
            
            KB = 32,
            
            LB = 33,
            
            MB = 34,
        }
    }
    
    /// <summary>
    /// Base of PEF, QEF and REF, and so of every record class in this file. Of its state, only
    /// EntityName is serialized, under the sync-services entity-name key. Subclasses define how a
    /// key yields et (ParseKey) and how et yields a key (FormatKey).
    /// </summary>
    internal abstract class OEF : WVD, LEF, MLJ, System.Runtime.Serialization.IDeserializationCallback {
        
        /// <summary>
        /// Holds the numeric id: the constructor sets a random value from 0 up to int.MaxValue - 1,
        /// and ParseKey overwrites it, leaving 0 when the key part it reads is not an integer.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        protected int et;
        
        /// <summary>
        /// Starts as a new GUID in braces ("B" format), so Z returns that GUID until a key is
        /// assigned; FormatKey is reached only when this field is set to null or empty.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string recordKey;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private string entityName;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private NEF.MEF entityType;
        
        public abstract void ParseKey(string key);
        
        public abstract string FormatKey();
        
        public OEF() {
            System.Random random = new System.Random(Guid.NewGuid().GetHashCode());
            this.et = random.Next();
            this.recordKey = Guid.NewGuid().ToString("B");
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int I {
            get {
                return this.et;
            }
            set {
                this.et = value;
            }
        }
        
        /// <summary>
        /// The setter acts only when CRF.I accepts the new value against the current one, and then
        /// derives entityType with the case-sensitive NEF.I, so an unknown name sets the type to
        /// MEF.I.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("com.apple.syncservices.RecordEntityName")]
        public string EntityName {
            get {
                return this.entityName;
            }
            set {
                if (CRF.I(value, this.entityName)) {
                    this.entityName = value;
                    this.entityType = A.NEF.I(value);
                }
            }
        }
        
        /// <summary>
        /// Setting the type rewrites the name through NEF.Z, so MEF.I sets EntityName to null;
        /// together with EntityName's setter, this keeps the two fields in step whichever one is
        /// set.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public NEF.MEF CB {
            get {
                return this.entityType;
            }
            set {
                if ((value != this.entityType)) {
                    this.entityType = value;
                    this.entityName = A.NEF.Z(value);
                }
            }
        }
        
        /// <summary>
        /// The setter keeps the key text as given and runs ParseKey to derive et, so the getter
        /// returns the assigned text rather than a reformatted key; for example, a PEF given "x/17"
        /// returns "x/17" and has et 17.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Z {
            get {
                if (!string.IsNullOrEmpty(this.recordKey)) {
                    return this.recordKey;
                }
                return this.FormatKey();
            }
            set {
                this.recordKey = value;
                this.ParseKey(value);
            }
        }
        
        /// <summary>
        /// This is an empty hook; UEF and WEF override it to fill contact, type, label and service
        /// from the parsed key parts and the stored code.
        /// </summary>
        public virtual void DB(object context) {
        }
        
        /// <summary>
        /// UEF and WEF override this callback to rebuild the stored code from the serialized type,
        /// label and service.
        /// </summary>
        public virtual void OnDeserialization(object sender) {
        }
    }
    
    /// <summary>
    /// Group record: its name and member list are serialized, and its key carries the numeric id
    /// after a slash.
    /// </summary>
    internal class PEF : OEF {
        
        public string name;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string I;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Z;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string AB;
        
        public List<string> members = new List<string>();
        
        /// <summary>
        /// Setting EntityName through the property makes entityType follow, subject to CRF.I.
        /// </summary>
        public PEF() {
            EntityName = "com.apple.contacts.Group";
        }
        
        /// <summary>
        /// Only the second slash-separated part is read: "x/17" gives et 17, "x/abc" gives et 0
        /// because TryParse writes 0 on failure, and a key without a slash leaves et unchanged.
        /// </summary>
        public override void ParseKey(string key) {
            string source = key;
            char[] separators = GOF.I(1);
            separators[0] = '/';
            string[] parts = source.Split(separators);
            if ((parts.Length>1)) {
                bool parsed = int.TryParse(parts[1], out this.et);
            }
        }
        
        /// <summary>
        /// Formats with the invariant culture, so et 42 gives "CG-42" whatever the current culture.
        /// </summary>
        public override string FormatKey() {
            System.Globalization.NumberFormatInfo formatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string format = "CG-{0}";
            object[] arguments = DPF.I(1);
            arguments[0] = this.et;
            return string.Format(formatInfo, format, arguments);
        }
    }
    
    /// <summary>
    /// Contact fields; XmlElement attributes supply serialized names that contain spaces, and
    /// fields without one are serialized under their own name.
    /// </summary>
    internal class QEF : OEF {
        
        [System.Xml.Serialization.XmlElementAttribute("first name")]
        public string firstname;
        
        [System.Xml.Serialization.XmlElementAttribute("middle name")]
        public string middlename;
        
        [System.Xml.Serialization.XmlElementAttribute("last name")]
        public string lastname;
        
        public string nickname;
        
        [System.Xml.Serialization.XmlElementAttribute("title")]
        public string prefix;
        
        public string suffix;
        
        [System.Xml.Serialization.XmlElementAttribute("job title")]
        public string jobtitle;
        
        [System.Xml.Serialization.XmlElementAttribute("company name")]
        public string companyname;
        
        public string department;
        
        [System.Xml.Serialization.XmlElementAttribute("last name yomi")]
        public string lastnameyomi;
        
        [System.Xml.Serialization.XmlElementAttribute("first name yomi")]
        public string firstnameyomi;
        
        [System.Xml.Serialization.XmlElementAttribute("middle name yomi")]
        public string middlenameyomi;
        
        public string notes;
        
        [System.ComponentModel.DefaultValueAttribute(typeof(DateTime), "")]
        public DateTime birthday;
        
        [System.Xml.Serialization.XmlElementAttribute("display as company")]
        public string displayascompany;
        
        public byte[] image;
        
        public QEF() {
        }
        
        /// <summary>
        /// The whole key must be an integer: "42" gives et 42, and anything else gives 0.
        /// </summary>
        public override void ParseKey(string key) {
            int.TryParse(key, out this.et);
        }
        
        /// <summary>
        /// Uses the same scheme as PEF's FormatKey with the "CO-" prefix, so et 42 gives "CO-42".
        /// </summary>
        public override string FormatKey() {
            System.Globalization.NumberFormatInfo formatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
            string format = "CO-{0}";
            object[] arguments = DPF.I(1);
            arguments[0] = this.et;
            return string.Format(formatInfo, format, arguments);
        }
    }
    
    internal class AFF : QEF {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string I;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Z;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string AB;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int ex;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string BB;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string CB;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime ey;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DateTime ez;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool fa;
        
        public AFF() {
            EntityName = "com.apple.contacts.Contact";
        }
        
        public string EB {
            get {
                return CMH.Z(this.I, firstname, middlename, lastname, prefix, suffix, true, DMH.I);
            }
            set {
                this.I = value;
            }
        }

        #region Nested Type: REF

        /// <summary>
        /// Base of a contact's multi-value entries; contact is filled by DB from I, the middle part
        /// of the entry's key.
        /// </summary>
        public class REF : OEF {

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string I;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public int fb;

            public string[] contact;

            public REF() {
            }

            /// <summary>
            /// A key is read only when it has exactly three slash-separated parts: "3/CO-12/99"
            /// gives fb 3, I "CO-12" and et 99, and any other count changes nothing.
            /// </summary>
            public override void ParseKey(string key) {

                string source = key;
                char[] separators = GOF.I(1);
                separators[0] = '/';
                string[] parts = source.Split(separators);
                if ((parts.Length==3)) {

                    int.TryParse(parts[0], out this.fb);
                    this.I = parts[1];
                    bool parsed = int.TryParse(parts[2], out this.et);
                }
            }

            public override string FormatKey() {

                System.Globalization.NumberFormatInfo formatInfo = System.Globalization.NumberFormatInfo.InvariantInfo;
                string format = "AA-{0}-{1}-{2}";
                object[] arguments = DPF.I(3);
                arguments[0] = this.fb;
                arguments[1] = this.I;
                arguments[2] = this.et;
                return string.Format(formatInfo, format, arguments);
            }
        }

        #endregion

        #region Nested Type: SEF

        public class SEF : REF {

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public int I;

            public SEF() {
            }
        }

        #endregion

        #region Nested Type: TEF
        public class TEF : REF {

            public string value;

            public TEF() {
            }
        }

        #endregion

        #region Nested Type: UEF

        public class UEF : REF {

            public string type;

            public string label;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string I;

            public UEF() {
            }

            /// <summary>
            /// A numeric code is cast to BFF without a range check, and other text is looked up as
            /// a DFF name ignoring case. A primary type writes its own name as type and CQF.I as
            /// label; an extra type or unresolved text writes "email" as type and keeps the text as
            /// label. For example, "whatsapp" gives type "whatsapp", "qq" gives type "email" with
            /// label "qq", and "home" gives type "email" with label "home".
            /// </summary>
            public override void DB(object context) {

                string[] contactKeys = new string[] {
                                base.I};
                this.contact = contactKeys;
                int typeCode;

                BFF labelType;
                if (int.TryParse(this.I, out typeCode)) {
                    labelType = ((BFF)(typeCode));
                }
                else {
                    labelType = DFF.I(this.I, true);
                }

                if ((labelType != BFF.I)) {

                    if (DFF.I(labelType)) {
                        this.label = CQF.I;
                        this.type = DFF.AB(labelType);
                    }
                    else {
                        this.type = DFF.AB(BFF.Z);
                        if (!string.Equals(this.type, this.I, StringComparison.CurrentCultureIgnoreCase)) {
                            this.label = this.I;
                        }
                        else {
                            this.label = DFF.AB(labelType);
                        }
                    }
                }
                else {

                    this.type = DFF.AB(BFF.Z);
                    if (!string.Equals(this.type, this.I, StringComparison.CurrentCultureIgnoreCase)) {
                        this.label = this.I;
                    }
                    else {
                        this.label = CQF.I;
                    }
                }
            }

            /// <summary>
            /// Runs only when type is non-empty. type, or else label, is matched case-sensitively
            /// as a DFF name. A match stores its number as text in I; with no match, a non-empty
            /// label is stored, and an empty one stores BFF.I's number. For example, type
            /// "whatsapp" stores BFF.JB's number, which DB maps back to type "whatsapp". Any
            /// exception stores the label.
            /// </summary>
            public override void OnDeserialization(object sender) {

                if (!string.IsNullOrEmpty(this.type)) {
                    try {
                        BFF labelType = DFF.I(this.type);

                        if ((labelType == BFF.I)) {
                            if (!string.IsNullOrEmpty(this.label)) {
                                labelType = DFF.I(this.label);
                            }

                        }

                        if (((labelType == BFF.I) 
                                    && string.IsNullOrEmpty(this.label))) {

                            this.I = ((int)(labelType)).ToString();
                        }
                        else {
                            if ((labelType != BFF.I)) {

                                this.I = ((int)(labelType)).ToString();
                            }
                            else {
                                if (string.IsNullOrEmpty(this.label)) {

                                    this.I = ((int)(labelType)).ToString();
                                }
                                else

                                    this.I = this.label;
                            }
                        }

                    }
                    catch {
                        this.I = this.label;
                    }
                }
            }
        }
        #endregion

        #region Nested Type: VEF

        public class VEF : UEF {

            public string value;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public int I;
            public VEF() {
            }
        }
        #endregion

        #region Nested Type: WEF

        public class WEF : UEF {

            public string user;

            public string service;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public int I;
            #region 构造函数(无参)
            public WEF() {
            }
            #endregion
            #region 方法:public override void DB(object context)
            /// <summary>
            /// A numeric code is cast to BFF; other text is matched exactly as a CFF label, and a
            /// miss gives default(BFF). Email, GoogleVoice and iPhoneFree write their DFF name as
            /// type, with CQF.I as service and label. BFF.I keeps the text as label, and as service
            /// if service is empty, under type "email". BFF.MB writes "google+" as label. Any other
            /// type keeps an existing type (else "email") and takes its CFF service name with label
            /// CQF.I, or the raw text as label when it has no service name; "weibo" gives service
            /// "weibo".
            /// </summary>
            public override void DB(object context) {
                string[] contactKeys = new string[] {
                                ((REF)this).I};
                this.contact = contactKeys;

                int typeCode;

                BFF serviceType;
                {
                    if (int.TryParse(base.I, out typeCode)) {
                        serviceType = ((BFF)(typeCode));
                    }
                    else {
                        serviceType = CFF.BB(base.I);
                    }
                }

                switch (serviceType) {
                    case BFF.Z:
                    case BFF.AB:
                    case BFF.BB:

                        this.type = DFF.AB(serviceType);
                        this.service = CQF.I;
                        this.label = CQF.I;
                        break;
                    case BFF.I:

                        this.label = base.I;
                        if (!string.IsNullOrEmpty(base.I)) {
                            if (string.IsNullOrEmpty(this.service)) {
                                this.service = base.I;
                            }
                        }
                        this.type = DFF.AB(BFF.Z);


                        break;
                    case BFF.MB:
                        this.label = DFF.AB(serviceType);
                        this.type = DFF.AB(BFF.Z);

                        break;
                    default:

                        if (string.IsNullOrEmpty(this.type)) {
                            this.type = CFF.CB(BFF.Z);
                        }
                        this.service = CFF.Z(serviceType);

                        if (!string.IsNullOrEmpty(this.service)) {
                            this.label = CQF.I;
                        }
                        else

                            this.label = base.I;


                        break;
                }
            }
            #endregion
            
            #region 主体:public override void OnDeserialization(object sender)
            /// <summary>
            /// Runs only when type is non-empty. A non-empty service is resolved with CFF.I.
            /// Otherwise label is matched as a CFF label, and a hit also fills service from CFF.Z,
            /// which can be null; with no label, type itself is matched. A result other than BFF.I
            /// stores its number in UEF.I, otherwise the label, or BFF.I's number when label is
            /// empty. Service "qzone" stores BFF.TB's number, which DB maps back to service
            /// "qzone".
            /// </summary>
            public override void OnDeserialization(object sender) {
                if (!string.IsNullOrEmpty(this.type)) {
                    try {
                        BFF serviceType=BFF.Z;

                        if (!string.IsNullOrEmpty(this.service)){
                            serviceType = CFF.I(this.service);
                        }
                        else if (!string.IsNullOrEmpty(this.label)) {
                            serviceType = CFF.BB(this.label);
                            if ((serviceType != BFF.I)) {
                                this.service = CFF.Z(serviceType);
                            }
                        }
                        else {
                            serviceType = CFF.BB(this.type);
                        }

                        if ((serviceType != BFF.I)){
                            base.I = ((int)(serviceType)).ToString();
                        }
                        else if (string.IsNullOrEmpty(this.label)) {
                            base.I = ((int)(serviceType)).ToString();
                        }
                        else {
                            base.I = this.label;
                        }
                    }
                    catch {

                        base.I = this.label;
                    }
                }
            }
            #endregion
        }
        #endregion

        #region Nested Type: XEF

        public class XEF : UEF {
            #region 变量:[System.ComponentModel.DefaultValueAttribute(typeof(DateTime), "")]public DateTime value;

            [System.ComponentModel.DefaultValueAttribute(typeof(DateTime), "")]
            public DateTime value;
            #endregion 
            #region 构造函数(无参)
            public XEF() {
            }
            #endregion
        }
        #endregion

        #region Nested Type: YEF

        public class YEF : UEF {

            public string address;

            public string country;

            public string state;

            public string city;

            public string street;

            [System.Xml.Serialization.XmlElementAttribute("postal code")]
            public string postcode;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string I;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string Z;
            public YEF() {
            }
        }
        #endregion

        #region Nested Type: ZEF

        public class ZEF : UEF {

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string I;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string Z;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string AB;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string BB;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string CB;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string DB;

            [System.Xml.Serialization.XmlIgnoreAttribute()]
            public string EB;
            #region 构造函数(无参)
            public ZEF() {
                // The OEF constructor has already set et by this point; this line replaces it with
                // a second random value from a freshly seeded generator.
                this.et = new System.Random(Guid.NewGuid().GetHashCode()).Next();
            }
            #endregion
        }
        #endregion
    }
}
