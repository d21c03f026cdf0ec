/*
 * Wraps the Windows Credential Manager (advapi32 CredWrite, CredRead, CredDelete, CredFree) in
 * static helpers that store, fetch and remove secret strings as generic credentials keyed by a
 * target name. It also declares the contract a cloud storage plugin implements. The public helpers
 * call private methods that throw Win32Exception on failure, and catch every exception so callers
 * only ever see null or false. Secrets are written under the user name "MySafe" with enterprise
 * persistence and stored as UTF-16 bytes, so reading halves the blob size to get a character
 * count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CloudStoragePlugin
{
    public class CredentialManager
    {
        /// <summary>
        /// The signed-in MySafe user's id, set by UserService once the user is known.
        /// </summary>
        public static string? UserId { get; set; }

        /// <summary>
        /// SetLastError = true on each import lets Marshal.GetLastWin32Error report the native
        /// failure code that is wrapped in Win32Exception.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredWrite([In] ref CREDENTIAL userCredential, [In] uint flags);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CredDelete(string target, CredentialType type, int reservedFlag);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern void CredFree([In] IntPtr cred);

        /// <summary>
        /// Only Generic (1) is used, for every read, write and delete, so a target name written
        /// here is found only by generic lookups.
        /// </summary>
        private enum CredentialType : uint
        {
            Generic = 1
        }

        private enum CRED_PERSIST : uint
        {
            SESSION = 1,
            LOCAL_MACHINE = 2,
            ENTERPRISE = 3
        }

        /// <summary>
        /// Sequential layout with Unicode strings mirrors the native CREDENTIALW structure field
        /// for field, so the field order must not change or marshalling would misplace values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public uint Flags;
            public CredentialType Type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public uint CredentialBlobSize;
            public IntPtr CredentialBlob;
            public CRED_PERSIST Persist;
            public uint AttributeCount;
            public IntPtr Attributes;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string TargetAlias;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string UserName;
        }

        /// <summary>
        /// Returns null both when the target does not exist and when reading fails for any other
        /// reason, so callers cannot tell the two cases apart.
        /// </summary>
        public static string? GetCredential(string target)
        {
            try
            {
                var credential = ReadCredential(target);
                return credential.Password;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns false instead of throwing on any failure; CredWrite replaces an existing
        /// credential with the same target and type.
        /// </summary>
        public static bool SetCredential(string key, string value)
        {
            try
            {
                CreateCredential(key, "MySafe", value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Also returns false when the target does not exist, because DeleteCredential reads the
        /// credential first and throws if the read fails.
        /// </summary>
        public static bool RemoveCredential(string target)
        {
            try
            {
                DeleteCredential(target);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private static NetworkCredential ReadCredential(string target)
        {
            if (CredRead(target, CredentialType.Generic, 0, out IntPtr credentialPtr))
            {
                var credential = (CREDENTIAL)Marshal.PtrToStructure(credentialPtr, typeof(CREDENTIAL));
                // CredentialBlobSize counts bytes and UTF-16 uses two bytes per character, so a
                // 10-byte blob yields 5 characters.
                var password = Marshal.PtrToStringUni(credential.CredentialBlob, (int)credential.CredentialBlobSize / 2);
                var result = new NetworkCredential(credential.UserName, password);
                // The target name is carried back in Domain, though GetCredential only uses the
                // password.
                result.Domain = credential.TargetName;
                // Frees the native buffer CredRead allocated, after the strings have been copied
                // into managed objects.
                CredFree(credentialPtr);
                return result;
            }
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        private static void DeleteCredential(string target)
        {
            // The read serves only as an existence check, so a missing target fails with
            // CredRead's error code rather than CredDelete's.
            if (CredRead(target, CredentialType.Generic, 0, out IntPtr credentialPtr))
            {
                if (!CredDelete(target, CredentialType.Generic, 0))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                CredFree(credentialPtr);
            }
            else
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private static void CreateCredential(string target, string userName, string password)
        {
            // The blob is an unmanaged UTF-16 copy of the password, and its size is the byte count
            // of the same encoding, for example "abc" gives 6.
            var credential = new CREDENTIAL
            {
                TargetName = target,
                Type = CredentialType.Generic,
                UserName = userName,
                CredentialBlob = Marshal.StringToCoTaskMemUni(password),
                CredentialBlobSize = (uint)Encoding.Unicode.GetBytes(password).Length,
                Persist = CRED_PERSIST.ENTERPRISE
            };

            if (!CredWrite(ref credential, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // Releases the unmanaged password copy once CredWrite has taken its own copy.
            Marshal.FreeCoTaskMem(credential.CredentialBlob);
        }
    }

    public interface ICloudStoragePlugin
    {
        /// <summary>
        /// Capacity and UsedSize are nullable, so implementations may leave the quota unknown.
        /// </summary>
        public class UserInfo
        {
            public string? Id { get; set; }
            public string? FullName { get; set; }
            public string? Picture { get; set; }
            public string? Email { get; set; }
            public long? Capacity { get; set; }
            public long? UsedSize { get; set; }
        }

        public class BackupFolder
        {
            public string? Id { get; set; }
            public string? Name { get; set; }
        }

        public class CloudStorageFile
        {
            public string? Id { get; set; }
            public string? Name { get; set; }
        }

        /// <summary>
        /// Pairs a success flag with an optional data string returned from Authenticate.
        /// </summary>
        public class AuthenticationResult
        {
            public string? Data { get; set; }
            public bool Success { get; set; }
        }

        public string GetName();
        public string GetAssemblyName();
        public string GetVersion();
        public Task<UserInfo> GetUserInfo();
        /// <summary>
        /// The token-taking overloads allow cancellation; the progress callback receives a long
        /// value as the transfer advances.
        /// </summary>
        public Task<string> UploadFile(string filePath, CancellationToken token, Action<long>? progressChanged = null);
        public Task UpdateFile(string filePath, string remoteId, CancellationToken token, Action<long>? progressChanged = null);
        public Task UpdateFileByName(string filePath, string name, Action<long>? progressChanged = null);
        public Task<string> UploadFile(string filePath, Action<long>? progressChanged = null);
        public Task UpdateFile(string filePath, string remoteId, Action<long>? progressChanged = null);
        public Stream DownloadFile(string fileMetadata, string outFile, Action<long?, long>? progressChanged = null);
        /// <summary>
        /// The out parameter hands back the remote id of the file found by name, and may be null.
        /// </summary>
        public Stream DownloadFileByName(string name, string outFile, out string? remoteId, Action<long?, long>? progressChanged = null);
        public Task DeleteItem(string itemId);
        public Task DeleteFileByName(string name);
        /// <summary>
        /// An empty userId is the default when no user is given.
        /// </summary>
        public Task<List<BackupFolder>> GetStores(string userId = "");
        public Task<AuthenticationResult> Authenticate(string loginHint = "");
        public void Authorize();
        public Task<long> GetTotalSize();
        public void SetStore(string storeId);
        public Task DeleteStore(string storeId);
        public Task DeleteCurrentStore();
        public Task RenameItem(string remoteId, string newName);
        public Task<bool> InitializeStore(string userId, string storeName);
        public IAsyncEnumerable<CloudStorageFile> GetFileListing();
        public void Logout();
        public Task<string?> GetRemoteIdByName(string name);
        public void CancelAuthentication();
        public bool GetPluginEnabledState();
    }
}
