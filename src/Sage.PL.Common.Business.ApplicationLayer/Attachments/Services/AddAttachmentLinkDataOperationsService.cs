/*
 * Handles the data operations of the add-attachment-link form: a validation step that checks the
 * entered link, and a command that fills the link from the clipboard. ExecuteOperation dispatches
 * on the operation name. Both handlers rebuild the AddAttachmentLink DTO from the operation
 * arguments through the factory, change it, and return it through the factory's GetResult.
 * GetOperations advertises these two names, and any other name executed yields an error result.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Sage.PL.Common.Business.Interfaces.Metadata.DTO;
using Sage.PL.Common.Metadata.API;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;

namespace Sage.PL.Common.Business.ApplicationLayer.Attachments.Services
{
    public class AddAttachmentLinkDataOperationsService : IDataOperationsService
    {
        private const string PasteUrlFromClipboard = "PasteUrlFromClipboard";
        private const string Http = "http://";
        private const string Https = "https://";
        private const string Ftp = "ftp://";


        private readonly IMetadataDTOFactory _metadataDTOFactory;		
					
		public AddAttachmentLinkDataOperationsService(IMetadataDTOFactory metadataDTOFactory)
        {
			_metadataDTOFactory = metadataDTOFactory;
	    }


        /// <summary>
        /// Reports every operation as executable, even names ExecuteOperation does not handle;
        /// those are rejected only when executed.
        /// </summary>
        public OperationResult CanExecuteOperation(ExecuteOperationArgs operationArgs)
        {
            return new OperationResult(operationArgs, true);
        }

		public OperationResult ExecuteOperation(ExecuteOperationArgs operationArgs)
		{
			switch (operationArgs.OperationName)
			{
				case "Validation":
					return ExecuteValidation(operationArgs);
				case PasteUrlFromClipboard:
					return ExecutePasteUrlFromClipboard(operationArgs);
				default:
					return ExecuteOperationNotImplemented(operationArgs);
			}
		}

		private OperationResult ExecutePasteUrlFromClipboard(ExecuteOperationArgs operationArgs)
		{
			var dto = _metadataDTOFactory.Create<AddAttachmentLink>(operationArgs, true);

			// Only text content is copied. When the clipboard holds something else, the link keeps
			// its current value and the DTO comes back unchanged.
			if (Clipboard.ContainsText())
			{
				dto.UrlLink.Value = Clipboard.GetText();
			}

			return _metadataDTOFactory.GetResult(dto, operationArgs);
		}

		private OperationResult ExecuteValidation(ExecuteOperationArgs operationArgs)
		{
			var dto = _metadataDTOFactory.Create<AddAttachmentLink>(operationArgs, true);

			// The DTO's own validation runs first. The format check below runs only for a
			// non-blank link, so an empty link adds no format error here.
			dto.Validate();

			// Walidacja linka
			if (!string.IsNullOrWhiteSpace(dto.UrlLink.Value) && !IsUrlLinkValid(dto.UrlLink.Value))
			{
				dto.UrlLink.AddError("Link: Podaj poprawny link.", operationArgs.DataXPath);
			}

			return _metadataDTOFactory.GetResult(dto, operationArgs);
		}


		private bool IsUrlLinkValid(string urlLink)
		{
			var urlLinkOriginal = urlLink;

			// Sprawdzenie czy to www lub ftp
			if (!urlLink.StartsWith(Http, StringComparison.OrdinalIgnoreCase) && !urlLink.StartsWith(Https, StringComparison.OrdinalIgnoreCase) && !urlLink.StartsWith(Ftp, StringComparison.OrdinalIgnoreCase))
			{
				urlLink = Http + urlLink;
			}
			var isValidWeb = Uri.TryCreate(urlLink, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFtp) && Regex.IsMatch(uri.Host, @"^[\w.-]+\.[a-zA-Z]{2,}$");

			// Sprawdzenie czy to ścieżka lokalna lub sieciowa
			var pattern =
				@"^\\\\[-\w\s+&@#/%?=~_|!:,.;]+(\\[-\w\s+&@#/%?=~_|!:,.;]+)*\\?$";
			// The path test uses the text as typed, without the added prefix. It requires two
			// leading backslashes, so \\server\share\file.txt matches here while C:\file.txt does
			// not.
			var isValidLocal = Regex.IsMatch(urlLinkOriginal, pattern);

			// Zwracanie wyniku
			return isValidWeb || isValidLocal;
		}

		public OperationResult ExecuteOperationNotImplemented(ExecuteOperationArgs operationArgs)
		{
			return new OperationResult(operationArgs,
			                           "Operacja '" + operationArgs.OperationName + "' dla danych '" +
			                           operationArgs.DataXPath + "' nie jest zaimplementowana", MessageSeverity.Error);
		}
		
		public DataOperation GetOperation(string dataXPath, string operationName)
		{
			return GetOperations(dataXPath).GetOperationByName(operationName);
		}

	    public IList<DataOperation> GetOperations(string dataXPath)
		{
			return new List<DataOperation> { new DataOperation(dataXPath, "Validation"), new DataOperation(dataXPath, PasteUrlFromClipboard) };
		}

		public static IList<string> DataXPaths
		{
			get
			{
				return new[]
				       {
					       XPathExtensions.JoinWithRoot("/AddAttachmentLink"),
					       XPathExtensions.JoinWithRoot("/AddAttachmentLink/UrlLink")
				       };
			}
		}
    }
}
