using System.Security.Cryptography;
using System.Text;

namespace DAEIOBoard
{
    /// <summary>
    /// Encrypts settings for the current user with the data protection API, so only that user
    /// can read them back.
    /// </summary>
    public class DAEncryption
    {
        public byte[] Encrypt(string value)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(value ?? string.Empty), null, DataProtectionScope.CurrentUser);
        }

        public string Decrypt(byte[] data)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser));
        }
    }
}
