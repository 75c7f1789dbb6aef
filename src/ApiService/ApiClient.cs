/*
 * Builds one shared HttpClient on first use. Requests pass through a TokenHandler that wraps an
 * HttpClientHandler, which pins the server's public key and presents a client certificate. The
 * validation callback compares PublicKeySha256Fingerprint with the pinned bytes, both as lowercase
 * hex. GetHttpClient sets the base address only while none has been set yet.
 */
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using LantaVia.Storage;
using LantaVia.Utils;

namespace LantaVia.ApiService;

internal sealed class ApiClient {
    /// <summary>
    /// With the default Lazy mode the client is built once, even on concurrent first access, and
    /// the handler, storage and id helper created here live for the process.
    /// </summary>
    private static readonly Lazy<HttpClient> lazyHttpClient = new Lazy<HttpClient>(() =>
        new HttpClient(new TokenHandler(getHttpHandler(), new SecureSmallDataStorage(), new UniqueIdHelper())));

    // Helper method to convert byte array to hex (lowercase)
    private static string ToHexLower(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();

    /// <summary>
    /// Hashes the full DER encoding, so the result changes whenever any certificate field changes,
    /// not only the key.
    /// </summary>
    public static string CertSha256Fingerprint(X509Certificate2 cert) {
        using var sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(cert.RawData); // DER of the whole cert
        return ToHexLower(hash);
    }

    /// <summary>
    /// Hashes the SubjectPublicKeyInfo for RSA or ECDSA keys, so certificates reissued with the
    /// same key keep the same fingerprint; any exception falls through to hashing GetPublicKey
    /// bytes.
    /// </summary>
    public static string PublicKeySha256Fingerprint(X509Certificate2 cert) {
        try {
            // RSA?
            var rsa = cert.GetRSAPublicKey();
            if (rsa != null) {
                byte[] spki = rsa.ExportSubjectPublicKeyInfo();
                using var sha256 = SHA256.Create();
                return ToHexLower(sha256.ComputeHash(spki));
            }

            // ECDSA?
            var ecdsa = cert.GetECDsaPublicKey();
            if (ecdsa != null) {
                byte[] spki = ecdsa.ExportSubjectPublicKeyInfo();
                using var sha256 = SHA256.Create();
                return ToHexLower(sha256.ComputeHash(spki));
            }

            // Other algorithms: hash the encoded key value as a fallback.
            byte[] raw = cert.PublicKey.EncodedKeyValue.RawData; // inner BIT STRING content
            using var sha256alt = SHA256.Create();
            return ToHexLower(sha256alt.ComputeHash(raw));
        }
        catch { 
            // Fallback: hash the GetPublicKey() bytes if something odd happens
            var raw = cert.GetPublicKey();
            using var sha256 = SHA256.Create();
            return ToHexLower(sha256.ComputeHash(raw));
        }
    }
    
    public static HttpClientHandler getHttpHandler() {
        var handler = new HttpClientHandler();

        handler.ServerCertificateCustomValidationCallback =
            (HttpRequestMessage message, X509Certificate2 serverCert, X509Chain chain, System.Net.Security.SslPolicyErrors sslErrors)
                => {
            if (serverCert == null)
                return false;
            
            // Encoded the same way as ToHexLower, so equal bytes give equal strings.
            string expectedHex = BitConverter.ToString(Cert.public_pin_cert_hash).Replace("-", "").ToLowerInvariant();
            string actualHex = PublicKeySha256Fingerprint(serverCert);

            // The connection is accepted exactly when the fingerprints match; chain and sslErrors
            // are not consulted.
            return actualHex == expectedHex;
        };
        
        // Both stored values are read as text and then base64-decoded: the first into certificate
        // bytes, the second into the UTF-8 password.
        string CLIENT_CERT_FILE = Encoding.Default.GetString(Cert.prod_cert);
        string CLIENT_CERT_FILE_PASSWORD = Encoding.Default.GetString(Cert.prod_cert_pass);
        handler.ClientCertificates.Add(new X509Certificate2(Convert.FromBase64String(CLIENT_CERT_FILE), Encoding.UTF8.GetString(Convert.FromBase64String(CLIENT_CERT_FILE_PASSWORD))));

        return handler;
    }

    public static HttpClient GetHttpClient(string url) {
        // Only the first URL is kept; later calls with a different URL return the same client
        // unchanged.
        if (Instance.BaseAddress == null) {
            Instance.BaseAddress = new Uri(url);
        }

        return Instance;
    }

    // Public property to access the single instance
    private static HttpClient Instance {
        get {
            // Return the lazily instantiated client
            return lazyHttpClient.Value;
        }
    }
}
