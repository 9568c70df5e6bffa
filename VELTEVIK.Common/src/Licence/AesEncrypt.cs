using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace VELTEVIK.Common.Licence
{
    /// <summary>
    /// Keeps the licence registration in config.xml unreadable: AES with a key derived from this
    /// server's GUID, so a registration is valid only on the server that stored it. Text that does
    /// not decrypt gives an empty string.
    /// </summary>
    public static class AesEncrypt
    {
        private static Aes Create()
        {
            var aes = Aes.Create();
            var key = new Rfc2898DeriveBytes(VeltevikGlobalConfig.Instance.ServerGuid ?? "", Encoding.UTF8.GetBytes("VELTEVIK.Licence"), 1000);
            aes.Key = key.GetBytes(32);
            aes.IV = key.GetBytes(16);
            return aes;
        }

        public static string Encrypt(string Value)
        {
            using (var aes = Create())
            {
                byte[] data = Encoding.UTF8.GetBytes(Value ?? "");
                return Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length));
            }
        }

        public static string Decrypt(string Value)
        {
            try
            {
                using (var aes = Create())
                {
                    byte[] data = Convert.FromBase64String(Value ?? "");
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 0, data.Length));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
