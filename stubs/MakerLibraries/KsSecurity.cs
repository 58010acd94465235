// Replacement for the maker's KsSecurity library: MD5 and RSA over System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;

namespace KsSecurity
{
    /// <summary>
    /// MD5
    /// </summary>
    public static class MD5Security
    {
        /// <summary>
        /// Hex MD5 of the UTF-8 text.
        /// </summary>
        public static string GenerateMD5(string text)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }
    /// <summary>
    /// RSA
    /// </summary>
    public static class RSAFromPkcs8
    {
        /// <summary>
        /// Encrypts with the public key (base64 of its X.509 SubjectPublicKeyInfo), PKCS#1 v1.5 padding;
        /// gives the ciphertext as base64.
        /// </summary>
        public static string Encrypt(string plaintext, string publicKey)
        {
            using (var rsa = RSA.Create())
            {
                rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                return Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(plaintext), RSAEncryptionPadding.Pkcs1));
            }
        }
    }
}
