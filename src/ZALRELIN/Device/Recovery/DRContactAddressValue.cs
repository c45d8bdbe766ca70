using System;
using System.Runtime.InteropServices;

namespace ZALRELIN.Device.Recovery
{
    /// <summary>
    /// The parts of a recovered postal address (the ABMultiValueEntry values of the address). It
    /// lives in native memory, so its texts are zero-terminated UTF-16 there; a part the address
    /// lacks reads as null.
    /// </summary>
    public struct DRContactAddressValue
    {
        internal IntPtr street;
        internal IntPtr subLocality;
        internal IntPtr city;
        internal IntPtr state;
        internal IntPtr zip;
        internal IntPtr country;
        internal IntPtr countryCode;

        public string Street
        {
            get { return Text(street); }
        }

        public string SubLocality
        {
            get { return Text(subLocality); }
        }

        public string City
        {
            get { return Text(city); }
        }

        public string State
        {
            get { return Text(state); }
        }

        public string ZIP
        {
            get { return Text(zip); }
        }

        public string Country
        {
            get { return Text(country); }
        }

        public string CountryCode
        {
            get { return Text(countryCode); }
        }

        private static string Text(IntPtr text)
        {
            return text == IntPtr.Zero ? null : Marshal.PtrToStringUni(text);
        }
    }
}
