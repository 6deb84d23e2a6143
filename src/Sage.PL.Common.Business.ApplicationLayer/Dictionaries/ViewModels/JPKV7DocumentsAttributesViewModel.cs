using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Sage.PL.Administration.ApplicationLayer.ViewModels;
using Sage.PL.Common.Business.Interfaces.Dictionaries.DTO;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Enums;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Repositories;
using Sage.PL.Forte.Dictionaries.Interfaces.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.StructTree.Struct;

namespace Sage.PL.Common.Business.ApplicationLayer.Dictionaries.ViewModels
{
    /// <summary>
    /// Lets the user pick elements of one fixed dictionary and keeps the picks as a comma-separated
    /// list of shortcuts in SelectedDocumentAttributes.
    /// </summary>
    public class JPKV7DocumentsAttributesViewModel: ViewModelBase
    {
        private readonly IDictionaryService dictionaryService;
        private readonly IDictionaryElementsRepository dictionaryElementsRepository;
        private readonly Guid dictJpkV7DocumentAttributes = new Guid("75552639-4E43-4002-AD56-43C4FD584445");
        public ObservableCollection<JPKV7DocumentsAttribute> JPKV7DocumentsAttributes { get; set; }
        private ObservableCollection<JPKV7DocumentsAttribute> jpkV7DocumentsAttributes { get; set; }

        private string title;
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                if (title != value)
                {
                    title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
        private string information;
        public string Information
        {
            get
            {
                return information;
            }
            set
            {
                if (information != value)
                {
                    information = value;
                    OnPropertyChanged(nameof(Information));
                }
            }
        }
        public string SelectedDocumentAttributes { get; private set; }
        public bool GroupSelection { get; set; }
        public JPKV7DocumentsAttributeType? DocumentsAttributeType { get; private set; }

        public bool IsCheckedSale { get; set; } = true;

        public JPKV7DocumentsAttributesViewModel(IDictionaryService dictService, IDictionaryElementsRepository dictionaryElementsRepository, string selectedDictElements,
            string title = "", string information = "", bool groupSelection = false, JPKV7DocumentsAttributeType? jpkV7DocumentsAttributeType = null)
        {
            this.dictionaryElementsRepository = dictionaryElementsRepository;
            dictionaryService = dictService;
            SelectedDocumentAttributes = selectedDictElements;
            GroupSelection = groupSelection;

            IDict dict;
            // If the dictionary cannot be read, the constructor stops here, so Title and both
            // attribute collections stay null.
            if (!dictionaryService.GetDictionary(new CIdentifier(dictJpkV7DocumentAttributes), out dict).Success || dict == null)
            {
                return;
            }

            // Only an exactly empty title falls back to the dictionary name. In that case the
            // information argument is ignored.
            if (title == string.Empty)
            {
                Title = dict.ToString();
            }
            else
            {
                Title = title;
                Information = information;
            }

            // SelectedDocumentAttributes is assigned above because GetJpkV7DocumentAttributes
            // reads it to set each IsSelected.
            jpkV7DocumentsAttributes = GetJpkV7DocumentAttributes();
            ReloadDocumentsAttributes(jpkV7DocumentsAttributeType);
        }

        public void ReloadDocumentsAttributes(JPKV7DocumentsAttributeType? jpkV7DocumentsAttributeType = null)
        {
            DocumentsAttributeType = jpkV7DocumentsAttributeType;

            // With no type, the full list instance is shown. Otherwise a new collection is built
            // that holds the same attribute objects, so IsSelected changes made in a filtered view
            // still reach the full list. Items of type Both pass every filter.
            JPKV7DocumentsAttributes = DocumentsAttributeType == null ? jpkV7DocumentsAttributes :
                new ObservableCollection<JPKV7DocumentsAttribute>(jpkV7DocumentsAttributes.Where(a => a.Type.Equals(DocumentsAttributeType) || a.Type.Equals(JPKV7DocumentsAttributeType.Both)));

            OnPropertyChanged(nameof(this.JPKV7DocumentsAttributes));
        }

        /// <summary>
        /// Reads the full list rather than the shown one, so selected items hidden by the current
        /// filter are kept. For example, selecting A and C gives "A,C" and selecting nothing gives
        /// an empty string.
        /// </summary>
        public void SetSelectedAttributes()
        {
            SelectedDocumentAttributes = string.Empty;
            foreach (var att in jpkV7DocumentsAttributes)
            {
                if (att.IsSelected)
                {
                    SelectedDocumentAttributes += att.Shortcut + ",";
                }
            }

            if (!string.IsNullOrEmpty(SelectedDocumentAttributes))
            {
                // Drops the trailing comma left by the loop.
                SelectedDocumentAttributes = SelectedDocumentAttributes.Remove(SelectedDocumentAttributes.Length - 1);
            }
        }

        /// <summary>
        /// This is an exact, case-sensitive match on whole entries. For "A,AB", "A" matches and "B"
        /// does not.
        /// </summary>
        private bool IsShortcutInSelectedAttribute(string shortcut)
        {
            return SelectedDocumentAttributes.Split(',').ToList()
                .Exists(element => element == shortcut);
        }

        /// <summary>
        /// Items are sorted by shortcut. If the type attribute is missing or does not parse to a
        /// known enum value, the item gets type Both and is shown for every filter.
        /// </summary>
        private ObservableCollection<JPKV7DocumentsAttribute> GetJpkV7DocumentAttributes()
        {
            var jpkDocAttributes = dictionaryElementsRepository.GetElements(dictJpkV7DocumentAttributes, true);
            ObservableCollection<JPKV7DocumentsAttribute> jpkV7DocsAtts = new ObservableCollection<JPKV7DocumentsAttribute>();
            foreach (var elem in jpkDocAttributes.OrderBy(d => d.Shortcut))
            {
                jpkV7DocsAtts.Add(new JPKV7DocumentsAttribute()
                {
                    Shortcut = elem.Shortcut,
                    Description = elem.Description,
                    IsSelected = IsShortcutInSelectedAttribute(elem.Shortcut),
                    Type = Enum.TryParse(elem.ExtendedAttributes?.FirstOrDefault(att => att.Name.Equals("Typ atrybutu dokumentu JPK V7"))?.Value?.ToString(), out JPKV7DocumentsAttributeType parsedType)
                        ? parsedType : JPKV7DocumentsAttributeType.Both
                });
            }

            return jpkV7DocsAtts;
        }
    }

    public class JPKV7DocumentsAttribute 
    {
        public string Shortcut { get; set; }
        public string Description { get; set; }
        public bool IsSelected { get; set; }
        public JPKV7DocumentsAttributeType Type { get; set; }
    }
}
