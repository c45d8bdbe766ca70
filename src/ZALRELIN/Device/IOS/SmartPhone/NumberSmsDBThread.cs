/*
 * Pairs a number string with an SmsDBThread; both are set in the constructor and exposed
 * read-only.
 */
namespace ZALRELIN.Device.IOS.SmartPhone
{
    public class NumberSmsDbThread
    {
        /// <summary>
        /// The constructor always overwrites this initial value, so passing null yields a null
        /// Number.
        /// </summary>
        private string m_number = string.Empty;
        private SmsDBThread m_smsDbThread;
        public NumberSmsDbThread(string number, SmsDBThread smsDBThread)
        {
            this.m_number = number;
            this.m_smsDbThread = smsDBThread;
        }

        public string Number
        {
            get
            {
                return m_number;
            }
        }

        public SmsDBThread SmsDBThread
        {
            get
            {
                return m_smsDbThread;
            }
        }
    }
}
