/*
 * Encrypts and decrypts a file in place with AES, using a key and IV derived by PBKDF2 from the
 * password and from ck as salt. The encrypted file begins with the salt bytes in the clear.
 * DecryptFile reads that header back, so ck only sets its length. Both methods write a sibling
 * file and then replace the original with it.
 */
using System.Security.Cryptography;
using System.Text;

namespace LantaVia.Utils;

public static class FileEncryptor
{
    public static void EncryptFile(string filePath, string password, string ck)
    {
        byte[] ckBytes = Encoding.UTF8.GetBytes(ck);
        using (Aes aes = Aes.Create())
        {
            // This uses 10000 iterations: the first 32 bytes become a 256-bit key and the next 16
            // bytes the IV.
            var key = new Rfc2898DeriveBytes(password, ckBytes, 10000);
            aes.Key = key.GetBytes(32);
            aes.IV = key.GetBytes(16);

            using (FileStream fsIn = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (FileStream fsOut = new FileStream(filePath + ".enc", FileMode.Create, FileAccess.Write))
            {
                // Written before the CryptoStream wraps fsOut, so the salt stays unencrypted.
                fsOut.Write(ckBytes, 0, ckBytes.Length);

                using (CryptoStream cs = new CryptoStream(fsOut, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    fsIn.CopyTo(cs);
                }
            }
        }
        // Runs after disposal has flushed the final cipher block.
        File.Delete(filePath);
        File.Move(filePath + ".enc", filePath); // Replace original file
    }

    public static void DecryptFile(string filePath, string password, string ck)
    {
        byte[] ckBytes = Encoding.UTF8.GetBytes(ck);
        using (FileStream fsIn = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            // The header bytes read here, as many as the UTF-8 bytes of ck, replace ckBytes.
            fsIn.Read(ckBytes, 0, ckBytes.Length);

            using (Aes aes = Aes.Create())
            {
                var key = new Rfc2898DeriveBytes(password, ckBytes, 10000);
                aes.Key = key.GetBytes(32);
                aes.IV = key.GetBytes(16);

                using (CryptoStream cs = new CryptoStream(fsIn, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (FileStream fsOut = new FileStream(filePath + ".dec", FileMode.Create, FileAccess.Write))
                {
                    try
                    {
                        cs.CopyTo(fsOut);
                    }
                    catch
                    {
                        // A wrong password fails the padding check: the partial .dec file goes.
                        fsOut.Dispose();
                        File.Delete(filePath + ".dec");
                        throw;
                    }
                }
            }
        }
        File.Delete(filePath);
        File.Move(filePath + ".dec", filePath); // Restore original file
    }
}
