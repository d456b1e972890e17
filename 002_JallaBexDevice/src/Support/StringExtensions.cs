using System.Security;

namespace JallaBex.Support
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Copies the text into a read-only SecureString.
        /// </summary>
        public static SecureString ToSecureString(this string text)
        {
            var secureString = new SecureString();
            text.ForEach(secureString.AppendChar);
            secureString.MakeReadOnly();
            return secureString;
        }
    }
}
