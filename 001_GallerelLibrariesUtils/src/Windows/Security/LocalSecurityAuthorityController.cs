/*
 * The constructor opens one Local Security Authority policy handle on the local machine. GetRights
 * and SetRight each turn an account name into a binary SID and pass it, with that handle, to the
 * advapi32 calls. Dispose closes the handle. Every nonzero status from opening, enumerating or
 * adding goes through Check, which maps it to a Win32 error code and throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Gallerel.Libraries.Utils.Windows.Security
{
    /// <summary>
    /// Reads and grants account rights through the local Windows Local Security Authority
    /// (advapi32). Windows only; the policy handle is closed on Dispose.
    /// </summary>
    public sealed class LocalSecurityAuthorityController : IDisposable
    {
        /// <summary>
        /// The constructor ORs these two access bits into a single request for the policy handle:
        /// 0x10 | 0x800 = 0x810.
        /// </summary>
        private const int POLICY_CREATE_ACCOUNT = 0x10;
        private const int POLICY_LOOKUP_NAMES = 0x800;
        /// <summary>
        /// This is the NTSTATUS that enumeration returns for an account holding no rights.
        /// GetRights turns it into an empty list instead of an exception.
        /// </summary>
        private const uint STATUS_OBJECT_NAME_NOT_FOUND = 0xC0000034;

        /// <summary>
        /// The handle is owned by this instance. The constructor sets it and Dispose zeroes it, so
        /// a second Dispose does nothing.
        /// </summary>
        private IntPtr _policy;

        public LocalSecurityAuthorityController()
        {
            // All fields stay zero. Passing IntPtr.Zero as the system name targets the local
            // machine.
            var attributes = new LSA_OBJECT_ATTRIBUTES();
            Check(LsaOpenPolicy(IntPtr.Zero, ref attributes, POLICY_CREATE_ACCOUNT | POLICY_LOOKUP_NAMES, out _policy));
        }

        public IList<string> GetRights(string accountName)
        {
            var rights = new List<string>();
            // The status is checked before the buffer is touched. On the not-found path nothing is
            // read or freed.
            var status = LsaEnumerateAccountRights(_policy, GetSid(accountName), out var buffer, out var count);

            // An account that holds no rights at all is reported as not found.
            if (status == STATUS_OBJECT_NAME_NOT_FOUND)
            {
                return rights;
            }

            Check(status);

            try
            {
                // The returned entries lie back to back, so entry i starts at buffer + i * size.
                var size = Marshal.SizeOf<LSA_UNICODE_STRING>();

                for (var i = 0; i < count; i++)
                {
                    var right = Marshal.PtrToStructure<LSA_UNICODE_STRING>(buffer + i * size);
                    // Length counts bytes, not characters, so it is halved. For example, 38 bytes
                    // gives 19 UTF-16 characters. This way no terminator is needed.
                    rights.Add(Marshal.PtrToStringUni(right.Buffer, right.Length / 2));
                }
            }
            finally
            {
                // The buffer was allocated by LSA, so it must go back through LsaFreeMemory. That
                // also happens when reading an entry throws.
                LsaFreeMemory(buffer);
            }

            return rights;
        }

        public void SetRight(string accountName, string privilegeName)
        {
            // Length is in bytes and excludes the terminator. MaximumLength adds 2 bytes for the
            // null that StringToHGlobalUni appends. For example, a 19-character name gives 38 and
            // 40.
            var right = new LSA_UNICODE_STRING
            {
                Buffer = Marshal.StringToHGlobalUni(privilegeName),
                Length = (ushort)(privilegeName.Length * 2),
                MaximumLength = (ushort)(privilegeName.Length * 2 + 2)
            };

            try
            {
                Check(LsaAddAccountRights(_policy, GetSid(accountName), new[] { right }, 1));
            }
            finally
            {
                // The unmanaged copy of the name is freed whether the add succeeds or throws.
                Marshal.FreeHGlobal(right.Buffer);
            }
        }

        public void Dispose()
        {
            if (_policy != IntPtr.Zero)
            {
                LsaClose(_policy);
                _policy = IntPtr.Zero;
            }
        }

        /// <summary>
        /// NTAccount.Translate throws IdentityNotMappedException when the name cannot be resolved.
        /// No LSA call is made in that case.
        /// </summary>
        private static byte[] GetSid(string accountName)
        {
            var sid = (SecurityIdentifier)new NTAccount(accountName).Translate(typeof(SecurityIdentifier));
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Zero is STATUS_SUCCESS. Any other value, including informational statuses, becomes a
        /// Win32Exception.
        /// </summary>
        private static void Check(uint status)
        {
            if (status != 0)
            {
                throw new Win32Exception(LsaNtStatusToWinError(status));
            }
        }

        /// <summary>
        /// Sequential layout reproduces the native field order. On 64-bit, padding after the two
        /// ushorts aligns Buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_UNICODE_STRING
        {
            public ushort Length;
            public ushort MaximumLength;
            public IntPtr Buffer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LSA_OBJECT_ATTRIBUTES
        {
            public int Length;
            public IntPtr RootDirectory;
            public IntPtr ObjectName;
            public int Attributes;
            public IntPtr SecurityDescriptor;
            public IntPtr SecurityQualityOfService;
        }

        [DllImport("advapi32.dll")]
        private static extern uint LsaOpenPolicy(IntPtr systemName, ref LSA_OBJECT_ATTRIBUTES objectAttributes, int desiredAccess, out IntPtr policyHandle);

        [DllImport("advapi32.dll")]
        private static extern uint LsaEnumerateAccountRights(IntPtr policyHandle, byte[] accountSid, out IntPtr userRights, out int countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaAddAccountRights(IntPtr policyHandle, byte[] accountSid, LSA_UNICODE_STRING[] userRights, int countOfRights);

        [DllImport("advapi32.dll")]
        private static extern uint LsaFreeMemory(IntPtr buffer);

        [DllImport("advapi32.dll")]
        private static extern uint LsaClose(IntPtr objectHandle);

        [DllImport("advapi32.dll")]
        private static extern int LsaNtStatusToWinError(uint status);
    }
}
