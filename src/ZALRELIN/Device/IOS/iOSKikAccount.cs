/*
 * Holds the Kik account details as plain settable fields. KikManager creates it empty, and nothing
 * here fills it.
 */
namespace ZALRELIN.Device.IOS
{
    using System;
    using ZALRELIN.Device;

    internal class iOSKikAccount : IKikAccount
    {
        private String userName;

        private String email;

        private String phoneNumber;

        private string firstName;

        private String lastName;

        private DateTime loginTime;

        public iOSKikAccount()
        {
        }

        public String UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }

        public String Email
        {
            get { return this.email; }
            set { this.email = value; }
        }

        public String PhoneNumber
        {
            get { return this.phoneNumber; }
            set { this.phoneNumber = value; }
        }

        public String FirstName
        {
            get { return this.firstName; }
            set { this.firstName = value; }
        }

        public String LastName
        {
            get { return this.lastName; }
            set { this.lastName = value; }
        }

        public String FullName
        {
            // Joins the last and first name with no separator and puts the last name first. For
            // example, last "Ab" and first "Cd" gives "AbCd". C# treats null parts as empty, so
            // with both unset the result is "".
            get { return this.lastName + this.firstName; }
        }

        public DateTime LoginTime
        {
            get { return this.loginTime; }
            set { this.loginTime = value; }
        }
    }
}
