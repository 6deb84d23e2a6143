/*
 * Wraps a Guid as an identifier, set once in the constructor.
 */
using System;

namespace Symfonia.Common.Defs
{
    public class CIdentifier
    {
        public CIdentifier(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }
}
