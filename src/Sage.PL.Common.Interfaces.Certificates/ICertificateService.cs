/*
 * Declares X509 certificate handling. It builds a certificate from PEM bytes, finds one in a store
 * by thumbprint, and signs data into a URL-encoded signature using a private key and password. It
 * also imports certificates with their private key into a store location, and registers
 * certificates whose load state and password are later looked up by thumbprint until all are
 * cleared.
 */
using System.Security.Cryptography.X509Certificates;

namespace Sage.PL.Common.Interfaces.Certificates
{
    public interface ICertificateService
    {
        X509Certificate2 CreateCertificateFromPem(byte[] pem);
        X509Certificate2 GetCertificateFromStoreByThumbprint(string thumbprint, StoreLocation location);
        string ComputeUrlEncodedSignedSignature(string data, X509Certificate2 certificate, string privateKey, string password);
        void ImportCertificateWithPrivateKey(X509Certificate2 certificate, string privateKey, string password, StoreLocation location, bool exportable);
        void RegisterCertificate(X509Certificate2 certificate, string privateKey, string password);
        bool IsCertificateLoaded(string thumbprint);
        string GetCertificatePassword(string thumbprint);
        void ClearAllRegisteredCertificates();
    }
}
