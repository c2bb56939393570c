using System;
using System.Text;

namespace ScreenCamera
{
    // Encrypts a request parameter for the vendor's server, which computes the inverse: the
    // UTF-8 bytes are XORed with the key, then Base64-encoded, then URL-escaped for the query string.
    public class ClassEncryptHttpParams
    {
        private readonly byte[] key = Encoding.UTF8.GetBytes("ScreenCameraHttpParams");

        public string EnCrypt(string sText)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(sText);
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] ^= key[i % key.Length];
            }
            return Uri.EscapeDataString(Convert.ToBase64String(bytes));
        }
    }
}
