/*
 * Holds certificate-related values as static byte arrays that are set when the type is first used.
 * Each string field is ASCII-encoded as is, so callers get the string's characters and must decode
 * them further themselves.
 */
using System.Text;

namespace LantaVia.ApiService;

public static class Cert
{
    public static byte[] prod_cert = Encoding.ASCII.GetBytes("PROD_CLIENT_CERT_PFX_BASE64_PLACEHOLDER");
    public static byte[] prod_cert_pass = Encoding.ASCII.GetBytes("PROD_CLIENT_CERT_PASSWORD_PLACEHOLDER");

    public static byte[] debug_pin_cert = Encoding.ASCII.GetBytes("DEBUG_PINNED_CERT_BASE64_PLACEHOLDER");
    public static byte[] public_pin_cert = Encoding.ASCII.GetBytes("PUBLIC_PINNED_CERT_BASE64_PLACEHOLDER");
    /// <summary>
    /// Unlike the fields above, this is a literal 32-byte binary value, not encoded text.
    /// </summary>
    public static byte[] public_pin_cert_hash = {123, 58, 145, 71, 137, 250, 175, 13, 156, 192, 137, 107, 192, 114, 68, 234, 142, 183, 222, 104, 25, 157, 175, 151, 115, 183, 142, 116, 150, 91, 100, 89};

}
