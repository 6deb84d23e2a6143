/*
 * Encodes bytes as unpadded Base64url: '=' padding is removed, '+' becomes '-', and '/' becomes
 * '_'.
 */
using System;

namespace Sage.PL.Common.Tools
{
    public static class Base64UrlExtensions
    {
        public static string EncodeBase64UrlToString(this byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
