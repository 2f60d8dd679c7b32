using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    public static class AESEncryption
    {

        /// <summary>
        /// Decripta la stringa encriptata
        /// </summary>
        /// <param name="CipherText">Stringa da Decriptare</param>
        /// <param name="Password">Password usata per encriptare la stringa</param>
        /// <param name="Salt">Stringa usata come salt</param>
        /// <param name="HashAlgorithm">Nome dell'algoritmo hash , supportati MD5</param>
        /// <param name="PasswordIterations">numero di volte che viene iterato l'hash</param>
        /// <param name="InitialVector">Stringa di 16 bytes usata per inizializzare l'algoritmo di encriptazione</param>
        /// <param name="KeySize">Grandezza della chiave in bit (128,192,256)</param>
        /// <returns>Stringa decriptata</returns>
        public static string Decrypt(
            string CipherText, 
            string Password,
            string Salt = "SALT_PLACEHOLDER",
            string HashAlgorithm = "MD5",
            int PasswordIterations =2 ,
            string InitialVector = "IV_PLACEHOLDER16",
            int KeySize = 256)
        {
            try
            {
                // The initial vector is read as ASCII and must come out at 16 bytes, the Rijndael
                // default block size, or CreateDecryptor rejects it.
                byte[] initialVectorBytes = Encoding.ASCII.GetBytes(InitialVector);
                byte[] saltValueBytes = Encoding.ASCII.GetBytes(Salt);

                byte[] cipherTextBytes = Convert.FromBase64String(CipherText);


                // Password, salt, hash name and iteration count must match the encrypting side to
                // regenerate the same key.
                PasswordDeriveBytes password = new PasswordDeriveBytes(Password, saltValueBytes, HashAlgorithm, PasswordIterations);

                // KeySize is in bits, so 256 gives 32 key bytes.
                byte[] keyBytes = password.GetBytes(KeySize / 8);

                RijndaelManaged rijndaelManaged = new RijndaelManaged();
                rijndaelManaged.Mode = CipherMode.CBC;

                // Padding removal means the plaintext is never longer than the ciphertext, so this
                // buffer is large enough.
                byte[] plainTextBytes = new byte[cipherTextBytes.Length];
                int DecryptedByteCount = 0;

                using (ICryptoTransform dec = rijndaelManaged.CreateDecryptor(keyBytes,initialVectorBytes))
                {
                    using (MemoryStream memSt = new MemoryStream(cipherTextBytes))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memSt, dec, CryptoStreamMode.Read))
                        {

                            DecryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                            memSt.Close();
                            cryptoStream.Close();
                        }
                    }
                }

                // Only the counted bytes are decoded, so the unused zero tail of the buffer is
                // left out.
                return Encoding.UTF8.GetString(plainTextBytes, 0, DecryptedByteCount);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
