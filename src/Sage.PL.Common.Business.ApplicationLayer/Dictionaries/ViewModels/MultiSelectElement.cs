/*
 * Builds a checkable list of either dictionary groups or warehouses for one user, and ticks each
 * entry whose shortcut appears in an incoming semicolon-separated selection. It can then turn the
 * ticked entries back into a shortcut string and an Id string. The constructor picks the source by
 * MultiSelectType, loads the elements through the repository, a data-table read or a raw SQL
 * query, and sets the title and column description. Each loader sets IsSelected by splitting the
 * incoming selection string, so that string must be non-null whenever elements are loaded. After
 * the user changes the ticks, a caller runs SetSelectedDictionaryElements and then reads
 * SelectedDictionaryElements and SelectedDictionaryElementsIds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Sage.PL.Administration.ApplicationLayer.ViewModels;
using Sage.PL.Common.Business.Interfaces.Dictionaries.DTO;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Enums;
using Sage.PL.Common.Business.Interfaces.Dictionaries.Repositories;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Forte.Dictionaries.Interfaces.Services;
using Symfonia.Common.Defs;
using Symfonia.Common.Subjects;
using Symfonia.Common.StructTree;
using Symfonia.Common.StructTree.Struct;
using Symfonia.Common.DAL;

namespace Sage.PL.Common.Business.ApplicationLayer.Dictionaries.ViewModels
{
	public class MultiSelectViewModel : ViewModelBase
	{
		/// <summary>
		/// Identifier of the dictionary used by the Grupy case, both to look up its header for the
		/// title and to read its elements.
		/// </summary>
		private readonly Guid dictGrupyUprawnienKh = new Guid("DEBA7687-E550-4CBC-9FE9-8175984F1AD4");

		private IDictionaryService dictionaryService;

		private IDictionaryElementsRepository dictionaryElementsRepository;

		/// <summary>
		/// Starts empty so that binding and SetSelectedDictionaryElements still work when the
		/// constructor loads nothing, for example for an unhandled MultiSelectType or a failed
		/// dictionary lookup.
		/// </summary>
		private IEnumerable<MultiSelectElement> dictionaryElements = Enumerable.Empty<MultiSelectElement>();

		private string title;

		private string information;

		private string selectedDictionaryElements;

		private string selectedDictionaryElementsIds;

		private string description;

		public IEnumerable<MultiSelectElement> DictionaryElements
		{
			get
			{
				return dictionaryElements;
			}
			set
			{
				dictionaryElements = value;
				OnPropertyChanged("DictionaryElements");
			}
		}

		public string Title
		{
			get
			{
				return title;
			}
			set
			{
				title = value;
				OnPropertyChanged("Title");
			}
		}

		public string Information
		{
			get
			{
				return information;
			}
			set
			{
				information = value;
				OnPropertyChanged("Information");
			}
		}

		/// <summary>
		/// Holds the constructor's incoming shortcut list, which the loaders use for the initial
		/// ticks, until SetSelectedDictionaryElements replaces it with the current ticks.
		/// </summary>
		public string SelectedDictionaryElements => selectedDictionaryElements;

		public string SelectedDictionaryElementsIds => selectedDictionaryElementsIds;

		public bool GroupSelection { get; set; }

		public string Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
				OnPropertyChanged("Description");
			}
		}

		public MultiSelectViewModel(IDictionaryService dictService, IDictionaryElementsRepository dictionaryElementsRepository, string selectedDictElements, int userId, MultiSelectType multiSelectType, bool groupSelection = true)
		{
			this.dictionaryElementsRepository = dictionaryElementsRepository;
			dictionaryService = dictService;
			selectedDictionaryElements = selectedDictElements;
			GroupSelection = groupSelection;
			IDict result;
			switch (multiSelectType)
			{
			case MultiSelectType.Grupy:
			{
				CIdentifier dictionaryGuid = new CIdentifier(dictGrupyUprawnienKh);
				// When the lookup fails or returns null, no elements are loaded and Title and
				// Description stay null.
				if (dictionaryService.GetDictionary(dictionaryGuid, out result).Success && result != null)
				{
					DictionaryElements = GetDictionaryElements(dictGrupyUprawnienKh);
					IEnumerable<MultiSelectElement> userGroup = GetUserGroups(userId);
					// The inner join keeps only the dictionary elements whose Id matches a group
					// assigned to the user, and it yields the original element objects, so later
					// tick changes reach them. The result is deferred and is re-evaluated on each
					// enumeration; a group Id listed twice for the user would repeat its element.
					DictionaryElements = DictionaryElements.Join(userGroup, e1 => e1.Id, e2 => e2.Id, (e1, e2) => e1);
					Title = result.ToString();
					Description = "Nazwa grupy";
				}
				break;
			}
			case MultiSelectType.Magazyny:
				DictionaryElements = GetWarehouses(userId);
				Title = "Magazyny";
				Description = "Nazwa magazynu";
				break;
			}
		}

		/// <summary>
		/// Rebuilds both output strings from the ticked elements in list order. Example: ticks on
		/// "A" (Id 3) and "B" (Id 7) give "A;B" and "3;7", and with nothing ticked both become
		/// empty.
		/// </summary>
		public void SetSelectedDictionaryElements()
		{
			selectedDictionaryElements = string.Empty;
			selectedDictionaryElementsIds = string.Empty;
			foreach (MultiSelectElement dictionaryElement in DictionaryElements)
			{
				if (dictionaryElement.IsSelected)
				{
					selectedDictionaryElements = selectedDictionaryElements + dictionaryElement.Shortcut + ";";
					selectedDictionaryElementsIds += $"{dictionaryElement.Id};";
				}
			}
			// Drops the separator added after the last entry.
			if (!string.IsNullOrEmpty(selectedDictionaryElements))
			{
				selectedDictionaryElements = selectedDictionaryElements.Remove(selectedDictionaryElements.Length - 1);
			}
			if (!string.IsNullOrEmpty(selectedDictionaryElementsIds))
			{
				selectedDictionaryElementsIds = selectedDictionaryElementsIds.Remove(selectedDictionaryElementsIds.Length - 1);
			}
		}

		private bool IsShortcutInSelectedDictionaryElements(string shortcut)
		{
			// Matches whole entries only and is case-sensitive: "AB" is not found in "A;ABC".
			return selectedDictionaryElements.Split(';').ToList().Exists((element) => element == shortcut);
		}

		private ObservableCollection<MultiSelectElement> GetDictionaryElements(Guid dictionaryGuid)
		{
			ObservableCollection<MultiSelectElement> observableCollection = new ObservableCollection<MultiSelectElement>();
			foreach (DictionaryElement item in dictionaryElementsRepository.GetElements(dictionaryGuid, true))
			{
				observableCollection.Add(new MultiSelectElement
				{
					Id = item.Id,
					Shortcut = item.Shortcut,
					Description = item.Title,
					IsSelected = IsShortcutInSelectedDictionaryElements(item.Shortcut)
				});
			}
			return observableCollection;
		}

		/// <summary>
		/// Returns one element per group row for the user, carrying only an Id. A failed read
		/// returns an empty list, which makes the Grupy join empty.
		/// </summary>
		private ObservableCollection<MultiSelectElement> GetUserGroups(int userId)
		{
			ObservableCollection<MultiSelectElement> observableCollection = new ObservableCollection<MultiSelectElement>();
			DSSubjects.UserRightsGroupsDataTable userRightsGroupsDataTable = new DSSubjects.UserRightsGroupsDataTable();
			if (DALFExec.ExecuteCmd(DALMaker.MakeReadRequest(userRightsGroupsDataTable, new ICondition[1]
			{
				new CCondition(userRightsGroupsDataTable.UserIdColumn, userId)
			})).Success)
			{
				foreach (DataRow row in userRightsGroupsDataTable.Rows)
				{
					// The as-cast leaves Id null when the column value is not a boxed int, such as
					// DBNull.
					observableCollection.Add(new MultiSelectElement
					{
						Id = row["ContractorRightGroup"] as int?
					});
				}
			}
			return observableCollection;
		}

		private ObservableCollection<MultiSelectElement> GetWarehouses(int userId)
		{
			ObservableCollection<MultiSelectElement> observableCollection = new ObservableCollection<MultiSelectElement>();
			using (TradeDbContext tradeDbContext = new TradeDbContext())
			{
				// The columns are aliased to the MultiSelectElement property names so that
				// SqlQuery can map them. A row is kept only when it is linked to the user Id in
				// the second table, has the given type and has bit 0x80 of flag set.
				observableCollection = tradeDbContext.Database.SqlQuery<MultiSelectElement>("SELECT  mag.id as Id, kod as Shortcut, nazwa as Description\r\n                        FROM hm.KH mag\r\n                        INNER JOIN HM.ZZ ON ZZ.id1 = mag.id AND ZZ.id2 = @userId\r\n                        WHERE mag.typ = 105 AND mag.flag & 0x80 = 0x80", new SqlParameter("@userId", userId)).ToObservableCollection();
			}
			// Ticks are applied to the already materialized list, after the context is disposed.
			foreach (MultiSelectElement item in observableCollection)
			{
				item.IsSelected = IsShortcutInSelectedDictionaryElements(item.Shortcut);
			}
			return observableCollection;
		}
	}
	public class MultiSelectElement
	{
		public int? Id { get; set; }

		public string Shortcut { get; set; }

		public string Description { get; set; }

		public bool IsSelected { get; set; }
	}
}
