/*
 * Groups what a popup needs: input values, object id, offered buttons, data and UI metadata,
 * initial data, the service that runs its data operations, and a UI metadata cache switch. It also
 * groups how the popup is shown (title, size, window type, single instance) and what it returns
 * (the chosen answer and result data as text).
 */
using System.Collections.Generic;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.Enums;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class PopupServiceArgs
    {
        public Dictionary<string, object> ValuesDict { get; set; }
        public int ObjectId { get; set; }
        public PossibleResults PossibleButtons { get; set; }
        public string DataMetadata { get; set; }
        public string UiMetadata { get; set; }
        public string InitialData { get; set; }
        public IDataOperationsService DataOperationsService { get; set; }
        public bool DisableUIMetadataCache { get; set; }
    }

    public class PopupServicePresentationArgs
    {
        public string Title { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public WindowType WindowType { get; set; }
        public bool IsSingleInstanceWindow { get; set; }
    }

    public class PopupServiceResult
    {
        public MessageResult OperationResult { get; set; }
        public string ResultData { get; set; }
    }
}
