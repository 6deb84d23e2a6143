/*
 * Converts between BouncyCastle keys and certificates and .NET's X509 types for signing and store
 * import. For signing, the key comes either from an encrypted PKCS#8 PEM with its password or from
 * the certificate itself. For import, the certificate and key are packed into an in-memory PKCS#12
 * that .NET loads into the My store. The passwords dictionary is the only state.
 * RegisterCertificate first proves the password opens the key and then records the password by
 * thumbprint. IsCertificateLoaded and GetCertificatePassword read it until
 * ClearAllRegisteredCertificates empties it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Sage.PL.Common.Interfaces.Certificates;
using Sage.PL.Common.Tools;

namespace Sage.PL.Common.Business.Infrastructure.Certificates
{
    /// <summary>
    /// Certificates for signing: PEM certificates and encrypted PKCS#8 keys, the certificate stores, and the
    /// certificates whose key password the user gave in this session ("registered"), kept in memory.
    /// </summary>
    public class CertificateService : ICertificateService
    {
        /// <summary>
        /// Maps a certificate's Thumbprint to the password that decrypted its PEM key. It lives
        /// only as long as this instance.
        /// </summary>
        private readonly Dictionary<string, string> passwords = new Dictionary<string, string>();

        public X509Certificate2 CreateCertificateFromPem(byte[] pem)
        {
            // Parses the PEM with BouncyCastle and rebuilds a .NET certificate from its DER
            // encoding. The result carries no private key.
            return new X509Certificate2(new X509CertificateParser().ReadCertificate(pem).GetEncoded());
        }

        public X509Certificate2 GetCertificateFromStoreByThumbprint(string thumbprint, StoreLocation location)
        {
            using (var store = new X509Store(StoreName.My, location))
            {
                store.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted matches are found too. Among the
                // matches, the first one with a private key wins, and null is returned when there
                // is none.
                return store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault(c => c.HasPrivateKey);
            }
        }

        /// <summary>
        /// Signs the data (UTF-8, SHA-256) with the given encrypted key, or with the certificate's own key when none is
        /// given: RSA-PSS (salt 32) for RSA keys, ECDSA as r||s for EC keys; Base64URL. A certificate's key that its store
        /// does not let out signs in the store.
        /// </summary>
        public string ComputeUrlEncodedSignedSignature(string data, X509Certificate2 certificate, string privateKey, string password)
        {
            // An empty privateKey means the certificate's own key is used. GetCertificateKey
            // returns null when that key cannot be exported, and the branch below handles that
            // case.
            var key = string.IsNullOrEmpty(privateKey) ? GetCertificateKey(certificate) : ReadKey(privateKey, password);
            var bytes = Encoding.UTF8.GetBytes(data);
            if (key == null)
            {
                var rsa = certificate.GetRSAPrivateKey();
                // Signs inside the key's own provider, with RSA-PSS if the certificate has an RSA
                // key and ECDSA otherwise. .NET's ECDsa.SignData already returns r||s, matching
                // the BouncyCastle branch.
                return (rsa != null ? rsa.SignData(bytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pss)
                    : certificate.GetECDsaPrivateKey().SignData(bytes, HashAlgorithmName.SHA256)).EncodeBase64UrlToString();
            }
            // Any key that is not RSA is treated as EC. SHA256withRSAandMGF1 defaults the salt to
            // the digest length, 32 bytes, the same as .NET's PSS. PLAIN-ECDSA gives r||s rather
            // than DER, so both branches produce the same format.
            var signer = SignerUtilities.GetSigner(key is RsaKeyParameters ? "SHA256withRSAandMGF1" : "SHA256withPLAIN-ECDSA");
            // true puts the signer in signing mode.
            signer.Init(true, key);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return signer.GenerateSignature().EncodeBase64UrlToString();
        }

        public void ImportCertificateWithPrivateKey(X509Certificate2 certificate, string privateKey, string password, StoreLocation location, bool exportable)
        {
            // The PKCS#12 exists only in memory, so that the .NET constructor can load the
            // certificate and key together. It is protected with the same password as the PEM key.
            var pkcs12 = new Pkcs12StoreBuilder().Build();
            // ReadKey runs before the store is opened, so a wrong password throws before anything
            // is added. The key is stored under the thumbprint alias, with the certificate as its
            // one-element chain.
            pkcs12.SetKeyEntry(certificate.Thumbprint, new AsymmetricKeyEntry(ReadKey(privateKey, password)),
                new[] { new X509CertificateEntry(DotNetUtilities.FromX509Certificate(certificate)) });
            var pfx = new MemoryStream();
            pkcs12.Save(pfx, password.ToCharArray(), new SecureRandom());

            // PersistKeySet keeps the key after the object goes away, and the key container
            // follows the store location. Without Exportable, GetCertificateKey's export later
            // fails, and signing then happens in the store.
            var flags = X509KeyStorageFlags.PersistKeySet
                | (location == StoreLocation.LocalMachine ? X509KeyStorageFlags.MachineKeySet : X509KeyStorageFlags.UserKeySet)
                | (exportable ? X509KeyStorageFlags.Exportable : 0);
            using (var store = new X509Store(StoreName.My, location))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(new X509Certificate2(pfx.ToArray(), password, flags));
            }
        }

        public void RegisterCertificate(X509Certificate2 certificate, string privateKey, string password)
        {
            // This call only checks that the password opens the key. The key and the PEM text are
            // discarded, and only the password is kept.
            ReadKey(privateKey, password);
            // Overwrites any earlier password for the same thumbprint.
            passwords[certificate.Thumbprint] = password;
        }

        public bool IsCertificateLoaded(string thumbprint) => passwords.ContainsKey(thumbprint);

        /// <summary>
        /// Throws KeyNotFoundException for an unregistered thumbprint, so check IsCertificateLoaded
        /// first.
        /// </summary>
        public string GetCertificatePassword(string thumbprint) => passwords[thumbprint];

        public void ClearAllRegisteredCertificates() => passwords.Clear();

        private static AsymmetricKeyParameter ReadKey(string privateKey, string password)
        {
            // Reads the first PEM block. Its content must be an encrypted PKCS#8 structure, which
            // DecryptKey opens with the password and turns into a BouncyCastle key.
            var pem = new PemReader(new StringReader(privateKey)).ReadPemObject();
            return PrivateKeyFactory.DecryptKey(password.ToCharArray(), pem.Content);
        }

        // Null when the store does not let the key out.
        private static AsymmetricKeyParameter GetCertificateKey(X509Certificate2 certificate)
        {
            try
            {
                var rsa = certificate.GetRSAPrivateKey();
                if (rsa != null)
                {
                    // Exporting with private parameters needs an exportable key. Otherwise it
                    // throws the CryptographicException that is caught below.
                    return DotNetUtilities.GetRsaKeyPair(rsa.ExportParameters(true)).Private;
                }
                // With no RSA key, an EC key is assumed. D is read as a positive big-endian
                // integer, and the curve is given by its OID.
                var ec = certificate.GetECDsaPrivateKey().ExportParameters(true);
                return new ECPrivateKeyParameters("EC", new BigInteger(1, ec.D), new DerObjectIdentifier(ec.Curve.Oid.Value));
            }
            catch (CryptographicException)
            {
                // Null makes ComputeUrlEncodedSignedSignature sign through the certificate's own
                // provider instead.
                return null;
            }
        }
    }
}
