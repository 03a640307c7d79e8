// Stand-in for the updater library's value encryption (no registry serves it); a scheme of its own.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace GarrolorUpdater.Models
{
    /// <summary>
    /// Reversible encryption of values the program stores: "gu1:" + Base64(IV + AES-CBC).
    /// </summary>
    public static class CodedHelper
    {
        private const string Marker = "gu1:";
        private static readonly byte[] Key = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("GarrolorUpdater stand-in value key"));

        public static string Encrypt(string i_Text)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var plain = Encoding.UTF8.GetBytes(i_Text);
                var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                return Marker + Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
            }
        }

        /// <summary>
        /// Text that is not this scheme's ciphertext gives "".
        /// </summary>
        public static string Decrypt(string i_Text)
        {
            try
            {
                if (i_Text == null || !i_Text.StartsWith(Marker))
                    return string.Empty;
                var data = Convert.FromBase64String(i_Text.Substring(Marker.Length));
                using (var aes = Aes.Create())
                {
                    aes.Key = Key;
                    aes.IV = data.Take(16).ToArray();
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
