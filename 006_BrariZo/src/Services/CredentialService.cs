/*
 * Stores, reads and deletes generic entries in the Windows Credential Manager through advapi32
 * calls, keeping each secret as UTF-16 text in the entry's blob. The public Set and Get methods
 * catch failures and report them as false or null. Write and delete errors are written to the file
 * log. The compressed variants run the value through the compression service, so it is stored as
 * Base64 Deflate text. ReadCredential, CreateCredential and DeleteCredential do the native work
 * and release the buffers CredRead returns with CredFree.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;

namespace BrariZo.Services
{
    public sealed class CredentialService : ICredentialService
    {
        private readonly ICompressionService _compressionService;
        private readonly ILogger _logger = new FileLogger();

        public CredentialService(ICompressionService compressionService)
        {
            _compressionService = compressionService;
        }

        public CredentialService() : this(new CompressionService())
        {
        }

        /// <summary>
        /// Returns null both when the entry is missing and when its text cannot be decompressed, so
        /// only values stored through SetCompressedCredential come back.
        /// </summary>
        public string? GetCompressedCredential(string target)
        {
            try
            {
                NetworkCredential cred = ReadCredential(target);
                return _compressionService.DecompressData(cred.Password);
            }
            catch
            {
                return null;
            }
        }

        public string? GetCredential(string target)
        {
            try
            {
                // A failure to decompress, such as a value that is not Base64, is ignored. Text
                // written by SetCompressedCredential comes back inflated, and text that fails to
                // inflate comes back as stored.
                string cred = ReadCredential(target).Password;
                try
                {
                    cred = _compressionService.DecompressData(cred);
                }
                catch
                {
                }
                return cred;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The vault argument is stored as the entry's user name, and the entry gets
        /// CreateCredential's default ENTERPRISE persistence.
        /// </summary>
        public bool SetCredential(string key, string vault, string value)
        {
            try
            {
                CreateCredential(key, vault, value);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// Unlike the other setters, this one persists the entry with LOCAL_MACHINE.
        /// </summary>
        public bool SetSharedCredential(string key, string value)
        {
            try
            {
                CreateCredential(key, "MySafe", value, CRED_PERSIST.LOCAL_MACHINE);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }
            return false;
        }

        public bool SetCompressedCredential(string key, string value)
        {
            return SetCredential(key, "MySafe", _compressionService.CompressData(value));
        }

        public bool SetCredential(string key, string value)
        {
            return SetCredential(key, "MySafe", value);
        }

        /// <summary>
        /// Returns true whenever DeleteCredential returns, even if the entry was absent, because
        /// that method logs failures rather than throwing them.
        /// </summary>
        public bool RemoveCredential(string target)
        {
            FileLogger logger = new FileLogger();
            try
            {
                DeleteCredential(target);
                return true;
            }
            catch (Exception ex)
            {
                logger.Log(ex);
            }
            return false;
        }

        /// <summary>
        /// Because DeleteCredential logs instead of throwing, a missing target does not stop the
        /// later ones from being tried.
        /// </summary>
        public void RemoveAllCredentials()
        {
            try
            {
                DeleteCredential("PELDAZO/deviceId");
                DeleteCredential("PELDAZO/authToken");
                DeleteCredential("PELDAZO/l8p8sk");
                DeleteCredential("PELDAZO/backupFolder");
                DeleteCredential("PELDAZO/userId");
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }
        }

        /// <summary>
        /// Deletes only these two targets and leaves the other three that RemoveAllCredentials
        /// clears in place.
        /// </summary>
        public void RemoveAuthCredentials()
        {
            try
            {
                DeleteCredential("PELDAZO/authToken");
                DeleteCredential("PELDAZO/l8p8sk");
            }
            catch (Exception ex)
            {
                _logger.Log(ex);
            }
        }

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] UInt32 flags);

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, CredentialType type, int reservedFlag);

        [DllImport("advapi32.dll", EntryPoint = "CredFree", SetLastError = true)]
        private static extern void CredFree([In] IntPtr cred);

        /// <summary>
        /// The values match the Win32 CRED_PERSIST_SESSION, LOCAL_MACHINE and ENTERPRISE constants,
        /// which decide how long and how widely the entry persists.
        /// </summary>
        public enum CRED_PERSIST : uint
        {
            SESSION = 1,
            LOCAL_MACHINE = 2,
            ENTERPRISE = 3
        }

        private enum CredentialType : uint
        {
            Generic = 0x01,
        }

        /// <summary>
        /// Field order and marshalling must match the native CREDENTIALW layout, since CredRead
        /// returns this structure and CredWrite takes it, both by pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public UInt32 Flags;
            public CredentialType Type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public UInt32 CredentialBlobSize;
            public IntPtr CredentialBlob;
            public CRED_PERSIST Persist;
            public UInt32 AttributeCount;
            public IntPtr Attributes;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetAlias;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        private static NetworkCredential ReadCredential(string target)
        {
            if (!CredRead(target, CredentialType.Generic, 0, out var credentialPtr))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            var credential = (CREDENTIAL)Marshal.PtrToStructure(credentialPtr, typeof(CREDENTIAL));
            // CredentialBlobSize counts bytes and the blob holds UTF-16, so it is halved to get a
            // character count: a 10-byte blob gives a 5-character password.
            var password = Marshal.PtrToStringUni(credential.CredentialBlob, (int)credential.CredentialBlobSize / 2);
            // The target name is carried in Domain, and UserName holds whatever vault string the
            // setter stored.
            var credentials = new NetworkCredential(credential.UserName, password)
            {
                Domain = credential.TargetName
            };

            CredFree(credentialPtr);
            return credentials;
        }

        private static void DeleteCredential(string target)
        {
            // CredRead is used only to test that the entry exists. Its buffer is freed whether or
            // not the delete succeeds.
            if (CredRead(target, CredentialType.Generic, 0, out var credentialPtr))
            {
                if (!CredDelete(target, CredentialType.Generic, 0))
                {
                    var error = new Win32Exception(Marshal.GetLastWin32Error());
                    var logger = new FileLogger();
                    logger.Log(error);
                }

                CredFree(credentialPtr);
            }
            else
            {
                var error = new Win32Exception(Marshal.GetLastWin32Error());
                var logger = new FileLogger();
                logger.Log(error);
            }
        }

        private static void CreateCredential(string target, string userName, string password, CRED_PERSIST credPersist = CRED_PERSIST.ENTERPRISE)
        {
            CREDENTIAL credentials = new();
            credentials.TargetName = target;
            credentials.Type = CredentialType.Generic;
            credentials.UserName = userName;
            // The blob is a UTF-16 copy in unmanaged memory, and its size is the byte count from
            // Encoding.Unicode, which matches the halving in ReadCredential.
            credentials.CredentialBlob = Marshal.StringToCoTaskMemUni(password);
            credentials.CredentialBlobSize = (uint)System.Text.Encoding.Unicode.GetBytes(password).Length;
            credentials.Persist = credPersist;

            if (!CredWrite(ref credentials, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            Marshal.FreeCoTaskMem(credentials.CredentialBlob);
        }
    }
}
