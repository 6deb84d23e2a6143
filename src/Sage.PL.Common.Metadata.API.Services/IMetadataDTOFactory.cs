using Sage.PL.Common.Metadata.API.DTO;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IMetadataDTOFactory
    {
        /// <summary>A DTO over the operation's data; with copyData over a copy of it.</summary>
        T Create<T>(ExecuteOperationArgs operationArgs, bool copyData = false) where T : MetadataDTOWrapper, new();
        /// <summary>A new DTO; with initialize its data is the initial data of the data metadata.</summary>
        T Create<T>(string dataName, bool initialize) where T : MetadataDTOWrapper, new();
        T CreateFromData<T>(string xml) where T : MetadataDTOWrapper, new();
        OperationResult GetResult(MetadataDTOWrapper dto, ExecuteOperationArgs operationArgs);
    }
}
