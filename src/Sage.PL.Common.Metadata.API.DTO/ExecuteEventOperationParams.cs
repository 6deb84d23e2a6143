/*
 * Describes a field change for an event operation: field path, field name, new value and old
 * value.
 */
namespace Sage.PL.Common.Metadata.API.DTO
{
    public class ExecuteEventOperationParams
    {
        public string FieldPath { get; set; }
        public string FieldName { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
    }
}
