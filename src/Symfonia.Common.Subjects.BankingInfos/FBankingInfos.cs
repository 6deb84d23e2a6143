/*
 * Both public lookups go through FindBank, which normalises the number and picks the bank's row.
 * They then hand out one column of that row, or null together with a failed result. The bank list
 * loads on first use and stays in a static field.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Symfonia.Common.Defs;

namespace Symfonia.Common.Subjects.BankingInfos
{
    /// <summary>
    /// The bank of a Polish account number (NRB, with or without "PL" and spaces): the 4 digits after the
    /// 2 check digits, looked up in the bank list shipped with the assembly (Banks.csv: code;name;BIC).
    /// </summary>
    public static class FBankingInfos
    {
        private static Dictionary<string, string[]> banks;

        public static CResult GetBankNameFromAccountNo(string accountNo, out string bankName)
        {
            var result = FindBank(accountNo, out var bank);
            // A row is code;name;BIC, so index 1 is the name and index 2 is the BIC.
            bankName = bank?[1];
            return result;
        }

        public static CResult GetSwiftBicFromAccountNo(string accountNo, out string swiftBic)
        {
            var result = FindBank(accountNo, out var bank);
            swiftBic = bank?[2];
            return result;
        }

        private static CResult FindBank(string accountNo, out string[] bank)
        {
            bank = null;
            // Null counts as empty, spaces are removed and letters are uppercased so that a
            // lowercase prefix is also cut; for example, "pl12 3456 7890 1234 5678 9012 3456"
            // becomes 26 digits with key "3456".
            var number = (accountNo ?? "").Replace(" ", "").ToUpperInvariant();
            if (number.StartsWith("PL"))
            {
                number = number.Substring(2);
            }
            if (number.Length != 26 || !number.All(char.IsDigit))
            {
                return new CResult(false);
            }
            return new CResult(Banks.TryGetValue(number.Substring(2, 4), out bank));
        }

        private static Dictionary<string, string[]> Banks
        {
            get
            {
                if (banks == null)
                {
                    using (var stream = typeof(FBankingInfos).Assembly.GetManifestResourceStream("Banks.csv"))
                    {
                        // Blank lines are skipped, and trimming also drops a trailing \r; each row
                        // is keyed by its first field, so a repeated code makes ToDictionary
                        // throw.
                        banks = new StreamReader(stream).ReadToEnd().Split('\n').Where(l => l.Trim() != "")
                            .Select(l => l.Trim().Split(';')).ToDictionary(b => b[0]);
                    }
                }
                return banks;
            }
        }
    }
}
