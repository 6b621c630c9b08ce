/*
 * Encrypts and decrypts strings with Windows DPAPI in the current-user scope. Text is converted to
 * bytes as UTF-8, and the protected form is stored as Base64. When protection succeeds,
 * Unprotect(Protect(s)) returns s for the same Windows user.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace InsightPy.Services
{
    /// <summary>
    /// DPAPI（Windows CurrentUser）による保護/復号。
    /// 別PCや別ユーザーでは復号できない。
    /// </summary>
    public static class Dpapi
    {
        /// <summary>平文を保護して Base64（CurrentUser スコープ）で返す。失敗時は空。</summary>
        public static string Protect(string plain)
        {
            // Null or empty input and any exception both give an empty string in either method, so
            // callers cannot tell a failure from empty input.
            if (string.IsNullOrEmpty(plain)) return "";
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(plain);
                byte[] enc = ProtectedData.Protect(data, null, DataProtectionScope.CurrentUser);
                return Convert.ToBase64String(enc);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>Base64 の暗号文を復号して平文を返す。失敗時は空。</summary>
        public static string Unprotect(string enc)
        {
            if (string.IsNullOrEmpty(enc)) return "";
            try
            {
                byte[] data = Convert.FromBase64String(enc);
                byte[] dec = ProtectedData.Unprotect(data, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(dec);
            }
            catch
            {
                return "";
            }
        }
    }
}
