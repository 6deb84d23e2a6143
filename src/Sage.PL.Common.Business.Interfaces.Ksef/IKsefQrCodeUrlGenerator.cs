/*
 * Declares building the two KSeF QR-code verification URLs. The invoice URL takes a NIP, issue
 * date and hash; the certificate URL takes a seller NIP, a context identifier and a hash.
 */
using System;

namespace Sage.PL.Common.Business.Interfaces.Ksef
{
    public interface IKsefQrCodeUrlGenerator
    {
        string BuildInvoiceVerificationUrl(string nip, DateTime issueDate, string invoiceHash);
        string BuildCertificateVerificationUrl(string sellerNip, KsefTaxPayerIdentifierType contextIdentifierType, string contextIdentifierValue, string invoiceHash);
    }

    public enum KsefTaxPayerIdentifierType
    {
        Nip,
        InternalId,
        NipVatUe,
        PeppolId
    }
}
