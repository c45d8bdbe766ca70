/*
 * Plain data holders that ContactDB fills from the contact database and hands out through its
 * interfaces: contacts, groups, multi-value property ids and values, and stores. None of them
 * talks to the database. Changes to their settable properties reach it only when the object is
 * passed back to a ContactDB edit method, which reads the values field by field. Ids, store ids
 * and property ids are fixed at construction, so a different identity needs a new object.
 */
using System;

namespace ZALRELIN.Device.IOS.SmartPhone
{
    #region Account Implements
    /// <summary>
    /// Name fields start as empty strings, the other strings as null, and DateTime fields as
    /// DateTime.MinValue until ContactDB sets them; EditContact reads a MinValue birthday as no
    /// birthday.
    /// </summary>
    class CContactInfo : IContactInfo
    {
        int _id;
        string _givenName = string.Empty;
        string _middleName = string.Empty;
        string _familyName = string.Empty;
        DateTime _createTime;
        DateTime _modifyTime;
        string _prefix;
        string _suffix;
        string _givenPronunciation;
        string _familyPronunciation;
        string _middlePronunciation;
        /// <summary>
        /// ContactDB's queries have no column for this, so it stays false for contacts read there.
        /// </summary>
        bool _isFavorite;
        string _note;
        string _nickname;
        string _jobTitle;
        string _company;
        string _department;
        DateTime _birthday;
        /// <summary>
        /// Store the contact belongs to; fixed at construction and written back as StoreID by
        /// EditContact.
        /// </summary>
        int _storeId;
        public CContactInfo(int id,int storeId)
        {
            _id = id;
            _storeId = storeId;
        }
        #region IContactInfo Members

        public int Id
        {
            get { return _id; }
        }

        public string GivenName
        {
            get
            {
                return _givenName;
            }
            set
            {
                _givenName = value;
            }
            
        }

        public string MiddleName
        {
            get
            {
                return _middleName;
            }
            set
            {
                _middleName = value;
            }
            
        }

        public string FamilyName
        {
            get
            {
                return _familyName;
            }
            set
            {
                _familyName = value;
            }
            
        }

        /// <summary>
        /// EditContact does not write this value back; it sets CreationDate to the current time
        /// instead.
        /// </summary>
        public DateTime CreateTime
        {
            get
            {
                return _createTime;
            }
            set
            {
                _createTime = value;
            }
            
        }

        public DateTime ModifyTime
        {
            get
            {
                return _modifyTime;
            }
            set
            {
                _modifyTime = value;
            }
            
        }

        public string Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                _prefix = value;
            }
            
        }

        public string Suffix
        {
            get
            {
                return _suffix;
            }
            set
            {
                _suffix = value;
            }
            
        }

        public string GivenPronunciation
        {
            get
            {
                return _givenPronunciation;
            }
            set
            {
                _givenPronunciation = value;
            }
            
        }

        public string FamilyPronunciation
        {
            get
            {
                return _familyPronunciation;
            }
            set
            {
                _familyPronunciation = value;
            }
            
        }

        public string MiddlePronunciation
        {
            get
            {
                return _middlePronunciation;
            }
            set
            {
                _middlePronunciation = value;
            }
        }

        public bool Favorited
        {
            get
            {
                return _isFavorite;
            }
            set
            {
                _isFavorite = value;
            }
            
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
            
        }

        public string Nickname
        {
            get
            {
                return _nickname;
            }
            set
            {
                _nickname = value;
            }
            
        }

        public string JobTitle
        {
            get
            {
                return _jobTitle;
            }
            set
            {
                _jobTitle = value;
            }
            
        }

        public string Company
        {
            get
            {
                return _company;
            }
            set
            {
                _company = value;
            }
            
        }

        public string Department
        {
            get
            {
                return _department;
            }
            set
            {
                _department = value;
            }
            
        }

        /// <summary>
        /// DateTime.MinValue here means no birthday, both when read and when EditContact writes it.
        /// </summary>
        public DateTime Birthday
        {
            get
            {
                return _birthday;
            }
            set
            {
                _birthday = value;
            }
            
        }

        public int StoreId
        {
            get
            {
                return this._storeId;
            }
        }
        #endregion
    }
    #endregion

    #region ContactGroup Implents

    /// <summary>
    /// Note is kept only in memory; ContactDB passes an empty note and writes only Name and
    /// StoreId.
    /// </summary>
    class CContactGroupInfo : IContactGroupInfo
    {
        int _id;
        string _name;
        string _note;
        int _storeId;
        public CContactGroupInfo(int id, string cname, string cnote, int storeId)
        {
            _id = id;
            _name = cname;
            _note = cnote;
            _storeId = storeId;
        }

        #region IGroupInfo Members

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
            
        }

        public string Note
        {
            get
            {
                return _note;
            }
            set
            {
                _note = value;
            }
            
        }

        public int StoreId
        {
            get
            {
                return this._storeId;
            }
        }
        #endregion
    }
    #endregion

    #region Property Implements

    /// <summary>
    /// Identifies one ABMultiValue row by contact, kind and identifier. The identifier is unique
    /// only within a contact and kind, as BeginAddProperty numbers rows per pair.
    /// </summary>
    class CPropertyId : IPropertyId
    {
        /// <summary>
        /// Exposed as ContactId; ContactDB stores the contact's ROWID here.
        /// </summary>
        int _accountId;
        PropertyKind _kind;
        int _identifier;

        public CPropertyId(int accountId, PropertyKind kind, int identifier)
        {
            _accountId = accountId;
            _kind = kind;
            _identifier = identifier;
        }
        #region IPropertyId Members

        public int ContactId
        {
            get { return _accountId; }
        }

        public PropertyKind Kind
        {
            get { return _kind; }
        }

        public int Identifier
        {
            get { return _identifier; }
        }

        #endregion
    }
    /// <summary>
    /// Shared part of date and string properties. Label holds the lowercased text ContactDB reads
    /// from the label table, or empty for none, and EditProperty turns it back into a table
    /// position. ContactDB sets Primary to int.MinValue and does not store it.
    /// </summary>
    class CPropertyTemplate : IProperty
    {
        IPropertyId _id;
        string _label = string.Empty;
        int _primary;

        public CPropertyTemplate(IPropertyId id, string clabel, int cprimary)
        {
            _id = id;
            _label = clabel;
            _primary = cprimary;
        }

        #region IProperty Members

        public IPropertyId Id
        {
            get { return _id; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        public int Primary
        {
            get
            {
                return _primary;
            }
            set
            {
                _primary = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// Used for PropertyKind.Date rows; EditProperty casts to IDateProperty for that kind, so a
    /// Date property passed in must implement it, as this class does.
    /// </summary>
    class CDatePropertyInfo : CPropertyTemplate, IDateProperty
    {
        /// <summary>
        /// Starts at DateTime.MinValue until the constructor sets the parsed date.
        /// </summary>
        DateTime _value= DateTime.MinValue;

        public CDatePropertyInfo(IPropertyId id, string clabel, int cprimary, DateTime cvalue)
            : base(id, clabel, cprimary)
        {
            _value = cvalue;
        }


        #region IDateProperty Members

        public DateTime Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion
    }
    /// <summary>
    /// Used for every kind other than Date; a NULL or non-text value column reaches it as null.
    /// </summary>
    class CStringPropertyInfo : CPropertyTemplate, IStringProperty
    {
        string _value = string.Empty;

        public CStringPropertyInfo(IPropertyId id, string clabel, int cprimary, string cvalue)
            : base(id, clabel, cprimary)
        {
            _value = cvalue;
        }

        #region IStringProperty Members

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        #endregion
    }

    #endregion

    #region store Implement
    /// <summary>
    /// Read-only view of an ABStore row. ContactDB fills Name and Service from the same column, and
    /// Type is Sync or Device according to the SyncData flag.
    /// </summary>
    class CStoreInfo : IStoreInfo
    {
        int _id;
        string _name;
        string _service;
        StoreType _type;

        public CStoreInfo(int id, string cname, string cservice, StoreType ctype)
        {
            _id = id;
            _name = cname;
            _service = cservice;
            _type = ctype;
        }

        #region IStoreInfo Members

        public int Id
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Service
        {
            get { return _service; }
        }

        public StoreType Type
        {
            get { return _type; }
        }

        #endregion
    }

    #endregion

}
