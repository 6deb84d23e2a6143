/*
 * Tests the operations registered for "/UserSettingsElement" that save a column layout under a new
 * name and that delete one. Run looks up the single operation service for that path, requires
 * CanExecuteOperation to succeed, and then executes. Answers queued on Engine stand for the user's
 * replies to the name form or the delete question, one per prompt, in order. Layouts saved with a
 * null user id act as predefined ones, and Saved reads back what the repository holds for one
 * user.
 */
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Business.ApplicationLayer;
using Sage.PL.Common.Interfaces;
using Sage.PL.Common.Interfaces.Entities;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Services;
using Stubs;
using Xunit;

namespace Tests
{
    public class LayoutSettingsTests : TestHost
    {
        private FormsEngine Engine => (FormsEngine)Resolve<IPopupUIService>();
        private ICommonLayoutSettingsRepository Layouts => Resolve<ICommonLayoutSettingsRepository>();
        /// <summary>
        /// Parses the InitialData of the i-th shown form, that is, the values the form opened with.
        /// </summary>
        private XElement Form(int i = 0) => XDocument.Parse(Engine.Shown[i].Args.InitialData).Root;

        private OperationResult Run(string operation, UserSettingsElement element)
        {
            // Single() fails the test unless exactly one operation service is registered for the
            // path.
            var service = ApplicationLayerRegistration.ResolveDataOperations(Container, "/UserSettingsElement").Single();
            var args = new ExecuteOperationArgs { DataXPath = "/UserSettingsElement", OperationName = operation, Data = element };
            Assert.True(service.CanExecuteOperation(args).Success);
            return service.ExecuteOperation(args);
        }

        /// <summary>
        /// Writes straight to the repository under the same app and key that Element uses, so the
        /// operations find these rows.
        /// </summary>
        private void Save(int? userId, string name, bool lastUsed = false, bool irremovable = false)
            => Layouts.SaveLayoutSetting(userId, new CommonUserSetting { App = "HMF", SettingKey = "Kontrahenci", SettingName = name, LastUsed = lastUsed, Irremovable = irremovable });

        private CommonUserSetting[] Saved(int? userId = 1) => Layouts.ReadLayoutSettings(userId, "HMF", "Kontrahenci").ToArray();

        private static UserSettingsElement Element(int? userId, string name, bool irremovable = false)
            => new UserSettingsElement { App = "HMF", SettingKey = "Kontrahenci", UserId = userId, SettingName = name, Irremovable = irremovable, Value = "<Layout />" };

        [Fact]
        public void UpdateAsSavesTheLayoutUnderTheNameGiven()
        {
            // The form opens with the current name, and the answer replaces it. The layout is
            // saved under the answered name, marked LastUsed and not Irremovable.
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/Parameters/Name", "Układ handlowca")));

            Assert.True(Run("UpdateAs", Element(1, "Mój układ")).Success);

            Assert.Equal("Mój układ", Form().Element("Name").Value);
            var saved = Saved().Single();
            Assert.Equal(("Układ handlowca", true, false, "<Layout />"), (saved.SettingName, saved.LastUsed, saved.Irremovable, saved.Value));
        }

        [Fact]
        public void UpdateAsRefusesEmptyAndPredefinedNamesAndSavesNothingOnCancel()
        {
            Save(null, "Standardowy");
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/Parameters/Name", "  ")));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/Parameters/Name", "STANDARDOWY")));
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Cancel, ("/Parameters/Name", "Inny")));

            // Each run takes one queued answer in turn. The first form opens with an empty name
            // because the current layout is predefined, and its blank answer is rejected. The
            // second name matches the predefined one regardless of case and is refused. The third
            // run is cancelled.
            Assert.False(Run("UpdateAs", Element(null, "Standardowy")).Success);
            Assert.False(Run("UpdateAs", Element(1, "Mój")).Success);
            Assert.False(Run("UpdateAs", Element(1, "Mój")).Success);

            Assert.Equal("", Form().Element("Name").Value);
            Assert.Equal("Nazwa układu kolumn nie może być pusta.", Engine.Shown[0].ValidationMessages.Single().Message);
            Assert.Equal("Nazwa 'STANDARDOWY' jest zarezerwowana dla predefiniowanego układu kolumn.", Engine.Shown[1].ValidationMessages.Single().Message);
            Assert.Empty(Saved());
        }

        [Fact]
        public void UpdateAsKeepsTheParametersPanelValuesAndTheBasicLayoutIsIrremovable()
        {
            Save(1, "Stary", lastUsed: true);
            // A grid element with a parameters panel adds the panel's fields to the name form.
            // ShowInactive opens with the layout's stored false, and the answered true is written
            // into the saved layout's CustomParameters.
            var element = new UserGridSettingsElement
            {
                App = "HMF", SettingKey = "Kontrahenci", UserId = 1, SettingName = "Stary", ParametersPanelTemplate = "CardIndexParametersPanel",
                Value = "<Layout><Columns /><CustomParameters><ShowInactive>false</ShowInactive></CustomParameters></Layout>"
            };
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Ok, ("/Parameters/Name", "Podstawowy układ kolumn"), ("/Parameters/ShowInactive", "true")));

            Assert.True(Run("UpdateAs", element).Success);

            var shown = Engine.Shown.Single().Args;
            Assert.Contains("<Name>ShowInactive</Name>", shown.DataMetadata);
            Assert.Contains("Pokaż nieaktywne", shown.UiMetadata);
            Assert.Equal("false", Form().Element("ShowInactive").Value);
            // The new layout becomes LastUsed and the old one loses the flag. A layout saved under
            // the basic layout's name is marked Irremovable.
            var saved = Saved().Single(s => s.LastUsed);
            Assert.Equal("Podstawowy układ kolumn", saved.SettingName);
            Assert.True(saved.Irremovable);
            Assert.Equal("true", XDocument.Parse(saved.Value).Root.Element("CustomParameters").Element("ShowInactive").Value);
            Assert.False(Saved().Single(s => s.SettingName == "Stary").LastUsed);
        }

        [Fact]
        public void DeleteRemovesTheLayoutOnYes()
        {
            Save(1, "Mój");
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.Yes));

            Assert.True(Run("Delete", Element(1, "Mój")).Success);

            // Delete asks first, and only the Yes answer removes the layout.
            Assert.Equal("Czy chcesz usunąć bieżący układ kolumn?", Engine.Shown.Single().Message);
            Assert.Empty(Saved());
        }

        [Fact]
        public void DeleteRefusesPredefinedAndIrremovableLayoutsAndKeepsOnNo()
        {
            Save(null, "Standardowy");
            Save(1, "Podstawowy układ kolumn", irremovable: true);
            Save(1, "Mój");
            Engine.Answers.Enqueue(new FormAnswer(MessageResult.No));

            foreach (var element in new[] { Element(null, "Standardowy"), Element(1, "Podstawowy układ kolumn", true) })
            {
                // Predefined and irremovable layouts are refused with an error before any question
                // is shown.
                var refused = Run("Delete", element);
                Assert.True(refused.IsError);
                Assert.Equal("Nie można usunąć predefiniowanego układu kolumn.", refused.Messages.Single().Message);
            }
            // Only this ordinary layout gets the question: the No answer gives an unsuccessful
            // result and deletes nothing.
            Assert.False(Run("Delete", Element(1, "Mój")).Success);

            Assert.Single(Engine.Shown);
            // User 1 still has both of its layouts. The predefined one under the null user is
            // listed separately and is not counted among them.
            Assert.Equal(2, Saved().Length);
            Assert.Single(Saved(null));
        }
    }
}
