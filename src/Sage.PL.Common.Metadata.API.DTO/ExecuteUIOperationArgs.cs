/*
 * Identifies a UI operation by data XPath and name, and holds UI metadata text returned as a
 * result.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public class ExecuteUIOperationArgs
    {
        public ExecuteUIOperationArgs(string dataXPath, string operationName)
        {
            DataXPath = dataXPath;
            OperationName = operationName;
        }

        public string DataXPath { get; }
        public string OperationName { get; }
    }

    public class UIMetadataResult
    {
        public string UIMetadata { get; set; }
    }
}
