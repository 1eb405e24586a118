using System;
using System.Security.Cryptography;
using System.Text;

namespace RenteRix.Services
{
    /// <summary>
    /// Guards the app with one password. Only its SHA-256 hash is stored, through DatabaseService.
    /// </summary>
    public class PasswordManager
    {
        private readonly DatabaseService _dbService;

        public PasswordManager(DatabaseService dbService)
        {
            _dbService = dbService;
        }

        public bool IsPasswordSet()
        {
            return !string.IsNullOrEmpty(_dbService.GetPasswordHash());
        }

        public void SetInitialPassword(string password)
        {
            _dbService.SavePasswordHash(HashPassword(password));
        }

        public bool VerifyPassword(string password)
        {
            string storedHash = _dbService.GetPasswordHash();
            return storedHash != null && storedHash == HashPassword(password);
        }

        /// <summary>
        /// Returns false and changes nothing when the current password is wrong.
        /// </summary>
        public bool ChangePassword(string currentPassword, string newPassword)
        {
            if (!VerifyPassword(currentPassword))
            {
                return false;
            }

            _dbService.SavePasswordHash(HashPassword(newPassword));
            return true;
        }

        private static string HashPassword(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password)));
        }
    }
}
