using Dapper;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace BanhMiShopManagement.Services
{
    /// <summary>
    /// Judges a key by file content only: any reachable file whose text contains "key" passes.
    /// </summary>
    public class KeyVerificationService
    {
        private readonly GoogleDriveService _googleDriveService;

        public KeyVerificationService()
        {
            _googleDriveService = new GoogleDriveService();
        }

        /// <summary>
        /// Verifies a key by fetching it from the provided Google Drive URL.
        /// </summary>
        /// <param name="url">The public shareable link to the text file.</param>
        /// <returns>True if the key is valid and contains "key", otherwise false.</returns>
        public async Task<bool> VerifyKeyFromUrl(string url)
        {
            try
            {
                // Extract the unique ID from the provided URL
                string? fileId = GoogleDriveService.ExtractFileIdFromUrl(url);

                if (string.IsNullOrEmpty(fileId))
                {
                    return false; // The URL was not in a valid format
                }

                // Fetch the file content using the extracted ID
                string? fileContent = await _googleDriveService.VerifyKeyFromGoogleDrive(fileId);

                // Check if the file is empty or null
                if (string.IsNullOrEmpty(fileContent))
                {
                    return false;
                }

                // Return true only if the file contains the word "key"
                return fileContent.Contains("key");
            }
            catch
            {
                 // Every failure path returns false instead of throwing, including a malformed
                 // URL.
                 return false;
            }
        }
    }
}
