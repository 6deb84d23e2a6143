// Stand-in for the host's forms engine (IPopupUIService). It plays the user: each form or question
// takes the next answer (a button and field values by XPath) from a queue that the caller fills,
// Cancel when the queue is empty. On OK/Yes it runs the form's "Validation" operation; messages there
// leave the form unconfirmed (Cancel). It records what it showed. Run executes a form operation as the
// engine does: the service registered for the DataXPath, CanExecuteOperation, then ExecuteOperation.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Business.ApplicationLayer;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Services;
using Unity;

namespace Stubs
{
    public class FormAnswer
    {
        public FormAnswer(MessageResult button, params (string XPath, string Value)[] values)
        {
            Button = button;
            Values = values;
        }

        public MessageResult Button { get; }
        public (string XPath, string Value)[] Values { get; }
    }

    public class ShownForm
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public PopupServiceArgs Args { get; set; }
        public PopupServicePresentationArgs Presentation { get; set; }
        public IList<DataFieldMessage> ValidationMessages { get; set; } = new List<DataFieldMessage>();
        public MessageResult Result { get; set; }
    }

    public class FormsEngine : IPopupUIService
    {
        private readonly IUnityContainer container;

        public FormsEngine(IUnityContainer container)
        {
            this.container = container;
        }

        public Queue<FormAnswer> Answers { get; } = new Queue<FormAnswer>();
        public List<ShownForm> Shown { get; } = new List<ShownForm>();

        public PopupServiceResult Show(PopupServiceArgs args, PopupServicePresentationArgs presentationArgs)
        {
            return Show(null, presentationArgs, args);
        }

        public PopupServiceResult Show(string name, PopupServicePresentationArgs presentationArgs, PopupServiceArgs args)
        {
            var shown = new ShownForm { Name = name, Args = args, Presentation = presentationArgs };
            Shown.Add(shown);
            var answer = NextAnswer();

            var data = args.InitialData != null ? XDocument.Parse(args.InitialData)
                : args.DataMetadata != null ? container.Resolve<IXmlCreationService>().GetInitialDataFromXml(args.DataMetadata)
                : null;
            foreach (var value in answer.Values)
            {
                container.Resolve<IDataToValuesService>().SetValueByXPath(data, value.XPath, value.Value);
            }

            var button = answer.Button;
            if (data != null && (button == MessageResult.Ok || button == MessageResult.Yes))
            {
                var dataXPath = XPathExtensions.JoinWithRoot(data.Root.Name.LocalName);
                var service = args.DataOperationsService ?? FindService(dataXPath, "Validation");
                if (service?.GetOperation(dataXPath, "Validation") != null)
                {
                    var result = Execute(service, dataXPath, "Validation", data, null);
                    shown.ValidationMessages = result.Messages;
                    if (result.Messages.Any())
                    {
                        button = MessageResult.Cancel;
                    }
                }
            }

            shown.Result = button;
            return new PopupServiceResult { OperationResult = button, ResultData = data?.ToString() };
        }

        public MessageResult ShowQuestion(string question)
        {
            return ShowMessage(question, PossibleResults.YesNo, MessageType.Question, null);
        }

        public MessageResult ShowMessage(string message, PossibleResults possibleResults, MessageType messageType, PopupServicePresentationArgs presentationArgs)
        {
            var shown = new ShownForm { Message = message, Presentation = presentationArgs, Result = NextAnswer().Button };
            Shown.Add(shown);
            return shown.Result;
        }

        /// <summary>Runs a form operation on the data; the result's changed data is put into it.</summary>
        public OperationResult Run(string dataXPath, string operationName, XDocument data, IDictionary<string, object> parameters = null)
        {
            var service = FindService(dataXPath, operationName)
                ?? ApplicationLayerRegistration.ResolveDataOperations(container, dataXPath).FirstOrDefault()
                ?? throw new InvalidOperationException($"No data operations service is registered for '{dataXPath}'.");
            return Execute(service, dataXPath, operationName, data, parameters);
        }

        private OperationResult Execute(IDataOperationsService service, string dataXPath, string operationName, XDocument data, IDictionary<string, object> parameters)
        {
            var operationParams = new Dictionary<string, object>
            {
                ["IsEdited"] = true,
                ["Id"] = (int?)data.Root.Element("Id") ?? 0
            };
            foreach (var parameter in parameters ?? new Dictionary<string, object>())
            {
                operationParams[parameter.Key] = parameter.Value;
            }

            var args = new ExecuteOperationArgs { DataXPath = dataXPath, OperationName = operationName, Data = data, OperationParams = operationParams };
            var canExecute = service.CanExecuteOperation(args);
            if (!canExecute.Success || canExecute.IsError)
            {
                return canExecute;
            }

            var result = service.ExecuteOperation(args);
            foreach (var changed in result.Data ?? new Dictionary<string, object>())
            {
                if (changed.Value is XElement element)
                {
                    var target = data.XPathSelectElement(changed.Key);
                    if (target == null)
                    {
                        data.XPathSelectElement(changed.Key.Parent())?.Add(new XElement(element));
                    }
                    else if (target != element)
                    {
                        target.ReplaceWith(new XElement(element));
                    }
                }
            }
            return result;
        }

        private IDataOperationsService FindService(string dataXPath, string operationName)
        {
            return ApplicationLayerRegistration.ResolveDataOperations(container, dataXPath)
                .FirstOrDefault(s => s.GetOperation(dataXPath, operationName) != null);
        }

        private FormAnswer NextAnswer()
        {
            return Answers.Count > 0 ? Answers.Dequeue() : new FormAnswer(MessageResult.Cancel);
        }
    }
}
