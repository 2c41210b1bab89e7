// Stand-in for the maker's FenlaVio.Common library, which cannot be had: only what CreateUsers calls.
namespace FenlaVio.Common
{
    using System;
    using System.Net.Mail;

    public static class EmailAddress
    {
        /// <summary>
        /// True when the text is exactly one plain address, such as name@example.com.
        /// </summary>
        public static bool IsValid(string emailAddress)
        {
            try
            {
                var address = new MailAddress(emailAddress);
                return address.Address == emailAddress && address.Host.Contains(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
