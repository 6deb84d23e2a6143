/*
 * Holds a dictionary's Guid and Name, and gives the Name as its ToString text.
 */
using System;

namespace Symfonia.Common.StructTree.Struct
{
    public class CDict : IDict
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
