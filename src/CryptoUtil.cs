/*
 * Builds a DES provider whose key and IV both come from one UTF-8 string, fitted to the provider's
 * sizes by zero-padding or XOR folding.
 */
using System.Text;
using System.Security.Cryptography;

namespace TorraTo.ROWebLogin
{
    public static class CryptoUtil
    {
        private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
        {
            var newArray = new byte[newSize];
            if (bytes.Length <= newSize)
            {
                for (int i = 0; i < bytes.Length; ++i)
                {
                    newArray[i] = bytes[i];
                }
            }
            else
            {
                int j = 0;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    // Longer input wraps around and XORs into earlier slots; for example, 10 bytes
                    // into 8 folds bytes 8 and 9 onto slots 0 and 1.
                    newArray[j++] ^= bytes[i];
                    if (j == newArray.Length)
                        j = 0;
                }
            }

            return newArray;
        }

        public static void SetCipherKey(DESCryptoServiceProvider provider, string key)
        {
            var keyBytes = System.Text.Encoding.UTF8.GetBytes(key);

            provider.Key = ResizeBytesArray(keyBytes, provider.Key.Length);
            // The IV is derived from the same key bytes, only resized to the IV length.
            provider.IV = ResizeBytesArray(keyBytes, provider.IV.Length);
        }

        public static DESCryptoServiceProvider CreateProvider(string key)
        {
            var des = new DESCryptoServiceProvider();
            SetCipherKey(des, key);

            return des;
        }
    }
}
