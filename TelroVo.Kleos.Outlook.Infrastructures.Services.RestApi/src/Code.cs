/*
 * Makes a PKCE verifier and challenge pair and keeps it in two static fields shared by every
 * caller. Both are null until Init runs, and each Init replaces both together.
 */
using System;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class Code
    {
        private const string SEED = "abcdefghijklmnopqrstuvwxyz123456789";

        public static string CodeVerifier;
        public static string CodeChallenge; // Base64Url encoded

        public static void Init()
        {
            CodeVerifier = GenerateNonce();
            CodeChallenge = GenerateCodeChallenge(CodeVerifier);
        }
        private static string GenerateNonce()
        {
            char[] chars = new char[128];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                var buffer = new byte[4];
                for (int i = 0; i < chars.Length; i++)
                {
                    rng.GetBytes(buffer);
                    // Each character takes a fresh random 32-bit value modulo the 35 characters of
                    // SEED; for example, 40 % 35 = 5 gives 'f'.
                    chars[i] = SEED[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)SEED.Length)];
                }
            }
            return new string(chars);
        }

        private static string GenerateCodeChallenge(string codeVerifier)
        {
            var sha256 = System.Security.Cryptography.SHA256.Create();
            var challengeBytes = sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(codeVerifier));
            var base64Encoded = Convert.ToBase64String(challengeBytes);
            var urlEncoded = System.Text.RegularExpressions.Regex.Replace(base64Encoded, @"\+", "-");
            urlEncoded = System.Text.RegularExpressions.Regex.Replace(urlEncoded, @"\/", "_");
            // SHA-256 yields 32 bytes, which are 44 base64 characters ending in one "=". Swapping
            // "+" and "/" and dropping the padding leaves the 43-character base64url form.
            urlEncoded = System.Text.RegularExpressions.Regex.Replace(urlEncoded, @"=+$", "");
            return urlEncoded;
        }
    }
}
