using System;

namespace ZALRELIN.Device.IOS {
  #region PropertyKind
  #region PropertyLabel
  /// <summary>
  /// PropertyLabel
  /// </summary>
  public interface IPropertyLabel {
    /// <summary>
    /// LabelName
    /// </summary>
    string LabelName { get; }
    /// <summary>
    /// Name
    /// </summary>
    string Name { get; }
    /// <summary>
    /// LabelType
    /// </summary>
    PropertyLabelType LabelType { get; }
    /// <summary>
    /// PropertyLabelKind
    /// </summary>
    PropertyLabelKind Kind { get; }
  }
  /// <summary>
  /// PropertyLabelKind. Bit flags: a label lookup gives the kinds it accepts and a label matches
  /// when it shares a bit with them (None matches nothing).
  /// </summary>
  [Flags]
  public enum PropertyLabelKind {
    None = 0,
    /// <summary>
    /// A label the user typed.
    /// </summary>
    Custom = 0x1,
    RelatedName = 0x2,
    /// <summary>
    /// A label found by its name: the lookups by name (and the labels they add) take only these.
    /// </summary>
    System = 0x4,
    /// <summary>
    /// A built-in label, found by its id within its type.
    /// </summary>
    User = 0x8,
  }
  /// <summary>
  /// PropertyLabelType. Bit flags: the kind of property a label applies to; a label lookup by
  /// name matches on any shared bit, a lookup by id on the exact type (ids repeat across types).
  /// </summary>
  [Flags]
  public enum PropertyLabelType {
    None = 0,
    Phone = 0x1,
    Email = 0x2,
    Address = 0x4,
    UrlAddress = 0x8,
    Date = 0x10,
    InstantMessages = 0x20,
    InstantMessageService = 0x40,
    Organization = 0x80,
    Relationship = 0x100,
    /// <summary>
    /// Every kind of property: a label read from the device under a name the table lacks.
    /// </summary>
    All = Phone | Email | Address | UrlAddress | Date | InstantMessages | InstantMessageService | Organization | Relationship,
    Label = 0x200,
    PrimaryLabel = 0x400,
    BadPrimaryLabel = 0x800,
  }
  #endregion
  /// <summary>
  /// Unknown is ordinal 0, so an uninitialized PropertyKind reads as Unknown rather than as a real
  /// kind such as EmailAddress.
  /// </summary>
  public enum PropertyKind {
    /// <summary>
    /// The members take implicit ordinals from Unknown = 0 through Social = 9. Reordering them
    /// changes every stored or exchanged numeric kind.
    /// </summary>
    Unknown,
    /// <summary>
    /// EmailAddress
    /// </summary>
    EmailAddress,
    /// <summary>
    /// PhoneNumber
    /// </summary>
    PhoneNumber,
    /// <summary>
    /// StreetAddress
    /// </summary>
    StreetAddress,
    /// <summary>
    /// Url
    /// </summary>
    Url,
    /// <summary>
    /// RelatedName
    /// </summary>
    RelatedName,
    /// <summary>
    /// IM
    /// </summary>
    IM,
    /// <summary>
    /// Date
    /// </summary>
    Date,
    /// <summary>
    /// RingTone
    /// </summary>
    RingTone,
    /// <summary>
    /// Social
    /// </summary>
    Social,
  }
  /// <summary>
  /// ContactRecordType
  /// </summary>
  public enum ContactRecordType {
    /// <summary>
    /// Contact
    /// </summary>
    Contact,
    /// <summary>
    /// Group
    /// </summary>
    Group,
    /// <summary>
    /// EmailAddress
    /// </summary>
    EmailAddress,
    /// <summary>
    /// PhoneNumber
    /// </summary>
    PhoneNumber,
    /// <summary>
    /// StreetAddress
    /// </summary>
    StreetAddress,
    /// <summary>
    /// Url
    /// </summary>
    Url,
    /// <summary>
    /// RelatedName
    /// </summary>
    RelatedName,
    /// <summary>
    /// IM
    /// </summary>
    IM,
    /// <summary>
    /// Date
    /// </summary>
    Date,
    /// <summary>
    /// Unknown
    /// </summary>
    Unknown,
  }
  /// <summary>
  /// SubPropertyKind
  /// </summary>
  public enum SubPropertyKind {
    /// <summary>
    /// UserName
    /// </summary>
    UserName,
    /// <summary>
    /// Service
    /// </summary>
    Service,
    /// <summary>
    /// Country
    /// </summary>
    Country,
    /// <summary>
    /// Street
    /// </summary>
    Street,
    /// <summary>
    /// ZIP
    /// </summary>
    ZIP,
    /// <summary>
    /// State
    /// </summary>
    State,
    /// <summary>
    /// City
    /// </summary>
    City,
    /// <summary>
    /// CountryCode
    /// </summary>
    CountryCode,
    /// <summary>
    /// Url
    /// </summary>
    Url,
  }
  /// <summary>
  /// IProperty
  /// </summary>
  public interface IProperty {
    /// <summary>
    /// Id
    /// </summary>
    IPropertyId Id { get; }
    /// <summary>
    /// Label
    /// </summary>
    string Label { get; set; }
    /// <summary>
    /// Primary
    /// </summary>
    int Primary { get; set; }
  }
  /// <summary>
  /// IPropertyId
  /// </summary>
  public interface IPropertyId {
    /// <summary>
    /// ContactId
    /// </summary>
    int ContactId { get; }
    /// <summary>
    /// Kind
    /// </summary>
    PropertyKind Kind { get; }
    /// <summary>
    /// Identifier
    /// </summary>
    int Identifier { get; }
  }
  /// <summary>
  /// IStringProperty
  /// </summary>
  public interface IStringProperty : IProperty {
    /// <summary>
    /// Value
    /// </summary>
    string Value { get; set; }
  }
  /// <summary>
  /// IDateProperty carries a DateTime value where IStringProperty carries a string. Both share Id,
  /// Label and Primary through IProperty.
  /// </summary>
  public interface IDateProperty : IProperty {
    /// <summary>
    /// Value
    /// </summary>
    DateTime Value { get; set; }
  }
  /// <summary>
  /// ISubProperty
  /// </summary>
  public interface ISubProperty {
    /// <summary>
    /// PropertyId
    /// </summary>
    IPropertyId PropertyId { get; }
    /// <summary>
    /// SubPropertyKind
    /// </summary>
    SubPropertyKind Kind { get; }
    /// <summary>
    /// Value
    /// </summary>
    string Value { get; set; }
  }
  #endregion


  #region ContactInfo

  #region IPictureInfo
  /// <summary>
  /// IPictureInfo
  /// </summary>
  public interface IPictureInfo {
    /// <summary>
    /// ConatctId
    /// </summary>
    int ConatctId { get; }
    /// <summary>
    /// FullSizePictureData
    /// </summary>
    byte[] FullSizePictureData { get; set; }
    /// <summary>
    /// CropX
    /// </summary>
    int CropX { get; set; }
    /// <summary>
    /// CropY
    /// </summary>
    int CropY { get; set; }
    /// <summary>
    /// CropWidth;
    /// </summary>
    int CropWidth { get; set; }    /// <summary>
    /// ThumbnailImageData
    /// </summary>
    byte[] ThumbnailImageData { get; }
  }
  #endregion

  #region IStoreInfo
  /// <summary>
  /// StoreType
  /// </summary>
  public enum StoreType {
    /// <summary>
    /// Device
    /// </summary>
    Device,
    /// <summary>
    /// Sync
    /// </summary>
    Sync,
  }
  /// <summary>
  /// IStoreInfo
  /// </summary>
  public interface IStoreInfo {
    /// <summary>
    /// Id
    /// </summary>
    int Id { get; }
    /// <summary>
    /// Name
    /// </summary>
    string Name { get; }
    /// <summary>
    /// Service
    /// </summary>
    string Service { get; }
    /// <summary>
    /// Type
    /// </summary>
    StoreType Type { get; }
  }
  #endregion

  #region IContactGroupInfo
  /// <summary>
  /// IContactGroupInfo
  /// </summary>
  public interface IContactGroupInfo {
    /// <summary>
    /// Id
    /// </summary>
    int Id { get; }
    /// <summary>
    /// StoreId
    /// </summary>
    int StoreId { get; }
    /// <summary>
    /// Name
    /// </summary>
    string Name { get; set; }
    /// <summary>
    /// Note
    /// </summary>
    string Note { get; set; }
  }
  #endregion

  #region IContactInfo
  /// <summary>
  /// IContactInfo
  /// </summary>
  public interface IContactInfo {
    /// <summary>
    /// Id
    /// </summary>
    int Id { get; }
    /// <summary>
    /// StoreId
    /// </summary>
    int StoreId { get; }
    /// <summary>
    /// GivenName
    /// </summary>
    string GivenName { get; set; }
    /// <summary>
    /// MiddleName
    /// </summary>
    string MiddleName { get; set; }
    /// <summary>
    /// FamilyName
    /// </summary>
    string FamilyName { get; set; }
    /// <summary>
    /// CreateTime
    /// </summary>
    DateTime CreateTime { get; set; }
    /// <summary>
    /// ModifyTime
    /// </summary>
    DateTime ModifyTime { get; set; }
    /// <summary>
    /// Prefix
    /// </summary>
    string Prefix { get; set; }
    /// <summary>
    /// Suffix
    /// </summary>
    string Suffix { get; set; }
    /// <summary>
    /// GivenPronunciation
    /// </summary>
    string GivenPronunciation { get; set; }
    /// <summary>
    /// FamilyPronunciation
    /// </summary>
    string FamilyPronunciation { get; set; }
    /// <summary>
    /// MiddlePronunciation
    /// </summary>
    string MiddlePronunciation { get; set; }
    /// <summary>
    /// Favorited
    /// </summary>
    bool Favorited { get; set; }
    /// <summary>
    /// Note
    /// </summary>
    string Note { get; set; }
    /// <summary>
    /// Nickname
    /// </summary>
    string Nickname { get; set; }
    /// <summary>
    /// JobTitle
    /// </summary>
    string JobTitle { get; set; }
    /// <summary>
    /// Company
    /// </summary>
    string Company { get; set; }
    /// <summary>
    /// Department
    /// </summary>
    string Department { get; set; }
    /// <summary>
    /// Birthday
    /// </summary>
    DateTime Birthday { get; set; }
  }
  #endregion
  #endregion

  #region IContactDB
  /// <summary>
  /// IContactDB
  /// </summary>
  public interface IContactDB : IBatchDB {
    #region StoreInfo
    /// <summary>
    /// GetStores
    /// </summary>
    /// <returns></returns>
    IStoreInfo[] GetStores();
    /// <summary>
    /// GetStore
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IStoreInfo GetStore(int id);
    #endregion

    #region ALL
    /// <summary>
    /// Clear
    /// </summary>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool Clear(IProgress progress);
    /// <summary>
    /// GetCount
    /// </summary>
    /// <param name="count"></param>
    /// <returns></returns>
    bool GetCount(out int count);
    /// <summary>
    /// GetAllSize
    /// </summary>
    /// <param name="size"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool GetSize(out long size, IProgress progress);
    #endregion

    #region Property
    /// <summary>
    /// GetProperties
    /// </summary>
    /// <param name="contactId"></param>
    /// <returns></returns>
    IProperty[] GetPropertys(int contactId);
    /// <summary>
    /// GetPropertys
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="kind"></param>
    /// <returns></returns>
    IProperty[] GetPropertys(int contactId, PropertyKind kind);
    /// <summary>
    /// GetProperty
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IProperty GetProperty(IPropertyId id);
    #region SubProperty
    /// <summary>
    /// GetSubPropertys
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    ISubProperty[] GetSubPropertys(IPropertyId id);
    /// <summary>
    /// GetSubProperty
    /// </summary>
    /// <param name="propertyId"></param>
    /// <param name="kind"></param>
    /// <returns></returns>
    ISubProperty GetSubProperty(IPropertyId propertyId, SubPropertyKind kind);
    /// <summary>
    /// DeleteProperty
    /// </summary>
    /// <param name="id"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeleteProperty(IPropertyId id, IProgress progress);
    /// <summary>
    /// EditProperty
    /// </summary>
    /// <param name="property"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditProperty(IProperty property, IProgress progress);
    /// <summary>
    /// BeginAddProperty
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="propertyKind"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    bool BeginAddProperty(int contactId, PropertyKind propertyKind, out IPropertyId id);
    /// <summary>
    /// EndAddProperty
    /// </summary>
    /// <param name="id"></param>
    /// <param name="fixedId"></param>
    /// <returns></returns>
    bool EndAddProperty(IPropertyId id, out IPropertyId fixedId);
    /// <summary>
    /// AddSubProperty
    /// </summary>
    /// <param name="propertyId"></param>
    /// <param name="kind"></param>
    /// <returns></returns>
    bool AddSubProperty(IPropertyId propertyId, SubPropertyKind kind, out ISubProperty property);
    /// <summary>
    /// DeleteSubProperty
    /// </summary>
    /// <param name="id"></param>
    /// <param name="kind"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeleteSubProperty(IPropertyId id, SubPropertyKind kind, IProgress progress);
    /// <summary>
    /// EditSubProperty
    /// </summary>
    /// <param name="subProperty"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditSubProperty(ISubProperty subProperty, IProgress progress);
    #endregion
    #endregion

    #region Contact
    /// <summary>
    /// GetContacts
    /// </summary>
    /// <returns></returns>
    IContactInfo[] GetContacts();
    /// <summary>
    /// GetContact
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IContactInfo GetContact(int id);
    /// <summary>
    /// EditContact
    /// </summary>
    /// <param name="contact"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditContact(IContactInfo contact, IProgress progress);
    /// <summary>
    /// DeleteContact
    /// </summary>
    /// <param name="contactId"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeleteContact(int contactId, IProgress progress);
    /// <summary>
    /// BeginAddContact
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    bool BeginAddContact(int storeId, out int id);
    /// <summary>
    /// EndAddContact
    /// </summary>
    /// <param name="id"></param>
    /// <param name="fixedId"></param>
    /// <returns></returns>
    bool EndAddContact(int id, out int fixedId);
    #region Picture
    /// <summary>
    /// GetPicture
    /// </summary>
    /// <param name="conatctId"></param>
    /// <returns></returns>
    IPictureInfo GetPicture(int conatctId);
    /// <summary>
    /// EditPicture
    /// </summary>
    /// <param name="pictureInfo"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditPicture(IPictureInfo pictureInfo, IProgress progress);
    /// <summary>
    /// DeletePicture
    /// </summary>
    /// <param name="pictureId"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeletePicture(int pictureId, IProgress progress);
    /// <summary>
    /// BeginAddPicture
    /// </summary>
    /// <param name="contactId"></param>
    /// <returns></returns>
    bool BeginAddPicture(int contactId);
    #endregion
    #region Group
    /// <summary>
    /// GetGroups
    /// </summary>
    /// <returns></returns>
    IContactGroupInfo[] GetGroups();
    /// <summary>
    /// GetGroup
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    IContactGroupInfo GetGroup(int id);
    /// <summary>
    /// GetGroupMembers
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    int[] GetGroupMembers(int id);
    /// <summary>
    /// AddGroupMember
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="memberId"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool AddGroupMember(int groupId, int memberId, IProgress progress);
    /// <summary>
    /// RemoveGroupMember
    /// </summary>
    /// <param name="groupId"></param>
    /// <param name="memberId"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool RemoveGroupMember(int groupId, int memberId, IProgress progress);
    /// <summary>
    /// EditGroup
    /// </summary>
    /// <param name="group"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditGroup(IContactGroupInfo group, IProgress progress);
    /// <summary>
    /// DeleteGroup
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    bool DeleteGroup(int id);
    /// <summary>
    /// BeginAddGroup
    /// </summary>
    /// <param name="storeId"></param>
    /// <returns></returns>
    bool BeginAddGroup(int storeId, out int id);
    /// <summary>
    /// EndAddGroup
    /// </summary>
    /// <param name="id"></param>
    /// <param name="fixedId"></param>
    /// <returns></returns>
    bool EndAddGroup(int id, out int fixedId);
    #endregion
    #region Label
    /// <summary>
    /// GetPropertyLabels
    /// </summary>
    /// <returns></returns>
    IPropertyLabel[] GetPropertyLabels();
    /// <summary>
    /// GetPropertyLabel
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    IPropertyLabel GetPropertyLabel(string name);
    /// <summary>
    /// AddPropertyLabel
    /// </summary>
    /// <param name="name"></param>
    /// <param name="label"></param>
    /// <returns></returns>
    bool AddPropertyLabel(string name, out IPropertyLabel label);
    /// <summary>
    /// EditPropertyLabel
    /// </summary>
    /// <param name="label"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool EditPropertyLabel(IPropertyLabel label, IProgress progress);
    /// <summary>
    /// DeletePropertyLabel
    /// </summary>
    /// <param name="name"></param>
    /// <param name="progress"></param>
    /// <returns></returns>
    bool DeletePropertyLabel(string name, IProgress progress);
    #endregion
    #endregion
  }
  #endregion
}
