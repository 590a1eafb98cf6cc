using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Autodesk.Revit.UI;
using brabedex.Services.Logging;
using NLog;

namespace brabedex.Services.Auth
{
    /// <summary>
    /// Manages saving and loading of login credentials to the Revit plugin user folder.
    /// Uses Windows Data Protection API (DPAPI) for encryption.
    /// Credentials are stored in the Windows user's AppData folder.
    /// </summary>
    public static class CredentialManager
    {
        private const string CredentialsFileName = "credentials.dat";
        /// <summary>
        /// Must be the same for save and load; changing it makes existing files fail to decrypt,
        /// and LoadCredentials then returns nulls.
        /// </summary>
        private static readonly byte[] AdditionalEntropy = Encoding.UTF8.GetBytes("Podium.Revit.Addin.CredentialSalt.v1");

        /// <summary>
        /// Saves credentials for the current Windows user.
        /// </summary>
        /// <param name="username">Username or Email</param>
        /// <param name="password">Password</param>
        /// <param name="podiumUrl">Podium URL</param>
        public static void SaveCredentials(string username, string password, string podiumUrl)
        {
            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("Username and password cannot be empty");

            // Combine credentials with delimiter
            string combinedData = $"{username}|||{password}|||{podiumUrl}";
            // A null podiumUrl is written as empty and loads back as "" rather than null. A value
            // containing "|||" splits into more than three parts, which LoadCredentials reads as
            // no credentials.
            byte[] dataBytes = Encoding.UTF8.GetBytes(combinedData);

            // Encrypt using DPAPI with additional entropy
            byte[] encryptedBytes = ProtectedData.Protect(
                dataBytes,
                AdditionalEntropy,
                DataProtectionScope.CurrentUser
            );

            // Create configuration directory if it doesn't exist
            Directory.CreateDirectory(GetConfigDirectory());

            // Write encrypted data to file
            File.WriteAllBytes(GetCredentialsPath(), encryptedBytes);

            // Clear plaintext from memory
            Array.Clear(dataBytes, 0, dataBytes.Length);
    }

    /// <summary>
    /// Loads credentials for the current Windows user.
    /// </summary>
    /// <returns>Tuple of (username, password, podiumUrl) or (null, null, null) if not found</returns>
    public static (string username, string password, string podiumUrl) LoadCredentials()
    {
        // Any failure, including a file written by another Windows user or a corrupt file, yields
        // the null triple.
        try
        {
            string credentialsPath = GetCredentialsPath();
            if (!File.Exists(credentialsPath))
                return (null, null, null);

            // Read encrypted data
            byte[] encryptedBytes = File.ReadAllBytes(credentialsPath);
            // An empty file counts as no credentials rather than a decrypt error.
            if (encryptedBytes == null || encryptedBytes.Length == 0)
                return (null, null, null);

            // Decrypt using DPAPI
            byte[] decryptedBytes = ProtectedData.Unprotect(
                encryptedBytes,
                AdditionalEntropy,
                DataProtectionScope.CurrentUser
            );

            string decryptedData = Encoding.UTF8.GetString(decryptedBytes);
            Array.Clear(decryptedBytes, 0, decryptedBytes.Length);

            // Parse credentials
            string[] parts = decryptedData.Split(new[] { "|||" }, StringSplitOptions.None);
            if (parts.Length != 3)
                return (null, null, null);

            return (parts[0], parts[1], parts[2]);
        }
        catch
        {
            return (null, null, null);
        }
    }

    /// <summary>
    /// Deletes credentials for the current Windows user.
    /// </summary>
    public static void DeleteCredentials()
    {
        // Deleting when no file exists does nothing.
        string credentialsPath = GetCredentialsPath();
        if (File.Exists(credentialsPath))
        {
            File.Delete(credentialsPath);
        }
    }

    /// <summary>
    /// Gets the full path to the credentials file in the current Windows user's AppData
    /// </summary>
    public static string GetCredentialsPath()
    {
        return Path.Combine(GetConfigDirectory(), CredentialsFileName);
    }

    /// <summary>
    /// Gets the configuration directory path for the current Windows user
    /// </summary>
    private static string GetConfigDirectory()
    {
        // Uses Environment.SpecialFolder.ApplicationData which resolves to the current user's AppData
        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // The path varies with REVIT_VERSION (falling back to "2025"), so credentials saved under
        // one Revit version are not found by another.
        return Path.Combine(appDataPath, "Autodesk", "Revit", "Addins", Constants.REVIT_VERSION ?? "2025", "Podium", "Config");
    }
    }
}
