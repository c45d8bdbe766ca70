using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// A number of a thread or a call with its contact. The contact is looked up once, the first
    /// time its id, name or picture is read, by the loader its list was given.
    /// </summary>
    public class MsgNumberInfo : IMsgNumber
    {
        private readonly string number;
        private int contactId;
        private string contactName;
        private BaseThumbnailImage headImage;
        private Action<IMsgNumber> nameLoader;

        public MsgNumberInfo(string number, Action<IMsgNumber> nameLoader)
        {
            this.number = number;
            this.nameLoader = nameLoader;
        }

        public string Number
        {
            get { return number; }
        }

        public int ContactId
        {
            get { EnsureName(); return contactId; }
            set { contactId = value; }
        }

        public string ContactName
        {
            get { EnsureName(); return contactName; }
            set { contactName = value; }
        }

        public BaseThumbnailImage HeadImage
        {
            get { EnsureName(); return headImage; }
            set { headImage = value; }
        }

        internal void SetNameLoader(Action<IMsgNumber> loader)
        {
            nameLoader = loader;
        }

        private void EnsureName()
        {
            Action<IMsgNumber> loader = nameLoader;
            if (loader != null)
            {
                // Cleared first, so the loader may read the values it sets.
                nameLoader = null;
                loader(this);
            }
        }
    }
}
