/*
 * Tests of the cloud-to-desktop user mapping service and of the document preview and event stores,
 * all resolved from the test container. The mapping test adds, updates, finds and deletes mappings
 * through the service alone. The store tests also read the tables directly with DbAccess to check
 * the stored timestamps.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers;
using Sage.PL.Common.Business.Interfaces.CloudToDesktopUsers.DTO;
using Sage.PL.Common.Business.Interfaces.Services;
using Sage.PL.Common.Business.Infrastructure.DAL;
using Xunit;

namespace Tests
{
    public class CloudTests : TestHost
    {
        private ICloudToDesktopUsersService Users => Resolve<ICloudToDesktopUsersService>();

        /// <summary>
        /// IsIntegrated defaults to true, so only users built with false start unintegrated.
        /// </summary>
        private static CloudToDesktopUser User(int id, string login, string email, bool integrated = true)
            => new CloudToDesktopUser { DesktopUserId = id, DesktopUserLogin = login, CloudEmail = email, IsIntegrated = integrated };

        [Fact]
        public void MappingsAreAddedUpdatedFoundAndDeleted()
        {
            Users.AddMappings(new[] { User(1, "jan", "jan@firma.pl"), User(2, "ewa", "ewa@firma.pl", false) });
            // The update is matched on desktop user id 2 and replaces both the login and the
            // integration flag.
            Users.UpdateMappings(new[] { User(2, "ewa.nowak", "ewa@firma.pl", true) });

            Assert.Equal(("jan", true), Users.GetDesktopUser("JAN@firma.pl"));
            Assert.Equal(("ewa.nowak", true), Users.GetDesktopUser("ewa@firma.pl"));
            Assert.Equal(((string)null, false), Users.GetDesktopUser("nikt@firma.pl"));
            Assert.True(Users.MappingExists("ewa@firma.pl"));
            Assert.Equal("jan", Users.GetByDesktopUserId(1).DesktopUserLogin);
            // The dictionary is keyed by desktop user id.
            Assert.Equal(new[] { 1, 2 }, Users.GetAllMappingsByUserId().Keys.OrderBy(k => k));

            // Deletion is by desktop user id, and the other mapping is left in place.
            Users.DeleteMappings(new[] { 1 });

            Assert.False(Users.MappingExists("jan@firma.pl"));
            Assert.Null(Users.GetByDesktopUserId(1));
            Assert.NotNull(Users.GetByDesktopUserId(2));
        }

        [Fact]
        public void EmptyInputChangesNothing()
        {
            Users.AddMappings(new[] { User(1, "jan", "jan@firma.pl") });

            // Empty arrays are accepted and change nothing, so the single mapping remains.
            Users.AddMappings(new CloudToDesktopUser[0]);
            Users.UpdateMappings(new CloudToDesktopUser[0]);
            Users.DeleteMappings(new int[0]);

            Assert.Single(Users.GetAllMappingsByUserId());
        }

        [Fact]
        public void PreviewIsAddedOnceAndRemoved()
        {
            var previews = Resolve<ISodCloudDocumentPreviewsService>();
            var first = Guid.NewGuid();
            var second = Guid.NewGuid();

            previews.Add(first, XDocument.Parse("<Preview>1</Preview>"));
            // A second Add with a known guid keeps the first content, so GetById still returns
            // "1".
            previews.Add(first, XDocument.Parse("<Preview>again</Preview>"));
            previews.Add(second, XDocument.Parse("<Preview>2</Preview>"));

            Assert.Equal("1", previews.GetById(first).Root.Value);
            Assert.Null(previews.GetById(Guid.NewGuid()));
            // Only known guids produce entries; each entry is a collection with one key/value pair
            // whose Value is the stored document.
            var both = previews.GetByList(new[] { first, second, Guid.NewGuid() });
            Assert.Equal(new[] { "1", "2" }, both.Select(d => d.Single().Value.Root.Value).OrderBy(v => v));
            Assert.True(previews.IsExist(second));
            // Remove returns true only when a row was deleted, so the second call returns false.
            Assert.True(previews.Remove(second));
            Assert.False(previews.Remove(second));
            Assert.False(previews.IsExist(second));
            // Only the first preview remains, so Scalar reads its fetch time, which was set from
            // the local clock when it was added.
            var fetched = Convert.ToDateTime(DbAccess.Scalar("SELECT DocumentFetchTime FROM SodCloudDocumentPreviews"));
            Assert.True((DateTime.Now - fetched).TotalMinutes < 1);
        }

        [Fact]
        public void EventIsRecorded()
        {
            var guid = Guid.NewGuid();

            // The JSON text is stored verbatim together with a local timestamp.
            Resolve<ISodCloudEventService>().AddSodCloudEvent(guid, "{\"status\":\"sent\"}");

            var saved = DbAccess.Query("SELECT DocumentGuid, JsonEvent, TimeStamp FROM SodCloudEvents",
                r => (r.Get<Guid>("DocumentGuid"), r.Get<string>("JsonEvent"), r.Get<DateTime>("TimeStamp"))).Single();
            Assert.Equal(guid, saved.Item1);
            Assert.Equal("{\"status\":\"sent\"}", saved.Item2);
            Assert.True((DateTime.Now - saved.Item3).TotalMinutes < 1);
        }
    }
}
