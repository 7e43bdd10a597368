/*
 * Holds two independent static helpers: one signs a payload with HMAC-SHA256 keyed by the ASCII
 * bytes of a secret and returns the hash as Base64, the other derives a secret string from a
 * tournament GUID.
 */
using System;
using System.Linq;
using System.Text;

namespace Managers
{
    public class CheckSumHelper
    {
        public static string CreateCheckSum(string payloadData, string secret)
        {
            {
                secret ??= "";
                var encoding = new ASCIIEncoding();

                byte[] keyByte = encoding.GetBytes(secret);
                byte[] messageBytes = encoding.GetBytes(payloadData);
                using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(keyByte))
                {
                    byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                    return Convert.ToBase64String(hashmessage);
                }
            }
        }

        public static string CreateSecretKey(Guid tournamentId)
        {
            // Format "N" yields 32 hex digits without hyphens, which are returned in reverse
            // character order.
            var guidHex = tournamentId.ToString("N");
            var secretHex = new string(guidHex.Reverse().ToArray());
            return secretHex;
        }
    }
}
