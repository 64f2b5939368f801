/*
 * Converts between plain strings and SecureString. One method appends each character to a new
 * SecureString. The other copies the SecureString into an unmanaged BSTR, reads it back as a
 * managed string, then zeroes and frees the BSTR. Null or empty input gives an empty SecureString
 * or an empty string.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Datadog.VisualStudio.Core.Credentials
{
    internal static class SecureStringHelper
    {
        internal static SecureString CreateSecureString(string plainString)
        {
            if (string.IsNullOrEmpty(plainString))
            {
                plainString = string.Empty;
            }

            SecureString secureString = new SecureString();

            foreach (char c in plainString)
            {
                secureString.AppendChar(c);
            }

            return secureString;
        }

        internal static string CreateString(SecureString secureString)
        {
            string s;
            IntPtr stringPointer = IntPtr.Zero;

            if (secureString == null || secureString.Length == 0)
            {
                return string.Empty;
            }

            try
            {
                stringPointer = Marshal.SecureStringToBSTR(secureString);
                s = Marshal.PtrToStringBSTR(stringPointer);
            }
            finally
            {
                // The pointer stays zero if SecureStringToBSTR throws, so the free is attempted
                // only after an allocation.
                if (stringPointer != IntPtr.Zero)
                {
                    Marshal.ZeroFreeBSTR(stringPointer);
                }
            }

            return s;
        }
    }
}
