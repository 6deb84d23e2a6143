/*
 * Reads named values from the Parameters table; Read is also used by other settings repositories.
 */
using System;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.Settings.Repositories;

namespace Sage.PL.Common.Business.Infrastructure.Settings.Repositories
{
    public class ParametersRepository : IParametersRepository
    {
        private const int DefaultMaxContractorShortcutLength = 20;

        public int MaxContractorShortcutLength()
        {
            // Falls back to 20 when no row exists; Convert.ToInt32 accepts a number or a numeric
            // string, so "30" gives 30.
            return Convert.ToInt32(Read("MaxContractorShortcutLength") ?? DefaultMaxContractorShortcutLength);
        }

        internal static object Read(string name)
        {
            return DbAccess.Scalar("SELECT Value FROM Parameters WHERE Name = @p0", name);
        }
    }
}
