/*
 * Names a set of column descriptions under one description name.
 */
using System.Collections.Generic;

namespace Sage.PL.Common.Interfaces.CardIndex
{
    public interface ICardIndexColumnsDefinition
    {
        string DescriptionName { get; }
        IEnumerable<ICardIndexColumnDescription> ColumnDescriptions { get; }
    }
}
