using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Numbers of the members of a text message thread, each kept once. New entries get the
    /// contact lookup of the list (NameLoader).
    /// </summary>
    public class MsgNumberInfoList : List<IMsgNumber>
    {
        private Action<IMsgNumber> nameLoader;

        /// <summary>
        /// Looks up the contact of a number when it is first read; set by the owning thread.
        /// </summary>
        public Action<IMsgNumber> NameLoader
        {
            get { return nameLoader; }
            set
            {
                nameLoader = value;
                foreach (IMsgNumber info in this)
                {
                    MsgNumberInfo numberInfo = info as MsgNumberInfo;
                    if (numberInfo != null)
                    {
                        numberInfo.SetNameLoader(value);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the numbers not yet in the list; null and empty entries are skipped.
        /// </summary>
        public void Add(string[] numbers)
        {
            CheckAddRange(numbers);
        }

        /// <summary>
        /// Adds the numbers not yet in the list (same text); null and empty entries are skipped.
        /// </summary>
        public void CheckAddRange(IEnumerable<string> numbers)
        {
            if (numbers == null)
            {
                return;
            }
            foreach (string number in numbers)
            {
                if (!string.IsNullOrEmpty(number) && IndexOf(number) < 0)
                {
                    base.Add(new MsgNumberInfo(number, nameLoader));
                }
            }
        }

        /// <summary>
        /// Removes every entry of the number; gives how many were removed.
        /// </summary>
        public int RemoveAll(string number)
        {
            return RemoveAll(info => info.Number == number);
        }

        public int IndexOf(string number)
        {
            return FindIndex(info => info.Number == number);
        }

        /// <summary>
        /// The numbers, in list order.
        /// </summary>
        public string[] ToNumbers()
        {
            return ConvertAll(info => info.Number).ToArray();
        }
    }
}
