/*
 * Gives typed access to form data held in an XDocument. A wrapper points at one element and shares
 * a context (service factory, data metadata, error list and modified flag) with every wrapper it
 * creates through Wrap, so errors and changes from rows and fields collect in one place. DataField
 * reads and writes one child element's text through ValueConverter. DataList treats a child
 * element's children as rows, either wrapping them as DTOs or mapping them to objects by property
 * name. Validate walks the metadata tree alongside the data and adds length errors to the shared
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Metadata.API.Extensions;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>Data shared by a DTO and the DTOs of its rows and fields.</summary>
    public class MetadataDTOContext
    {
        public IServiceFactory ServiceFactory { get; set; }
        public XDocument DataMetadata { get; set; }
        /// <summary>
        /// Filled by AddError, DataField.AddError and Validate; nothing shown here clears it.
        /// </summary>
        public List<DataFieldMessage> Errors { get; } = new List<DataFieldMessage>();
        /// <summary>
        /// Set by every field or list write, whether or not the value actually changed; nothing
        /// shown here resets it.
        /// </summary>
        public bool Modified { get; set; }
    }

    /// <summary>A DTO over form data: an element of an XDocument and the fields under it.</summary>
    public class MetadataDTOWrapper
    {
        public XElement Element { get; private set; }
        public MetadataDTOContext Context { get; private set; }

        /// <summary>
        /// Must run before any other member, since XPath, fields and lists all dereference Element
        /// and Context. Wrap calls it for the wrappers it creates.
        /// </summary>
        public void Init(XElement element, MetadataDTOContext context)
        {
            Element = element;
            Context = context;
        }

        public string XPath => Element.GetXPath();

        /// <summary>
        /// The getter returns the whole owning document when the element is attached to one, not
        /// just this element. The setter points Element at the root of a newly parsed document;
        /// wrappers still holding the old document are not affected.
        /// </summary>
        public string Xml
        {
            get { return Element.Document?.ToString() ?? Element.ToString(); }
            set { Element = XDocument.Parse(value).Root; }
        }

        protected IServiceFactory ServiceFactory => Context.ServiceFactory;

        /// <summary>
        /// Each call makes a new accessor that caches nothing, so every read sees the current XML.
        /// </summary>
        protected DataField<T> Field<T>(string name)
        {
            return new DataField<T>(this, name);
        }

        protected DataList List(string name)
        {
            return new DataList(this, name);
        }

        /// <summary>
        /// The new wrapper shares this wrapper's Context, so its errors and modified flag go to the
        /// same place.
        /// </summary>
        public T Wrap<T>(XElement element) where T : MetadataDTOWrapper, new()
        {
            var dto = new T();
            dto.Init(element, Context);
            return dto;
        }

        /// <summary>
        /// Returns the first child with that name, or appends an empty one when none exists. Writes
        /// go through here, so a missing field is created the first time it is set.
        /// </summary>
        public XElement GetOrAddElement(string name)
        {
            var element = Element.Element(name);
            if (element == null)
            {
                Element.Add(element = new XElement(name));
            }
            return element;
        }

        public void AddError(string message)
        {
            // The error is placed at this wrapper's own element XPath.
            Context.Errors.Add(new DataFieldMessage(message, XPath));
        }

        public void SetModified()
        {
            Context.Modified = true;
        }

        /// <summary>Applies the Validation rules of the data metadata (MinLength, MaxLength) to the data.</summary>
        public void Validate()
        {
            // Without data metadata nothing is checked. Otherwise checking starts at the document
            // root, not at this wrapper's element, so calling it on a row wrapper checks the whole
            // document.
            if (Context.DataMetadata?.Root != null)
            {
                Validate(Context.DataMetadata.Root, Element.Document?.Root ?? Element);
            }
        }

        private void Validate(XElement metadata, XElement data)
        {
            // This is recursive. Each InnerElements child of the metadata is either a
            // ComplexDataMetadata or a simple field. For a ComplexDataMetadata, its Name selects
            // every matching data child (for example, each row) to recurse into. A simple field is
            // checked against the MinLength and MaxLength under its Validation element.
            foreach (var inner in metadata.Element("InnerElements")?.Elements() ?? Enumerable.Empty<XElement>())
            {
                var name = inner.Element("Name")?.Value;
                if (inner.Name.LocalName == "ComplexDataMetadata")
                {
                    foreach (var child in data.Elements(name))
                    {
                        Validate(inner, child);
                    }
                    // A complex node's own Validation element, if any, is not checked.
                    continue;
                }

                var validation = inner.Element("Validation");
                if (validation == null)
                {
                    continue;
                }

                // A missing element counts as empty text, so a MinLength rule reports it.
                var value = data.Element(name)?.Value ?? string.Empty;
                var xpath = XPathExtensions.Join(data.GetXPath(), name);
                // The int? cast gives null when the rule element is absent and throws when its
                // text is not an integer.
                var minLength = (int?)validation.Element("MinLength");
                var maxLength = (int?)validation.Element("MaxLength");
                // MinLength is checked against the trimmed text and MaxLength against the raw
                // text. For example, "  a " fails MinLength 2 (trimmed length 1) and also fails
                // MaxLength 3 (length 4). MinLength 1 uses the empty-field wording.
                if (minLength.HasValue && value.Trim().Length < minLength.Value)
                {
                    Context.Errors.Add(new DataFieldMessage(minLength.Value == 1
                        ? $"Pole '{name}' nie może być puste."
                        : $"Pole '{name}' musi mieć co najmniej {minLength.Value} znaków.", xpath));
                }
                if (maxLength.HasValue && value.Length > maxLength.Value)
                {
                    Context.Errors.Add(new DataFieldMessage($"Pole '{name}' może mieć najwyżej {maxLength.Value} znaków.", xpath));
                }
            }
        }
    }

    /// <summary>A simple field of a DTO: one child element.</summary>
    public class DataField<T>
    {
        private readonly MetadataDTOWrapper owner;
        private readonly string name;

        public DataField(MetadataDTOWrapper owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        public string XPath => XPathExtensions.Join(owner.XPath, name);

        /// <summary>
        /// The getter returns null for reference and nullable types when the element is missing or
        /// empty, and the type's default otherwise (for example, 0 for int). The setter creates the
        /// element if needed and marks the context modified even if the text is unchanged.
        /// </summary>
        public T Value
        {
            get { return (T)ValueConverter.FromString(owner.Element.Element(name)?.Value, typeof(T)); }
            set
            {
                owner.GetOrAddElement(name).Value = ValueConverter.ToString(value);
                owner.SetModified();
            }
        }

        /// <summary>
        /// Replaces the element's children with parsed markup. Wrapping the text in a temporary
        /// &lt;x&gt; root lets the value hold plain text or several sibling nodes; for example,
        /// "&lt;A/&gt;&lt;B/&gt;" becomes two children.
        /// </summary>
        public string Xml
        {
            set
            {
                var element = owner.GetOrAddElement(name);
                element.RemoveNodes();
                element.Add(XElement.Parse("<x>" + value + "</x>").Nodes());
                owner.SetModified();
            }
        }

        /// <summary>
        /// With ignoreIndex, [n] predicates are stripped from both sides, so "/Doc/Rows/Row[2]/Qty"
        /// matches a field whose XPath is "/Doc/Rows/Row[1]/Qty". A null path gives false.
        /// </summary>
        public bool IsField(string path, bool ignoreIndex = false)
        {
            return path != null && (ignoreIndex
                ? XPathExtensions.WithoutIndexes(path) == XPathExtensions.WithoutIndexes(XPath)
                : path == XPath);
        }

        /// <summary>
        /// The error location defaults to this field's XPath.
        /// </summary>
        public void AddError(string message, string dataXPath = null)
        {
            owner.Context.Errors.Add(new DataFieldMessage(message, dataXPath ?? XPath));
        }
    }

    /// <summary>A list field of a DTO: rows repeated under the list element.</summary>
    public class DataList
    {
        private readonly MetadataDTOWrapper owner;
        private readonly string name;

        public DataList(MetadataDTOWrapper owner, string name)
        {
            this.owner = owner;
            this.name = name;
        }

        /// <summary>
        /// Re-read on every use from the first child named name. An absent list gives no rows, so
        /// Count is 0 and Get returns null.
        /// </summary>
        private IEnumerable<XElement> Rows => owner.Element.Element(name)?.Elements() ?? Enumerable.Empty<XElement>();

        public int Count => Rows.Count();

        /// <summary>
        /// The index is zero-based; an index out of range gives null instead of throwing.
        /// </summary>
        public T Get<T>(int index) where T : MetadataDTOWrapper, new()
        {
            var row = Rows.ElementAtOrDefault(index);
            return row == null ? null : owner.Wrap<T>(row);
        }

        /// <summary>
        /// Finds the row that contains the element at path. If no element matches the path, its
        /// parent path is tried instead. The result then climbs until its parent is the list
        /// element, so "/Doc/Rows/Row[2]/Qty" yields Row[2]. Gives null if nothing matches, the
        /// node lies outside the list, or the list is absent.
        /// </summary>
        public T GetRowByPath<T>(string path) where T : MetadataDTOWrapper, new()
        {
            var list = owner.Element.Element(name);
            var node = owner.Element.XPathSelectElement(path) ?? owner.Element.XPathSelectElement(path.Parent());
            while (node != null && node.Parent != list)
            {
                node = node.Parent;
            }
            return node == null || list == null ? null : owner.Wrap<T>(node);
        }

        /// <summary>
        /// Each row wrapper shares this context; ToList takes a snapshot, so rows added later are
        /// not included.
        /// </summary>
        public IEnumerable<T> GetItems<T>() where T : MetadataDTOWrapper, new()
        {
            return Rows.Select(owner.Wrap<T>).ToList();
        }

        /// <summary>
        /// Converts one named child of each row; a row without that child gives null or the type's
        /// default.
        /// </summary>
        public IEnumerable<T> GetItems<T>(string fieldName)
        {
            return Rows.Select(r => (T)ValueConverter.FromString(r.Element(fieldName)?.Value, typeof(T))).ToList();
        }

        /// <summary>
        /// Builds one T per row, setting each named property from the child element of the same
        /// name. Every name must be a public property of T.
        /// </summary>
        public IEnumerable<T> GetItems<T>(string[] props) where T : new()
        {
            return Rows.Select(row =>
            {
                var item = new T();
                foreach (var prop in props)
                {
                    var property = typeof(T).GetProperty(prop);
                    property.SetValue(item, ValueConverter.FromString(row.Element(prop)?.Value, property.PropertyType));
                }
                return item;
            }).ToList();
        }

        /// <summary>
        /// Appends one element per item, named after TItem's type name rather than TSource's. Each
        /// listed TSource property becomes a child converted by ValueConverter; for example, TItem
        /// Row with Qty 2 gives &lt;Row&gt;&lt;Qty&gt;2&lt;/Qty&gt;&lt;/Row&gt;. Existing rows are
        /// kept, and the list element is created and marked modified even for an empty list.
        /// </summary>
        public void AddItems<TSource, TItem>(List<TSource> items, string[] props)
        {
            var list = owner.GetOrAddElement(name);
            foreach (var item in items)
            {
                list.Add(new XElement(typeof(TItem).Name,
                    props.Select(p => new XElement(p, ValueConverter.ToString(typeof(TSource).GetProperty(p).GetValue(item))))));
            }
            owner.SetModified();
        }

        /// <summary>
        /// Lets callers that edit row XML directly mark the shared context as modified.
        /// </summary>
        public void SetModified()
        {
            owner.SetModified();
        }
    }
}
