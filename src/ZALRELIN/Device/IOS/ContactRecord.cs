/*
 * Holds one device contact's fields and converts them to and from the device's dictionary form.
 * FromNode reads named keys from a received node after the base has read its part. ToDictionary
 * starts from the base dictionary and writes the fields back under the same keys, removing the
 * image and birthday keys when those values are absent. A new record carries a random id until the
 * device's key replaces it through RefreshKeyString.
 */
using System;
using System.Collections.Generic;
using ZALRELIN.Serialization;

namespace ZALRELIN.Device.IOS
{
    public class ContactRecord : ContactRecordBase
    {
        public string fullName;
        public ContactName name;
        public string formalName;
        public byte[] pictureData;
        public string prefix;
        public string suffix;
        public string note;
        public string nickname;

        public string jobTitle;
        public string company;
        public string department;

        public DateTime birthday;
        public bool hasBirthday = false;
        public string givenPronunciation;
        public string familyPronunciation;

        public string accountname;
        public string picture;
        public DateTime createTime;
        public DateTime modifyTime;
        public int nameid;
        public string ringTone;

        public string middlePronunciation;
        public bool favorited;


        /// <summary>
        /// Shared by all instances; System.Random is not thread-safe, so the constructor takes a
        /// lock on it.
        /// </summary>
        private static readonly Random idRandom = new Random();

        /// <summary>
        /// Starts with a random id so each new record has an id before the device assigns the real
        /// one through RefreshKeyString.
        /// </summary>
        public ContactRecord()
        {
            lock (idRandom)
            {
                this.id = idRandom.Next();
            }
        }
        /// <summary>
        /// The key is the device id as decimal text; non-numeric text makes int.Parse throw
        /// FormatException.
        /// </summary>
        protected override void RefreshKeyString(string key)
        {
            id = int.Parse(key);
        }

        public override void FromNode(string keyStr, NSDictionary node)
        {
            base.FromNode(keyStr, node);
            name.First = NSDictionary.TryGetString(node, "first name");
            name.Middle = NSDictionary.TryGetString(node, "middle name");
            name.Last = NSDictionary.TryGetString(node, "last name");
            note = NSDictionary.TryGetString(node, "notes");
            nickname = NSDictionary.TryGetString(node, "nickname");
            suffix = NSDictionary.TryGetString(node, "suffix");
            prefix = NSDictionary.TryGetString(node, "title");
            // The image is kept as raw bytes; the cast throws if the node stores another type
            // under that key.
            if (node.ContainsKey("image"))
                pictureData = (byte[])node["image"];
            jobTitle = NSDictionary.TryGetString(node, "job title");
            company = NSDictionary.TryGetString(node, "company name");
            department = NSDictionary.TryGetString(node, "department");
            familyPronunciation = NSDictionary.TryGetString(node, "last name yomi");
            givenPronunciation = NSDictionary.TryGetString(node, "first name yomi");
            // Presence is recorded so that ToDictionary can drop the key later instead of writing
            // a default date.
            hasBirthday = node.ContainsKey("birthday");
            if (hasBirthday)
                birthday = (DateTime)node["birthday"];
        }
        public override object Clone()
        {
            // Adds no field copying of its own; the result is whatever the base clone produces,
            // cast back to ContactRecord.
            ContactRecord record = base.Clone() as ContactRecord;
            return record;
        }
        protected override NSDictionary ToDictionary()
        {
            NSDictionary dic = base.ToDictionary();
            // The name parts follow different write rules. First and last names go through
            // SetKeyPairValue, the pronunciations are written only when not null, and the middle
            // name uses TrySetString.
            SetKeyPairValue(dic, "first name", name.First);
            SetKeyPairValue(dic, "last name", name.Last);
            NSDictionary.TrySetNotNullString(dic, "last name yomi", familyPronunciation);
            NSDictionary.TrySetNotNullString(dic, "first name yomi", givenPronunciation);
            NSDictionary.TrySetString(dic, "middle name", name.Middle);

            // A cleared picture removes any image carried over from the base dictionary.
            if (pictureData != null)
                NSDictionary.TrySetValue(dic, "image", pictureData);
            else if (dic.ContainsKey("image"))
            {
                dic.Remove("image");
            }

            SetKeyPairValue(dic, "notes", note);
            SetKeyPairValue(dic, "nickname", nickname);
            SetKeyPairValue(dic, "suffix", suffix);
            SetKeyPairValue(dic, "title", prefix);
            SetKeyPairValue(dic, "job title", jobTitle);
            SetKeyPairValue(dic, "company name", company);
            SetKeyPairValue(dic, "department", department);

            if (hasBirthday)
                NSDictionary.TrySetValue(dic, "birthday", birthday);
            else if (dic.ContainsKey("birthday"))
                dic.Remove("birthday");
            return dic;
        }
        /// <summary>
        /// A key already in the dictionary is always rewritten, so a cleared field replaces the
        /// stored value. A missing key is added only for a non-null value. Example: note null with
        /// an existing notes key goes through TrySetValue; note null with no notes key adds
        /// nothing.
        /// </summary>
        void SetKeyPairValue(NSDictionary dic, string key, string v)
        {
            if (dic.ContainsKey(key))
            {
                NSDictionary.TrySetValue(dic, key, v);
            }
            else
                NSDictionary.TrySetNotNullString(dic, key, v);
        }

    }

}
