/*
 * Tests for the search column chooser, the search column filter and marker selection, each
 * resolved from a container that a fresh `TestHost` builds per test. A `FormsEngine` stands behind
 * the popup UI service: each test queues scripted answers, and the engine records every form it
 * shows. Assertions read the XML the services sent into those forms, the grid's columns after an
 * apply, and the rows written to the test database. Settings saved by one call are read back by
 * later calls in the same test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.App.Interfaces;
using Sage.PL.Common.Business.ApplicationLayer.UserSettings.Interfaces;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Sage.PL.Common.Business.Interfaces.Common;
using Sage.PL.Common.Business.Interfaces.Settings;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.CardIndex;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.Common.Metadata.API.Extensions;
using Sage.PL.Common.Metadata.API.Repositories;
using Sage.PL.Common.Metadata.API.Services;
using Stubs;
using Xunit;

namespace Tests
{
    public class SearchColumnsTests : TestHost
    {
        /// <summary>
        /// Casts to the concrete engine so tests can reach `Answers` (scripted replies, consumed in
        /// order) and `Shown` (each form displayed, with its arguments and result).
        /// </summary>
        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
        private ICardIndexSearchFilterChooserService Chooser => Resolve<ICardIndexSearchFilterChooserService>();
        private ISearchColumnFilter Filter => Resolve<ISearchColumnFilter>();
        /// <summary>
        /// Answer paths index filter rows from 1, so `[2]` is the second listed column; with this
        /// grid that is Kod.
        /// </summary>
        private const string Filters = "/SearchFilterForm/SearchFilters/SearchFilter";
        /// <summary>
        /// Parses the initial XML handed to the i-th shown form and returns its root, so assertions
        /// see what the form was opened with.
        /// </summary>
        private XElement Form(int i = 0) => XDocument.Parse(Engine.Shown[i].Args.InitialData).Root;

        /// <summary>
        /// Four columns with different flags. The asserts below show Nazwa starting checked, Kod
        /// and Własne starting unchecked, and Ukryta never offered because it is hidden from the
        /// column chooser.
        /// </summary>
        private static CardIndexGrid Grid() => new CardIndexGrid
        {
            DescriptionName = "Kontrahenci",
            SearchPanelParseMode = "Mixed",
            Columns =
            {
                new CardIndexColumn { HeaderText = "Nazwa" },
                new CardIndexColumn { HeaderText = "Kod", IncludeInSerachPanel = false },
                new CardIndexColumn { HeaderText = "Własne", IsCustomField = true, IncludeInSerachPanel = true },
                new CardIndexColumn { HeaderText = "Ukryta", ShowInColumnChooser = false }
            }
        };

        private static SearchColumnUserSettings Column(string name, bool on) => new SearchColumnUserSettings { ColumnName = name, IsChecked = on };

        /// <summary>
        /// Renders columns as `Name=Bool` pairs in order, e.g. `Nazwa=True Kod=False`, so one
        /// string compare checks names, order and flags together.
        /// </summary>
        private static string Checked(IEnumerable<SearchColumnUserSettings> columns) => string.Join(" ", columns.Select(c => c.ColumnName + "=" + c.IsChecked));

        [Fact]
        public void ChooserLoadsSavedChoicesOverTheGridDefaults()
        {
            var grid = Grid();
            var defaults = Chooser.LoadSettings(grid);
            Chooser.UpdateSettings(grid, new[] { Column("Kod", true), Column("Nazwa", false) }, "Or");
            // Saving an empty column list with "And" must leave the earlier save intact; the
            // asserts show both the choices and the "Or" mode survive.
            Chooser.UpdateSettings(grid, new SearchColumnUserSettings[0], "And");

            var loaded = Chooser.LoadSettings(grid);

            Assert.Equal("Nazwa=True Kod=False Własne=False", Checked(defaults.Columns));
            Assert.Equal("Nazwa=False Kod=True Własne=False", Checked(loaded.Columns));
            Assert.Equal("Or", loaded.SearchPanelParseMode);
        }

        [Fact]
        public void ChooserLoadsSettingsSavedAsAPlainList()
        {
            // Stores the columns as a bare list rather than a settings object, under the key
            // "SearchConfiguration " plus the grid's `DescriptionName`. Loading must still accept
            // this shape: Własne is switched on, and unlisted columns keep their defaults.
            Resolve<ICommonLayoutSettingsRepository>().SaveLayoutSetting(1, new CommonUserSetting
            {
                UserId = 1, App = "HMF", SettingKey = "SearchConfiguration Kontrahenci", SettingName = "ColumnsSettings",
                Value = new List<SearchColumnUserSettings> { Column("Własne", true) }.ToXml()
            });

            var loaded = Chooser.LoadSettings(Grid());

            Assert.Equal("Nazwa=True Kod=False Własne=True", Checked(loaded.Columns));
        }

        [Fact]
        public void FilterSavesAndAppliesTheChangedSettings()
        {
            var grid = Grid();
            // Confirms the form, switches on row 2 (Kod) and changes the parse mode to Exact.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes,
                (Filters + "[2]/IsActive", "true"), ("/SearchFilterForm/SearchPanelParseMode", "Exact")));

            Assert.True(Filter.ExecuteSearchColumnFilter(grid));

            Assert.Equal("Mixed", Form().Element("SearchPanelParseMode").Value);
            // The form lists three names only; Ukryta is left out.
            Assert.Equal(new[] { "Nazwa", "Kod", "Własne" }, Form().Descendants("Name").Select(n => n.Value));
            // Applying the filter registers the parse mode dictionary in memory, in this order.
            Assert.Equal(new[] { "Mixed", "Exact", "Or", "And" },
                ((MemoryElementsRepository)Resolve<IMemoryElementsRepository>()).GetDictionary("SearchPanelParseModeDictionary").Select(e => e.Shortcut));
            // Nazwa and Kod are on and Własne is off, although the grid built it as included.
            // Ukryta stays null because it never took part.
            Assert.Equal(new bool?[] { true, true, false, null }, grid.Columns.Select(c => c.IncludeInSerachPanel));
            Assert.Equal("Exact", grid.SearchPanelParseMode);
            var other = Grid(); // takes the saved settings
            // A fresh grid picks up the saved choices. The second apply returns false because
            // nothing differs any more.
            Assert.True(Filter.ApplySearchColumnSettings(other));
            Assert.Equal(new bool?[] { true, true, false, null }, other.Columns.Select(c => c.IncludeInSerachPanel));
            Assert.Equal("Exact", other.SearchPanelParseMode);
            Assert.False(Filter.ApplySearchColumnSettings(other));
        }

        [Fact]
        public void FilterAnswersFalseWithoutAChangeOnNoOrWithoutAParseMode()
        {
            var grid = Grid();
            // Three attempts that must all return false: Yes with no change, No despite a change,
            // and Yes with an empty parse mode.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.No, (Filters + "[1]/IsActive", "false")));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, ("/SearchFilterForm/SearchPanelParseMode", "")));

            for (var i = 0; i < 3; i++)
                Assert.False(Filter.ExecuteSearchColumnFilter(grid));

            // The engine records Cancel for the third form, the one answered with an empty parse
            // mode.
            Assert.Equal(MessageResult.Cancel, Engine.Shown[2].Result);
            Assert.Equal("Mixed", grid.SearchPanelParseMode);
            // No attempt may persist anything.
            Assert.Null(DbAccess.Scalar("SELECT Value FROM LayoutSettings"));
        }

        [Fact]
        public void FilterIsOfferedInHmfAndFkfOnly()
        {
            var info = (ApplicationInfoStub)Resolve<IApplicationInfo>();

            // Switches the module code before each call; only HMF and FKF offer the filter.
            Assert.Equal(new[] { true, true, false }, new[] { "HMF", "FKF", "KPR" }.Select(m => { info.ModuleCode = m; return Filter.CanExecuteSearchColumnFilter("Kontrahenci"); }));
        }

        [Fact]
        public void FilterHandsTheChangedSettingsToTheCallersApplyAction()
        {
            var applied = new List<(string, IDictionary<string, bool>)>();
            var settings = ("And", (IDictionary<string, bool>)new Dictionary<string, bool> { ["Numer"] = true, ["Data"] = false });
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes, (Filters + "[1]/IsActive", "true")));

            // Overload driven by a settings getter and an apply action. The first answer changes
            // nothing, so the action is not called; `Single` below proves it ran exactly once.
            Assert.False(Filter.ExecuteSearchColumnFilter(() => settings, (m, c) => applied.Add((m, c))));
            Assert.True(Filter.ExecuteSearchColumnFilter(() => settings, (m, c) => applied.Add((m, c))));

            // Names reach the form sorted, Data before Numer, although Numer was added first, so
            // row 1 in the second answer is Data.
            Assert.Equal(new[] { "Data", "Numer" }, Form().Descendants("Name").Select(n => n.Value));
            Assert.Equal("And", applied.Single().Item1);
            Assert.Equal(new Dictionary<string, bool> { ["Data"] = true, ["Numer"] = true }, applied.Single().Item2);
        }

        public class Invoice { }
        /// <summary>
        /// Joins entity, id, ':' and tag with SQL `||`, ordered by id, e.g. `Invoice3:Pilne`.
        /// </summary>
        private string[] Tags() => DbAccess.Query("SELECT Entity || ObjectId || ':' || Tag AS T FROM CardIndexTags ORDER BY ObjectId", r => r.Get<string>("T")).ToArray();

        [Fact]
        public void MarkerBecomesTheTagOfTheSelectedItems()
        {
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/MarkerSelection/Marker", "Pilne")));

            Assert.True(Resolve<IMarkerSelectionService<Invoice>>().SelectMarker(new[] { 3, 5 }));

            // The form is told how many rows are selected: two here, for ids 3 and 5.
            Assert.Equal("2", Form().Element("SelectedRows").Value);
            Assert.Equal(new[] { "Invoice3:Pilne", "Invoice5:Pilne" }, Tags());
        }

        [Fact]
        public void MarkerIsSetOnlyOnOkWithAMarker()
        {
            var markers = Resolve<IMarkerSelectionService<Invoice>>();
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/MarkerSelection/Marker", "Pilne")));
            // OK without a marker and Cancel with one must both return false and write no tags.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Cancel, ("/MarkerSelection/Marker", "Stare")));

            Assert.True(markers.SelectMarker(new[] { 1, 2 }));
            Assert.False(markers.SelectMarker(new[] { 1 }));
            Assert.False(markers.SelectMarker(new[] { 1 }));

            Assert.Equal(new[] { "Invoice1:Pilne", "Invoice2:Pilne" }, Tags());
        }
    }
}
