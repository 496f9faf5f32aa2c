using System.Security.Cryptography;
using System.Text;

namespace ElbeRel.Utils
{
    public static class KeyGenerator
    {
        const string Chars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        /// <summary>
        /// A random key of letters and digits, such as a patient's first password.
        /// </summary>
        public static string GetUniqueKey(int size)
        {
            var key = new StringBuilder(size);
            for (int i = 0; i < size; i++)
            {
                key.Append(Chars[RandomNumberGenerator.GetInt32(Chars.Length)]);
            }
            return key.ToString();
        }
    }
}
