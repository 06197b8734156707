/*
 * Keeps passwords in saved settings unreadable at a glance: AES with a key derived from the given
 * text, a fresh IV before each cipher text, all in Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class Crypto
{
    public static string DefaultText => "ObroTra.SecurityInfo";

    public static string Encrypt(string plain, string key)
    {
        using (Aes aes = CreateAes(key))
        using (MemoryStream output = new MemoryStream())
        {
            // A new IV is generated on each call and written ahead of the cipher text, so Decrypt
            // can read it back from the first block.
            aes.GenerateIV();
            output.Write(aes.IV, 0, aes.IV.Length);
            // The CryptoStream must be disposed before output.ToArray is read, because disposing
            // it writes the final padded block; otherwise the last block would be missing.
            using (CryptoStream stream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
            {
                byte[] bytes = Encoding.UTF8.GetBytes(plain);
                stream.Write(bytes, 0, bytes.Length);
            }
            return Convert.ToBase64String(output.ToArray());
        }
    }

    public static string Decrypt(string cipher, string key)
    {
        byte[] data = Convert.FromBase64String(cipher);
        using (Aes aes = CreateAes(key))
        {
            // AES BlockSize is 128 bits, so the first 16 bytes of the decoded data are the IV and
            // the rest is the cipher text.
            byte[] iv = new byte[aes.BlockSize / 8];
            Array.Copy(data, iv, iv.Length);
            aes.IV = iv;
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] plain = decryptor.TransformFinalBlock(data, iv.Length, data.Length - iv.Length);
                return Encoding.UTF8.GetString(plain);
            }
        }
    }

    private static Aes CreateAes(string key)
    {
        Aes aes = Aes.Create();
        using (SHA256 sha = SHA256.Create())
        {
            // SHA-256 always yields 32 bytes, so any key string becomes a valid AES-256 key.
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(key));
        }
        return aes;
    }
}
