/*
 * Drives the case-search page of a signed-in add-in against the shared test server. It opens the
 * page with a received mail, then types into the search box on the UI thread the way the view
 * does. It checks the recent cases shown first, then a search narrowed to one case and the
 * not-found notice. Last, it adds 101 matching cases for the exceeded notice and removes them
 * again.
 */
using System;
using System.Collections.Generic;
using StandInServer;
using System.Linq;
using System.Threading.Tasks;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>
    /// Classes in this collection share one ServerFixture, and xUnit does not run them in parallel,
    /// so changes to server data must be undone.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class SearchCasesTests
    {
        private readonly ServerFixture _fixture;

        public SearchCasesTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        [Fact]
        public async Task Recent_cases_a_search_from_three_letters_and_the_notices()
        {
            var addIn = new AddIn();
            await addIn.SignIn();
            // The first page of the history, as the start page opens it.
            addIn.Navigation.For<ISearchCasesViewModel>().WithParam(x => x.MailItem, TestMail.Received()).Navigate(NavigationMode.ClearHistory);
            var page = Assert.IsType<SearchCasesViewModel>(addIn.Shell.Content);

            // The header is set after the cases.
            await AddIn.Until(() => page.Cases != null && page.Header.Length > 0);
            // Six recent cases come from the shared server data as the other tests leave it.
            Assert.Equal(6, page.Cases.Count());
            Assert.True(page.ListCases);
            Assert.Equal("Select a case", page.Header);

            // The view types on its UI thread; the search runs once typing pauses.
            var ui = AddIn.UiThread();
            ui(() => page.SearchKey = "ga");
            ui(() => page.SearchKey = "galli");
            await AddIn.Until(() => page.IsSearching);
            // After "galli" only case 1003 is listed.
            Assert.Equal(new[] { 1003 }, page.Cases.Select(c => c.ID));

            ui(() => page.SearchKey = "no such case");
            await AddIn.Until(() => page.VisibilityCasesNotFound);
            // With no match the list is hidden in favour of the not-found notice.
            Assert.False(page.ListCases);

            var data = _fixture.Server.Data;
            List<CaseRecord> many;
            // Changes to the shared data are made under a lock on the data object, and the removal
            // below takes the same lock.
            lock (data)
                many = Enumerable.Range(1, 101).Select(i => data.AddCase("Bulk " + i, "B/" + i, "", 0, 0, new DateTime(2020, 1, 1), 1)).ToList();
            // The finally block removes the added cases even when an assertion fails, so later
            // tests sharing the fixture do not see them.
            try
            {
                ui(() => page.SearchKey = "bulk");
                await AddIn.Until(() => page.VisibilityCasesExceeded);
                Assert.False(page.ListCases);
            }
            finally
            {
                lock (data)
                    data.Cases.RemoveAll(many.Contains);
            }
        }
    }
}
