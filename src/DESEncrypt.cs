/*
 * Encrypts and decrypts text with AES-128 in CBC mode with PKCS7 padding and carries the
 * ciphertext as Base64. Both directions build the key from the password's UTF-8 bytes in the same
 * way, so a string only decrypts with the same password and iv it was encrypted with.
 */
using System;
using System.Text;

namespace GardeLio
{
    public class DESEncrypt
    {
        public DESEncrypt()
        {

        }


        public void Test()
        {
            string key = "1234567890123456";
            string iv = "1234567890123456";
            // "你好abc123" is 12 UTF-8 bytes, so PKCS7 pads it to one 16-byte block and the Base64
            // result is 24 characters; decrypting that gives the input back.
            string a = AESEncrypt("你好abc123", key,iv);
            a = AESDecrypt(a, key,iv);
        }


        public static string AESEncrypt(string text, string password, string iv)
        {
            System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();
            aes.Mode = System.Security.Cryptography.CipherMode.CBC;
            aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
            // KeySize is set before Key is assigned because changing KeySize discards any key
            // already set.
            aes.KeySize = 128;
            aes.BlockSize = 128;
            //密匙
            byte[] bKey = System.Text.Encoding.UTF8.GetBytes(password);

            // The key is always 16 bytes: a longer password is cut to its first 16 UTF-8 bytes and
            // a shorter one is zero-filled, so "abc" becomes 61 62 63 followed by 13 zero bytes.
            byte[] aesKey = new byte[16];
            int len = bKey.Length;
            if (len > aesKey.Length)
                len = aesKey.Length;
            System.Array.Copy(bKey, aesKey, len);
            aes.Key = aesKey;
            byte[] bytesIV = System.Text.Encoding.UTF8.GetBytes(iv);
            byte[] bIV = new byte[16];
            for (int i = 0; i < bIV.Length; i++)
            {
                if (i < bytesIV.Length)
                    bIV[i] = bytesIV[i];
                else
                    bIV[i] = 0;
            }
            aes.IV = bIV;
            var encrypt = aes.CreateEncryptor();
            byte[] bytestr = System.Text.Encoding.UTF8.GetBytes(text);
            // An input that is already a multiple of 16 bytes still gains a whole padding block,
            // so 16 bytes encrypt to 32.
            byte[] a = encrypt.TransformFinalBlock(bytestr, 0, bytestr.Length);
            encrypt.Dispose();
            aes.Dispose();
            return Convert.ToBase64String(a);
        }

        public static string AESDecrypt(string text, string password,string iv)
        {
            try
            {
                System.Security.Cryptography.RijndaelManaged aes = new System.Security.Cryptography.RijndaelManaged();
                aes.Mode = System.Security.Cryptography.CipherMode.CBC;
                aes.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
                aes.KeySize = 128;
                aes.BlockSize = 128;
                //密匙 
                byte[] bytestext = Convert.FromBase64String(text);
                byte[] bKey = System.Text.Encoding.UTF8.GetBytes(password);

                byte[] aesKey = new byte[16];
                int len = bKey.Length;
                if (len > aesKey.Length)
                    len = aesKey.Length;
                System.Array.Copy(bKey, aesKey, len);
                aes.Key = aesKey;
                byte[] bytesIV = System.Text.Encoding.UTF8.GetBytes(iv);
                byte[] bIV = new byte[16];
                for (int i = 0; i < bIV.Length; i++)
                {
                    if (i < bytesIV.Length)
                        bIV[i] = bytesIV[i];
                    else
                        bIV[i] = 0;
                }
                aes.IV = bIV;
                var decrypt = aes.CreateDecryptor();
                var a = decrypt.TransformFinalBlock(bytestext, 0, bytestext.Length);
                decrypt.Dispose();
                aes.Dispose();
                return System.Text.Encoding.UTF8.GetString(a);
            }
            catch (Exception) { throw; }
        }

    }
}
