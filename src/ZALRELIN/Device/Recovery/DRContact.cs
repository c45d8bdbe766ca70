using System.Collections.Generic;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// A person of the address book (a row of ABPerson in AddressBook.sqlitedb) found by
    /// <see cref="IOSDBRecover"/>, with its multi-values and its picture. The picture and the
    /// address parts live in native memory that stays valid during the callback that receives the
    /// person, so they are read there.
    /// </summary>
    public unsafe class DRContact
    {
        public DRContact()
        {
            vContactFields = new List<DRContactProperty>();
            vContactAddress = new List<DRContactAddressProperty>();
        }

        /// <summary>ROWID of the person.</summary>
        public int RowID { get; internal set; }

        /// <summary>True when the row is no longer in the table (read from freed pages).</summary>
        public bool Deleted { get; internal set; }

        public string FirstName { get; internal set; }

        public string LastName { get; internal set; }

        public string MidddleName { get; internal set; }

        public string FirstPhonetic { get; internal set; }

        public string LastPhonetic { get; internal set; }

        public string PrefixName { get; internal set; }

        public string SuffixName { get; internal set; }

        public string Nickname { get; internal set; }

        public string JobTitle { get; internal set; }

        public string Department { get; internal set; }

        public string Company { get; internal set; }

        public string Note { get; internal set; }

        /// <summary>The birthday as invariant date text (e.g. "1980-05-17T00:00:00"); null when none.</summary>
        public string Birthday { get; internal set; }

        /// <summary>Seconds since 2001.</summary>
        public double CreationDate { get; internal set; }

        /// <summary>Seconds since 2001.</summary>
        public double ModificationDate { get; internal set; }

        /// <summary>The picture (AddressBookImages.sqlitedb); null when the person has none.</summary>
        public DRStreamBuffer* imagestream { get; internal set; }

        /// <summary>Phone numbers, e-mails, web sites, dates, related names, instant message accounts and social profiles.</summary>
        public List<DRContactProperty> vContactFields { get; internal set; }

        public List<DRContactAddressProperty> vContactAddress { get; internal set; }
    }
}
