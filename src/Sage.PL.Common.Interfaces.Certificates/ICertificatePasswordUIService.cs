/*
 * Declares a prompt that returns a private-key password and whether to import the certificate.
 */
namespace Sage.PL.Common.Interfaces.Certificates
{
    public interface ICertificatePasswordUIService
    {
        (string PrivateKeyPassword, bool ImportCertificate) ShowPrompt(string certificateName, string privateKey, bool invalidPassword);
    }
}
