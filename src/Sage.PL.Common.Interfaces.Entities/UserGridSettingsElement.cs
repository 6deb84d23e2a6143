using System.Xml.Linq;

namespace Sage.PL.Common.Interfaces.Entities
{
    /// <summary>
    /// A grid's column layout (Value, XML). The values of the grid's parameters panel are kept in it,
    /// under the layout's CustomParameters element.
    /// </summary>
    public class UserGridSettingsElement : UserSettingsElement
    {
        private const string CustomParameters = "CustomParameters";

        public string ParametersPanelTemplate { get; set; }

        public XDocument GetCustomParameters()
        {
            var parameters = Layout()?.Root.Element(CustomParameters);
            return parameters == null ? null : new XDocument(parameters);
        }

        /// <summary>Takes the panel's values from the form data into the layout.</summary>
        public void UpdateCustomParameters(XDocument data)
        {
            var layout = Layout();
            var parameters = layout?.Root.Element(CustomParameters);
            if (parameters == null)
            {
                return;
            }

            foreach (var parameter in parameters.Elements())
            {
                parameter.Value = (string)data.Root.Element(parameter.Name) ?? parameter.Value;
            }
            Value = layout.ToString();
        }

        private XDocument Layout()
        {
            return string.IsNullOrEmpty(Value) ? null : XDocument.Parse(Value);
        }
    }
}
