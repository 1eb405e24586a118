using Dapper;
using Microsoft.Win32;
using System;
using System.Net.Http; // Make sure you have this using statement
using System.Threading.Tasks;
using System.Windows;

namespace BanhMiShopManagement.Services // Ensure this namespace matches your project
{
    /// <summary>
    /// Reads publicly shared Drive files with a plain GET. No credentials are sent.
    /// </summary>
    public class GoogleDriveService
    {
        private readonly HttpClient _httpClient;

        public GoogleDriveService()
        {
            // One HttpClient per service instance, reused for every call.
            _httpClient = new HttpClient();
        }

        /// <summary>
        /// Verifies a key by fetching it from a public Google Drive file URL.
        /// This method does NOT require an API key.
        /// </summary>
        /// <param name="fileId">The public, shareable file ID of the key text file.</param>
        public async Task<string?> VerifyKeyFromGoogleDrive(string fileId)
        {
            try
            {
                // This is the standard public URL to download a file from Google Drive
                // Note: This URL does NOT use your API key.
                string downloadUrl = $"https://drive.google.com/uc?export=download&id={fileId}";

                // Make a simple GET request, which works for public files
                var response = await _httpClient.GetAsync(downloadUrl);

                // Any non-success status yields null, the same as a network exception, so callers
                // cannot tell the two apart.
                if (response.IsSuccessStatusCode)
                {
                    // Return the raw content of the file
                    return await response.Content.ReadAsStringAsync();
                }

                // Return null if the request fails (e.g., file not found or not public)
                return null;
            }
            catch (Exception)
            {
                // Catch any network or other exceptions
                return null;
            }
        }

        /// <summary>
        /// Extracts the file ID from a Google Drive URL.
        /// </summary>
        public static string? ExtractFileIdFromUrl(string url)
        {
            // Example: ".../file/d/ABC123/view" gives "ABC123". A null url throws inside the try
            // and ends as null.
            try
            {
                // Find the index of the part that comes right before the file ID
                int startIndex = url.IndexOf("/d/") + 3;

                // Find the end of the file ID (the next "/")
                int endIndex = url.IndexOf("/", startIndex);

                // When "/d/" is missing, IndexOf gives -1, so startIndex is 2 and fails the > 3
                // test. An ID with no "/" after it also returns null.
                if (startIndex > 3 && endIndex > startIndex)
                {
                    // Return the text in between the start and end markers
                    return url.Substring(startIndex, endIndex - startIndex);
                }
                return null; // Return null if the ID isn't found
            }
            catch
            {
                return null; // Return null if any error occurs
            }
        }
    }
}
