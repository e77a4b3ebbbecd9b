/*
 * Keeps AES-encrypted copies of file-server files under
 * LocalApplicationData\WorkHub\FileCache\<company id>, one per server path. GetOrDownloadAsync
 * decrypts a cached copy, or downloads through FileStorageService and caches the bytes.
 * CacheUploadedFile lets uploads fill the cache directly. One 32-byte key, kept DPAPI-protected
 * for the current Windows user, serves every company folder.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Work_Hub.Services
{
    /// <summary>
    /// نسخة محلية مشفّرة من ملفات سيرفر الملفات: تُفتح من الجهاز إن وُجدت، وإلا تُنزَّل (FileStorageService) وتُحفظ.
    /// Local encrypted copies of the file server's files, one per server path, for the company in use.
    /// </summary>
    public class FileCacheService
    {
        private FileStorageService _storage;

        public FileCacheService(FileStorageService storage = null) { _storage = storage; }

        private static string CacheDir => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WorkHub", "FileCache", App.CompanyId.ToString());

        /// <summary>
        /// The name is the hex SHA-256 of the path, so any path maps to a valid, fixed file name.
        /// Paths that differ in case get different files.
        /// </summary>
        private static string CachePath(string serverPath)
            => Path.Combine(CacheDir, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(serverPath ?? ""))) + ".bin");

        // The key binds the copies to this Windows user on this machine.
        private static readonly Lazy<byte[]> _key = new Lazy<byte[]>(LoadOrCreateKey);
        private static byte[] Key => _key.Value;

        /// <summary>
        /// The key is loaded once per process. If the file is missing or cannot be unprotected, a
        /// new key replaces it, and copies made under the old key then fail to decrypt and are
        /// removed. If saving fails, the key lasts only for this process.
        /// </summary>
        private static byte[] LoadOrCreateKey()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WorkHub", "FileCache", "key.bin");
            try { return ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser); }
            catch (Exception) { }
            var key = RandomNumberGenerator.GetBytes(32);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, ProtectedData.Protect(key, null, DataProtectionScope.CurrentUser));
            }
            catch (Exception) { }
            return key;
        }

        public bool ExistsInCache(string serverPath) => !string.IsNullOrEmpty(serverPath) && File.Exists(CachePath(serverPath));

        public async Task<byte[]> GetOrDownloadAsync(string serverPath, IProgress<(long bytesReceived, long? totalBytes)> progress = null,
            CancellationToken ct = default)
        {
            if (ExistsInCache(serverPath))
            {
                try
                {
                    var enc = await File.ReadAllBytesAsync(CachePath(serverPath), ct);
                    using var aes = Aes.Create();
                    aes.Key = Key;
                    // Layout: the first 16 bytes are the IV, and the rest is CBC ciphertext.
                    return aes.DecryptCbc(enc.AsSpan(16), enc.AsSpan(0, 16));
                }
                catch (CryptographicException) { RemoveFromCache(serverPath); } // another user's or a damaged copy
            }
            _storage ??= new FileStorageService();
            var data = await _storage.DownloadAsync(serverPath, progress, ct);
            // Every download is cached, and a failure to cache does not fail the read.
            CacheUploadedFile(serverPath, data);
            return data;
        }

        /// <summary>A decrypted copy in the temp folder (its original file name), for opening or previewing.</summary>
        public async Task<string> GetTempDecryptedPathAsync(string serverPath, IProgress<(long bytesReceived, long? totalBytes)> progress = null,
            CancellationToken ct = default)
        {
            var data = await GetOrDownloadAsync(serverPath, progress, ct);
            // A random 8-character folder per call keeps files with the same name apart.
            string dir = Path.Combine(Path.GetTempPath(), "WorkHubFiles", Guid.NewGuid().ToString("N")[..8]);
            Directory.CreateDirectory(dir);
            // Backslashes are treated as separators and any query string is dropped. An empty name
            // becomes "file".
            string name = Path.GetFileName((serverPath ?? "").Replace('\\', '/').Split('?')[0]);
            string path = Path.Combine(dir, string.IsNullOrWhiteSpace(name) ? "file" : name);
            await File.WriteAllBytesAsync(path, data, ct);
            return path;
        }

        public async Task<bool> ExportAsync(string serverPath, string destinationPath)
        {
            try
            {
                // Any failure, including the download, gives false.
                await File.WriteAllBytesAsync(destinationPath, await GetOrDownloadAsync(serverPath));
                return true;
            }
            catch { return false; }
        }

        public void CacheUploadedFile(string serverPath, string localPath) => CacheUploadedFile(serverPath, File.ReadAllBytes(localPath));

        public void CacheUploadedFile(string serverPath, byte[] data)
        {
            if (string.IsNullOrEmpty(serverPath) || data == null) return;
            try
            {
                Directory.CreateDirectory(CacheDir);
                using var aes = Aes.Create();
                aes.Key = Key;
                // A fresh IV for each write goes in front of the ciphertext, matching the layout
                // that GetOrDownloadAsync reads.
                aes.GenerateIV();
                using var fs = File.Create(CachePath(serverPath));
                fs.Write(aes.IV);
                fs.Write(aes.EncryptCbc(data, aes.IV));
            }
            catch { } // the copy is only a convenience
        }

        public void RemoveFromCache(string serverPath)
        {
            try { if (ExistsInCache(serverPath)) File.Delete(CachePath(serverPath)); } catch { }
        }
    }
}
