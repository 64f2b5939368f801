/*
 * Declares the advapi32 Credential Manager calls for reading, writing, deleting and freeing
 * credentials. It also gives the CREDENTIAL layout those calls exchange, and a critical handle
 * that owns the buffer CredRead returns. A caller wraps the pointer from CredRead in
 * CriticalCredentialHandle and copies the struct out with GetCredential. Disposing or finalizing
 * the handle then calls CredFree once.
 */
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Datadog.VisualStudio.Core.Credentials;

/// <summary>
/// The Windows credential manager functions the credential store calls.
/// </summary>
internal static class NativeMethods
{
    [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

    [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern bool CredDelete(StringBuilder target, CredentialType type, int flags);

    [DllImport("advapi32.dll", SetLastError = true)]
    internal static extern void CredFree([In] IntPtr cred);

    /// <summary>
    /// The fields are marshaled in declaration order, so their order and types must match the
    /// native wide-character CREDENTIAL struct.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CREDENTIAL
    {
        public int Flags;
        public int Type;
        public string TargetName;
        public string Comment;
        public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
        public int CredentialBlobSize;
        /// <summary>
        /// Points to CredentialBlobSize bytes of secret data in native memory. It is not a
        /// marshaled string.
        /// </summary>
        public IntPtr CredentialBlob;
        public int Persist;
        public int AttributeCount;
        public IntPtr Attributes;
        public string TargetAlias;
        public string UserName;
    }

    /// <summary>
    /// Owns a credential read by CredRead and frees it when disposed.
    /// </summary>
    internal sealed class CriticalCredentialHandle : CriticalHandleZeroOrMinusOneIsInvalid
    {
        public CriticalCredentialHandle(IntPtr preexistingHandle)
        {
            SetHandle(preexistingHandle);
        }

        public CREDENTIAL GetCredential()
        {
            if (IsInvalid)
            {
                throw new InvalidOperationException("Invalid credential handle.");
            }

            // Only the struct is copied. CredentialBlob still points into the native buffer, so it
            // is valid only until the handle is released.
            return (CREDENTIAL)Marshal.PtrToStructure(handle, typeof(CREDENTIAL));
        }

        /// <summary>
        /// A zero or -1 pointer counts as invalid, so a failed CredRead that leaves the pointer
        /// zero frees nothing.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            if (IsInvalid)
            {
                return false;
            }

            CredFree(handle);
            SetHandleAsInvalid();
            return true;
        }
    }
}
