/*
 * Tests the KSeF QR-code link generator and the KSeF certificate service, which share one
 * container. MakeCertificate creates a fresh key pair and a self-signed certificate, stores them
 * with the key in password-encrypted PKCS#8, and assigns them to user 1. Every later
 * CertificateLink call therefore signs with the certificate assigned most recently. Passwords come
 * from CertificatePasswordPromptStub, whose Answers queue must be filled before a link needs the
 * key. Verifies checks each link's signature independently with BouncyCastle, and
 * TemporaryUserStore redirects the per-user certificate store to a temporary folder for the whole
 * class.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO.Pem;
using Org.BouncyCastle.X509;
using Sage.PL.Common;
using Sage.PL.Common.Business.Interfaces;
using Sage.PL.Common.Business.Interfaces.Ksef;
using Sage.PL.Common.Business.Interfaces.KsefCertificates.DTO;
using Sage.PL.Common.Interfaces.Certificates;
using Stubs;
using Unity;
using Xunit;
using PemWriter = Org.BouncyCastle.OpenSsl.PemWriter;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Tests
{
    // Mono keeps the user's certificate store and keys under XDG_CONFIG_HOME/.mono: the tests use a temporary one.
    public class TemporaryUserStore : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder name. Field initializers run before the constructor
        /// body, so previous captures the variable before it is overwritten and Dispose can put it
        /// back, removing it again when it was unset.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ksef-tests-" + Guid.NewGuid());
        private readonly string previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public TemporaryUserStore() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
            // The folder exists only once something was written to the store. The recursive delete
            // removes the stored certificates and key containers with it.
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// IClassFixture creates one TemporaryUserStore before the first test of the class and disposes
    /// it after the last, so every test here works in the temporary store.
    /// </summary>
    public class KsefTests : TestHost, IClassFixture<TemporaryUserStore>
    {
        private const string Password = "tajne";
        /// <summary>
        /// A fixed 32-byte hash in standard Base64. HashUrl is the form in which both link kinds
        /// are expected to carry it.
        /// </summary>
        private static readonly string Hash = Convert.ToBase64String(Enumerable.Range(0, 32).Select(i => (byte)(i % 3 == 0 ? 0xFB : 0xFF)).ToArray());
        private const string HashUrl = "-___-___-___-___-___-___-___-___-___-___-_8";

        private IKsefQrCodeUrlGenerator Generator => Resolve<IKsefQrCodeUrlGenerator>();
        private IKsefCertificatesService Certificates => Resolve<IKsefCertificatesService>();
        private CertificatePasswordPromptStub Prompt => (CertificatePasswordPromptStub)Resolve<ICertificatePasswordUIService>();

        /// <summary>
        /// As the expected prefix in the next tests shows, the link places the identifier type and
        /// the third argument before the first one.
        /// </summary>
        private string CertificateLink() => Generator.BuildCertificateVerificationUrl("1111111111", KsefTaxPayerIdentifierType.Nip, "2222222222", Hash);

        [Fact]
        public void InvoiceLinkHasNipDateAndBase64UrlHash()
        {
            // The path carries the first identifier, then the date in day-month-year order with
            // the time of day dropped, then the hash in its URL form.
            Assert.Equal($"http://localhost:8085/ksef/client-app/invoice/1111111111/05-03-2026/{HashUrl}",
                Generator.BuildInvoiceVerificationUrl("1111111111", new DateTime(2026, 3, 5, 23, 10, 0), Hash));
        }

        [Fact]
        public void CertificateLinkIsSignedWithRsaAndEcKeys()
        {
            // Runs once with an RSA key and once with an EC key. Each pass creates and assigns a
            // new certificate and queues a password for its key.
            foreach (var ec in new[] { false, true })
            {
                var (certificate, _) = MakeCertificate(ec);
                Prompt.Answers.Enqueue((Password, false));

                var link = CertificateLink();

                // The serial in the link is compared with X509Certificate2.SerialNumber, its
                // hexadecimal text form.
                var serial = new X509Certificate2(certificate.GetEncoded()).SerialNumber;
                Assert.StartsWith($"http://localhost:8085/ksef/client-app/certificate/Nip/2222222222/1111111111/{serial}/{HashUrl}/", link);
                Assert.True(Verifies(link, certificate));
            }
        }

        [Fact]
        public void UriThatIsNotAbsoluteGivesMinistryBaseAndSignatureLeavesOutProtocol()
        {
            var (certificate, _) = MakeCertificate(false);
            var config = Path.GetTempFileName();
            // Copies the running configuration to a temporary file and strips the scheme from the
            // configured KSeF base. A second application domain is needed because each domain
            // reads its own configuration file.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("http://localhost:8085/ksef", "localhost/ksef"));
            var domain = AppDomain.CreateDomain("KSeF", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // OtherHost derives from MarshalByRefObject, so this yields a proxy: Links runs
                // inside the new domain with its configuration, and the string array comes back by
                // value.
                var links = ((OtherHost)domain.CreateInstanceAndUnwrap(typeof(OtherHost).Assembly.FullName, typeof(OtherHost).FullName)).Links();

                Assert.StartsWith("https://qr.ksef.mf.gov.pl/client-app/invoice/", links[0]);
                Assert.StartsWith("https://qr.ksef.mf.gov.pl/client-app/certificate/", links[1]);
                Assert.True(Verifies(links[1], certificate));
            }
            finally
            {
                // Runs even when an assertion fails, so the extra domain and the temporary
                // configuration never outlive the test.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        // A host with another configuration, in its own application domain.
        public class OtherHost : MarshalByRefObject
        {
            public string[] Links()
            {
                // Host.Start builds a fresh container inside this domain, so its password stub has
                // its own empty queue and needs its own answer before the certificate link is
                // built.
                var container = Host.Start();
                ((CertificatePasswordPromptStub)container.Resolve<ICertificatePasswordUIService>()).Answers.Enqueue((Password, false));
                var generator = container.Resolve<IKsefQrCodeUrlGenerator>();
                return new[] { generator.BuildInvoiceVerificationUrl("1111111111", DateTime.Today, Hash),
                    generator.BuildCertificateVerificationUrl("1111111111", KsefTaxPayerIdentifierType.Nip, "2222222222", Hash) };
            }
        }

        [Fact]
        public void PasswordIsAskedOnceUntilLogOff()
        {
            var (certificate, _) = MakeCertificate(true);
            Prompt.Answers.Enqueue((Password, false));

            // The first link uses up the single queued password, and the second is signed without
            // asking again, so the decrypted key is kept between calls.
            CertificateLink();
            Assert.True(Verifies(CertificateLink(), certificate));
            Assert.Single(Prompt.Asked);

            ((LoginServiceStub)Resolve<ILoginService>()).LogOff();
            // After LogOff the key is asked for again, so the kept key lasts only for the login
            // session.
            Prompt.Answers.Enqueue((Password, false));
            Assert.True(Verifies(CertificateLink(), certificate));
            Assert.Equal(2, Prompt.Asked.Count);
        }

        [Fact]
        public void CertificateLinkIsRefused()
        {
            // The checks go in order. First there is no certificate, then one that becomes valid a
            // day later, then one that expired. Each MakeCertificate call reassigns user 1 to the
            // newest certificate.
            Assert.Equal("Brak certyfikatu Ksef.", Assert.Throws<InvalidOperationException>(() => CertificateLink()).Message);

            MakeCertificate(false, validFromDays: 1);
            Assert.Equal("Certyfikat KSeF nieaktywny.", Assert.Throws<InvalidOperationException>(() => CertificateLink()).Message);

            MakeCertificate(false, validFromDays: -30, validToDays: -1);
            Assert.Equal("Certyfikat KSeF wygasł.", Assert.Throws<InvalidOperationException>(() => CertificateLink()).Message);

            var (certificate, _) = MakeCertificate(false);
            // A valid certificate with an empty answer queue is refused for lack of a password.
            Assert.Equal("Brak hasła do klucza KSeF.", Assert.Throws<InvalidOperationException>(() => CertificateLink()).Message);

            Prompt.Answers.Enqueue(("złe hasło", false));
            // A wrong password fails with an exception of unpinned type. The correct one then
            // works, so a failed attempt leaves nothing kept that would block the next.
            Assert.ThrowsAny<Exception>(() => CertificateLink());
            Prompt.Answers.Enqueue((Password, false));
            Assert.True(Verifies(CertificateLink(), certificate));
        }

        [Fact]
        public void CertificateInStoreSignsWithoutPasswordAndIsImportedWhenUserChooses()
        {
            X509Certificate installed;
            AsymmetricKeyParameter key;
            // Generates certificates until one is installed with a retrievable private key, as the
            // comment on Install explains.
            do (installed, key) = MakeCertificate(false);
            while (!Install(installed, key));

            Assert.True(Verifies(CertificateLink(), installed));
            // A certificate found in the store with its key signs without any password prompt.
            Assert.Empty(Prompt.Asked);

            // The second value in each answer is the user's import choice. The first link imports
            // the new certificate, and later links still sign with it.
            var (imported, _) = MakeCertificate(false);
            Prompt.Answers.Enqueue((Password, true));
            Assert.True(Verifies(CertificateLink(), imported));
            Prompt.Answers.Enqueue((Password, false));
            Assert.True(Verifies(CertificateLink(), imported));
            Assert.True(Verifies(CertificateLink(), imported));
        }

        // Installed as Mono keeps it: the key in a container named after the certificate's hash. Mono's store drops
        // about one key in twenty (it pads the key's numbers with zero bytes that its TLS library refuses): false then.
        private static bool Install(X509Certificate certificate, AsymmetricKeyParameter key)
        {
            // The container name is the hexadecimal SHA-256 of the to-be-signed certificate part.
            // BitConverter.ToString separates byte pairs with dashes, which Replace removes.
            // PersistKeyInCsp keeps the key after this object is gone.
            var rsa = new RSACryptoServiceProvider(new CspParameters
                { KeyContainerName = BitConverter.ToString(DigestUtilities.CalculateDigest("SHA-256", certificate.GetTbsCertificate())).Replace("-", "") });
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)key));
            rsa.PersistKeyInCsp = true;
            var added = new X509Certificate2(certificate.GetEncoded());
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadWrite);
                store.Add(added);
            }
            // Reopening the store read-only and finding the certificate by thumbprint shows
            // whether the store pairs it with the persisted key. Index 0 assumes the Add above
            // succeeded.
            using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
            {
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, added.Thumbprint, false)[0].HasPrivateKey;
            }
        }

        [Fact]
        public void CertificatesAreAddedUpdatedDeletedAndAssigned()
        {
            var first = new KsefCertificateDTO { Name = "Pierwszy", ValidTo = DateTime.Today };
            var second = new KsefCertificateDTO { Name = "Drugi" };
            // AddCertificates writes the new ids back into the DTOs, which the later updates and
            // assignments use.
            Certificates.AddCertificates(new[] { first, second });
            first.Name = "Pierwszy zmieniony";
            first.ValidTo = null;
            Certificates.UpdateCertificates(new[] { first });
            Assign((1, first.Id), (2, first.Id), (3, second.Id));
            // User 1 moves to the second certificate. User 2's null removes the assignment, so the
            // lookup below returns -1 for a user without a certificate.
            Assign((1, second.Id), (2, null));

            // Names come back in alphabetical order, not insertion order.
            Assert.Equal(new[] { "Drugi", "Pierwszy zmieniony" }, Certificates.GetAllCertificates().Select(c => c.Name));
            Assert.Null(Certificates.GetCertificate(first.Id).ValidTo);
            Assert.Equal(second.Id, Certificates.GetCertificateIdForUser(1));
            Assert.Equal(-1, Certificates.GetCertificateIdForUser(2));
            // The mapping's order is not fixed, so the pairs are sorted before comparison.
            Assert.Equal(new[] { (1, second.Id), (3, second.Id) }, Certificates.GetAllUserIdsForCertificates().Select(p => (p.Key, p.Value)).OrderBy(p => p));

            // Deleting a certificate also removes its user assignments, so user 1 falls back to -1
            // and the mapping empties.
            Certificates.DeleteCertificates(new[] { second.Id });

            Assert.Equal(new[] { first.Id }, Certificates.GetAllCertificates().Select(c => c.Id));
            Assert.Null(Certificates.GetCertificate(second.Id));
            Assert.Equal(-1, Certificates.GetCertificateIdForUser(1));
            Assert.Empty(Certificates.GetAllUserIdsForCertificates());
        }

        [Fact]
        public void EmptyInputChangesNothing()
        {
            var certificate = new KsefCertificateDTO { Name = "Jedyny" };
            Certificates.AddCertificates(new[] { certificate });
            Assign((1, certificate.Id));

            // Null and empty collections are accepted by every method without error and change
            // nothing stored.
            Certificates.AddCertificates(null);
            Certificates.UpdateCertificates(new KsefCertificateDTO[0]);
            Certificates.DeleteCertificates(new int[0]);
            Certificates.UpdateKsefCertificatesUsers(null);

            Assert.Single(Certificates.GetAllCertificates());
            Assert.Equal(certificate.Id, Certificates.GetCertificateIdForUser(1));
        }

        // A self-signed RSA or EC P-256 certificate, its key in encrypted PKCS#8: user 1's KSeF certificate.
        private (X509Certificate, AsymmetricKeyParameter) MakeCertificate(bool ec, int validFromDays = -1, int validToDays = 30)
        {
            // Builds either a 2048-bit RSA key or a P-256 EC key, then a certificate whose issuer
            // equals its subject, signed with its own private key under a random 64-bit serial.
            // The validity offsets in days drive the refusals in CertificateLinkIsRefused. The
            // certificate's dates are set in UTC, while the stored DTO uses local time.
            var random = new SecureRandom();
            var pairs = ec ? new ECKeyPairGenerator() : (IAsymmetricCipherKeyPairGenerator)new RsaKeyPairGenerator();
            pairs.Init(ec ? new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, random) : new KeyGenerationParameters(random, 2048));
            var keys = pairs.GenerateKeyPair();
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random));
            var name = new X509Name("CN=Jan Kowalski");
            generator.SetIssuerDN(name);
            generator.SetSubjectDN(name);
            generator.SetNotBefore(DateTime.UtcNow.AddDays(validFromDays));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(validToDays));
            generator.SetPublicKey(keys.Public);
            var certificate = generator.Generate(new Asn1SignatureFactory(ec ? "SHA256withECDSA" : "SHA256withRSA", keys.Private, random));

            var dto = new KsefCertificateDTO
            {
                Name = "Jan Kowalski",
                ValidFrom = DateTime.Now.AddDays(validFromDays),
                ValidTo = DateTime.Now.AddDays(validToDays),
                CrtData = Pem(new MiscPemGenerator(certificate)),
                KeyData = Pem(new Pkcs8Generator(keys.Private, Pkcs8Generator.PbeSha1_3DES) { Password = Password.ToCharArray() })
            };
            // Storing and assigning happen here, so each call replaces user 1's certificate for
            // the next link.
            Certificates.AddCertificates(new[] { dto });
            Assign((1, dto.Id));
            return (certificate, keys.Private);
        }

        private void Assign(params (int User, int? Certificate)[] pairs)
        {
            // A null certificate id in a pair removes that user's assignment.
            Certificates.UpdateKsefCertificatesUsers(pairs.Select(p => new KsefCertificatesUsersUpdate { UserId = p.User, CertificateId = p.Certificate }));
        }

        /// <summary>
        /// Returns the PEM text as UTF-8 bytes, the form CrtData and KeyData hold.
        /// </summary>
        private static byte[] Pem(PemObjectGenerator pem)
        {
            var text = new StringWriter();
            new PemWriter(text).WriteObject(pem);
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        // The link's last part signs the rest without "https://" (KSeF QR code II).
        private static bool Verifies(string link, X509Certificate certificate)
        {
            var cut = link.LastIndexOf('/');
            var data = Encoding.UTF8.GetBytes(link.Substring(0, cut).Replace("https://", ""));
            // Base64url is turned back into Base64 and padded to a multiple of four. For example,
            // 342 characters give 342 % 4 = 2 and (4 − 2) % 4 = 2 pad signs, while 344 characters
            // give none.
            var encoded = link.Substring(cut + 1).Replace('-', '+').Replace('_', '/');
            var signature = Convert.FromBase64String(encoded + new string('=', (4 - encoded.Length % 4) % 4));
            var key = certificate.GetPublicKey();
            if (key is RsaKeyParameters)
            {
                // RSA links must carry a PSS signature over SHA-256 with a 32-byte salt.
                var pss = new PssSigner(new RsaEngine(), new Sha256Digest(), 32);
                pss.Init(false, key);
                pss.BlockUpdate(data, 0, data.Length);
                return pss.VerifySignature(signature);
            }
            var ecdsa = new ECDsaSigner();
            ecdsa.Init(false, key);
            // The EC signature must be exactly 64 bytes: r and s as 32-byte big-endian halves, not
            // DER. It is checked against the SHA-256 digest of the data.
            return signature.Length == 64 && ecdsa.VerifySignature(DigestUtilities.CalculateDigest("SHA-256", data),
                new BigInteger(1, signature, 0, 32), new BigInteger(1, signature, 32, 32));
        }
    }
}
