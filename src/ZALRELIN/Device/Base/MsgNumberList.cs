using System;
using System.Collections.Generic;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Numbers (account ids) of the members of a chat thread, each kept once.
    /// </summary>
    public class MsgNumberList : List<string>
    {
        /// <summary>
        /// Adds the numbers not yet in the list; null and empty entries are skipped.
        /// </summary>
        public void Add(string[] numbers)
        {
            if (numbers == null)
            {
                return;
            }
            foreach (string number in numbers)
            {
                if (!string.IsNullOrEmpty(number) && !Contains(number))
                {
                    base.Add(number);
                }
            }
        }
    }
}
