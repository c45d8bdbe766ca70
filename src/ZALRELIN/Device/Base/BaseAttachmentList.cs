using System;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Attachments of one message. They are read and written together with their message, so
    /// the list itself looks items up by record id and removes them through the attachment
    /// interface.
    /// </summary>
    public abstract class BaseAttachmentList<T, TI> : DataItemList<T, TI>
        where T : class, TI, ILocalAttachment, IAttachment
        where TI : class
    {
        /// <summary>
        /// The attachment whose record id equals the given id (an int, or anything that converts
        /// to one); null when none has it.
        /// </summary>
        public IAttachment Find(object id)
        {
            if (id == null)
            {
                return null;
            }
            int key;
            try
            {
                key = Convert.ToInt32(id);
            }
            catch (FormatException)
            {
                return null;
            }
            catch (InvalidCastException)
            {
                return null;
            }
            foreach (T item in this)
            {
                if (item.AttachmentRecord.id == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the attachment when it belongs to this list; false for any other object.
        /// </summary>
        public bool Remove(IAttachment item)
        {
            T attachment = item as T;
            if (attachment == null)
            {
                return false;
            }
            return base.Remove(attachment);
        }
    }
}
