/*
 * Carries a tax payer's name and its Nip, Regon and Krs identifiers as strings.
 */
namespace Sage.PL.Subjects.Interfaces.TaxPayer.DTO
{
    public class TaxPayerDataDTO
    {
        public string Name { get; set; }
        public string Nip { get; set; }
        public string Regon { get; set; }
        public string Krs { get; set; }
    }
}
