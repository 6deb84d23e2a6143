/*
 * Names an operation on the data at an XPath, with arguments, an execution priority and an
 * optional link type.
 */
using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class DataOperation
    {
        public DataOperation(string dataXPath, string name, params string[] arguments)
        {
            DataXPath = dataXPath;
            Name = name;
            Arguments = arguments;
        }

        public string DataXPath { get; }
        public string Name { get; }
        public string[] Arguments { get; }
        public int ExecutionPriority { get; set; }
        public LinkType? LinkType { get; set; }

        /// <summary>
        /// Equality uses only DataXPath and Name, so differing arguments, priority or link type
        /// never tell two keys apart. GetHashCode joins the same two values with '|' to stay
        /// consistent; for example, "/Doc" and "Save" hash as "/Doc|Save".
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is DataOperation other && other.DataXPath == DataXPath && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return (DataXPath + "|" + Name).GetHashCode();
        }
    }
}
