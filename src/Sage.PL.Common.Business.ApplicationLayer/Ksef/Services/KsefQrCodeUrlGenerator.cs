/*
 * Builds the two verification links that KSeF QR codes carry: a plain invoice link, and a
 * certificate link signed with the logged-in user's KSeF certificate. Both share a base address
 * taken from the KSeF:Uri app setting, or from a built-in default, with /client-app appended. The
 * signing certificate is taken from a Windows store when one is present. Otherwise its key
 * password comes from the certificate service's registered entries or from an optional prompt, and
 * registered entries are cleared on user log-off.
 */
using System.ComponentModel;
using Sage.PL.Common.Business.Interfaces;
using Sage.PL.Common.Business.Interfaces.Ksef;
using Sage.PL.Common.Interfaces.Certificates;
using Sage.PL.Common.Tools;
using Sage.PL.Users.Interfaces.Services;
using System;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Sage.PL.Common.Business.ApplicationLayer.Ksef.Services
{
    public class KsefQrCodeUrlGenerator : IKsefQrCodeUrlGenerator
    {
        private readonly string _baseUrl;
        private readonly ICertificateService _certificateService;
        /// <summary>
        /// May be null because it is an optional dependency; then no prompt is possible.
        /// </summary>
        private readonly ICertificatePasswordUIService _passwordUiService;
        private readonly ILoginService _loginService;
        private readonly IKsefCertificatesService _ksefCertificatesService;

        public KsefQrCodeUrlGenerator(
            ICertificateService certificateService,
            ILoginService loginService,
            IKsefCertificatesService ksefCertificatesService,
            [Unity.OptionalDependency] ICertificatePasswordUIService passwordUiService = null)
        {
            var baseUrl = GetCorrectKsefUri();

            if (string.IsNullOrEmpty(baseUrl))
            {
                baseUrl = "https://qr.ksef.mf.gov.pl";
            }

            _baseUrl = baseUrl + "/client-app";
            _certificateService = certificateService;
            _passwordUiService = passwordUiService;
            _loginService = loginService;
            _ksefCertificatesService = ksefCertificatesService;

            // Certificates registered with their passwords in GetCertificatePassword are dropped
            // when the user logs off, so the next user is asked again.
            loginService.UserLoggingOff += OnUserLoggingOff;
        }

        private void OnUserLoggingOff(object sender, CancelEventArgs e)
        {
            _certificateService.ClearAllRegisteredCertificates();
        }

        /// <summary>
        /// Gives null for a missing key and for a relative or malformed value, so the constructor
        /// falls back to its default address.
        /// </summary>
        private static string GetCorrectKsefUri()
        {
            var uri = ConfigurationManager.AppSettings["KSeF:Uri"];
            if (Uri.IsWellFormedUriString(uri, UriKind.Absolute))
            {
                return uri;
            }

            return null;
        }

        public string BuildInvoiceVerificationUrl(string nip, DateTime issueDate, string invoiceHash)
        {
            var dateString = issueDate.ToString("dd-MM-yyyy");
            // The hash arrives as standard Base64 and is re-encoded with EncodeBase64UrlToString
            // so it can sit in a path segment; input that is not valid Base64 makes
            // Convert.FromBase64String throw FormatException.
            var urlEncodedResourceHash = Convert.FromBase64String(invoiceHash).EncodeBase64UrlToString();
            return $"{_baseUrl}/invoice/{nip}/{dateString}/{urlEncodedResourceHash}";
        }

        public string BuildCertificateVerificationUrl(
            string sellerNip, KsefTaxPayerIdentifierType contextIdentifierType, string contextIdentifierValue, string invoiceHash)
        {
            var privateKeyPassword = string.Empty;

            // The certificate is chosen per logged-in user, so CurrentUser must be set before this
            // call.
            int ksefCertificateId = _ksefCertificatesService.GetCertificateIdForUser(_loginService.CurrentUser.Id);
            var ksefCertificate = _ksefCertificatesService.GetCertificate(ksefCertificateId);

            if (ksefCertificate == null)
            {
                throw new InvalidOperationException("Brak certyfikatu Ksef.");
            }

            var now = DateTime.Now;
            if (ksefCertificate.ValidFrom > now)
            {
                throw new InvalidOperationException("Certyfikat KSeF nieaktywny.");
            }

            // A null ValidTo means no end date; both bounds are compared with local time.
            if (ksefCertificate.ValidTo != null && ksefCertificate.ValidTo.Value < now)
            {
                throw new InvalidOperationException("Certyfikat KSeF wygasł.");
            }

            var signingCertificate = _certificateService.CreateCertificateFromPem(ksefCertificate.CrtData);
            var privateKey = Encoding.UTF8.GetString(ksefCertificate.KeyData);

            // A store copy is found by the PEM certificate's thumbprint, first in LocalMachine and
            // then in CurrentUser. A certificate imported earlier through the prompt lands in
            // CurrentUser, so later calls find it here and skip the password step.
            var storeCertificate = _certificateService.GetCertificateFromStoreByThumbprint(signingCertificate.Thumbprint, StoreLocation.LocalMachine);

            if (storeCertificate == null)
            {
                storeCertificate = _certificateService.GetCertificateFromStoreByThumbprint(signingCertificate.Thumbprint, StoreLocation.CurrentUser);
            }

            if (storeCertificate == null)
            {
                privateKeyPassword = GetCertificatePassword(signingCertificate, ksefCertificate.Name, privateKey);
            }

            // With a store certificate the key and password are passed on empty and the store
            // certificate itself signs.
            if (storeCertificate != null)
            {
                privateKey = string.Empty;
                privateKeyPassword = string.Empty;
                signingCertificate = storeCertificate;
            }

            var fingerprint = signingCertificate.SerialNumber;
            var urlEncodedResourceHash = Convert.FromBase64String(invoiceHash).EncodeBase64UrlToString();

            var urlParams = $"{_baseUrl}/certificate/{contextIdentifierType}/{contextIdentifierValue}/{sellerNip}/{fingerprint}/{urlEncodedResourceHash}";

            // Replace https because there is no need to compute this protocol
            var urlParamsWithoutProtocol = urlParams.Replace("https://", "");

            var urlEncodedSignature = _certificateService.ComputeUrlEncodedSignedSignature(urlParamsWithoutProtocol, signingCertificate, privateKey, privateKeyPassword);

            return $"{_baseUrl}/certificate/{contextIdentifierType}/{contextIdentifierValue}/{sellerNip}/{fingerprint}/{urlEncodedResourceHash}/{urlEncodedSignature}";
        }

        /// <summary>
        /// Returns the cached password when this thumbprint is already loaded. Otherwise it asks
        /// the client and throws when no password comes back, which includes the case with no
        /// prompt service. It then either imports the certificate and key into the CurrentUser
        /// store or registers them with the certificate service.
        /// </summary>
        private string GetCertificatePassword(X509Certificate2 signingCertificate, string name, string privateKey)
        {
            var privateKeyPassword = string.Empty;

            if (_certificateService.IsCertificateLoaded(signingCertificate.Thumbprint))
            {
                return _certificateService.GetCertificatePassword(signingCertificate.Thumbprint);
            }
            else 
            {
                (string PrivateKeyPassword, bool ImportCertificate) fromClient = GetPasswordFromClient(name, privateKey);
                privateKeyPassword = fromClient.PrivateKeyPassword;
                bool importCertificate = fromClient.ImportCertificate;

                if (string.IsNullOrEmpty(privateKeyPassword))
                {
                    throw new InvalidOperationException("Brak hasła do klucza KSeF.");
                }

                if (importCertificate)
                {
                    _certificateService.ImportCertificateWithPrivateKey(signingCertificate, privateKey, privateKeyPassword, StoreLocation.CurrentUser, true);
                }
                else 
                {
                    _certificateService.RegisterCertificate(signingCertificate, privateKey, privateKeyPassword);
                }
            }

            return privateKeyPassword;
        }

        private (string PrivateKeyPassword, bool ImportCertificate) GetPasswordFromClient(string certificateName, string privateKey)
        {
            if (_passwordUiService != null)
            {
                return _passwordUiService.ShowPrompt(certificateName, privateKey, false);
            }

            return (string.Empty, false);
        }
    }
}
