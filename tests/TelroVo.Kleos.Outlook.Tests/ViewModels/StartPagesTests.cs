/*
 * Checks which page the shell opens on its own. This depends on sign-in, on the selected mail or
 * mails, on a country choice and on the version the server reports. Each test builds its own AddIn
 * and either inspects Shell.Content directly or records the pages shown through ShownPages. Then
 * it waits on the shell's busy flag before going on. The tests share the server fixture with other
 * classes, so any change to it is put back in a finally block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Utility;
using Unity;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>The pages the shell opens by itself: start page, country selection, courtesy and old version.</summary>
    [Collection(ServerCollection.Name)]
    public class StartPagesTests
    {
        private readonly ServerFixture _fixture;

        public StartPagesTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }


        [Fact]
        public void Not_signed_in_the_start_page_sends_the_user_to_the_login_page()
        {
            var mail = TestMail.Received();
            var addIn = new AddIn(mail);

            var login = Assert.IsType<LoginViewModel>(addIn.Shell.Content);
            Assert.Same(mail, login.MailItem);
            // The login page is the first page, with no history to go back to.
            Assert.False(addIn.Navigation.CanGoBack);
        }

        [Fact]
        public async Task Signed_in_the_start_page_sends_a_selected_mail_to_filing_and_a_new_one_to_the_case_search()
        {
            var mail = TestMail.Received();
            var addIn = new AddIn(mail);
            // The login page is loaded, as its view would do, before signing in.
            await ((LoginViewModel)addIn.Shell.Content).OnLoaded();
            // Pages are recorded from here on, so shown[0] is the first page opened by the
            // sign-in.
            var shown = addIn.ShownPages();
            await addIn.SignIn();

            // The login page hands over to the start page, which sends the mail to filing.
            Assert.IsType<ChoiceScenarioViewModel>(shown[0]);
            var filing = Assert.IsAssignableFrom<IFiledViewModel>(shown[1]);
            Assert.Same(mail, filing.MailItem);
            // Waits for the filing page to finish its work before the shell navigates again.
            await AddIn.Until(() => !addIn.Shell.IsBusy);

            var newMail = TestMail.Received();
            // IsNewMail makes the start page choose the case search instead of filing.
            newMail.IsNewMail = true;
            addIn.Shell.NotifyMailItemChanged(newMail);
            addIn.Shell.NavigateToStart();
            var search = Assert.IsType<SearchCasesViewModel>(addIn.Shell.Content);
            Assert.Same(newMail, search.MailItem);
        }

        [Fact]
        public void The_country_chosen_is_saved_and_shown_by_the_shell()
        {
            var addIn = new AddIn();
            ((ICommand)addIn.Shell.ChangeCountryCommand).Execute(null);
            var page = Assert.IsType<SelectionCountryViewModel>(addIn.Shell.Content);
            // While the country page is open, the shell does not yet count a country as selected.
            Assert.False(addIn.Shell.IsSelectionCountry);

            // One country per configured environment (tests/App.config has one).
            var country = Assert.Single(page.Countries);
            page.SelectedCountry = country.Key;

            // Choosing the country saves it under "CountryCode" and updates the shell's code and
            // localized name.
            Assert.Equal(country.Key, addIn.Settings.GetSettings("CountryCode"));
            Assert.Equal(country.Key, addIn.Shell.CountryCode);
            Assert.Equal(CountryCodeHelper.GetLocalizedValue(addIn.Container.Resolve<ILocalizationService>(), country.Key), addIn.Shell.CountrySelected);
            Assert.True(addIn.Shell.IsSelectionCountry);
            // Not signed in, the shell moves on to the login page once a country is chosen.
            Assert.IsType<LoginViewModel>(addIn.Shell.Content);
        }

        [Fact]
        public async Task The_courtesy_page_shows_the_message_of_its_status()
        {
            var addIn = new AddIn();
            await addIn.SignIn();

            // No mail: the start page gives the courtesy page with its own status.
            addIn.Shell.NavigateToStart();
            var page = Assert.IsType<CourtesyViewModel>(addIn.Shell.Content);
            Assert.Equal(CourtesyStatus.GUIDE_SEND_AND_FILE, page.Status);
            Assert.Equal("Select an email to file it in a case, or write a new email to send and file it.", page.Message);

            // An explicit status replaces the message shown.
            addIn.Shell.NavigateToCourtesyView(CourtesyStatus.InvalitItem);
            page = Assert.IsType<CourtesyViewModel>(addIn.Shell.Content);
            Assert.Equal("This item cannot be filed. Select one or more emails that have been received or sent.", page.Message);

            // A mail selected while the page is shown goes on to the page for it.
            await page.OnLoaded();
            var shown = addIn.ShownPages();
            var mail = TestMail.Received();
            addIn.Shell.NotifyMailItemChanged(mail);
            Assert.IsType<ChoiceScenarioViewModel>(shown[0]);
            Assert.Same(mail, Assert.IsAssignableFrom<IFiledViewModel>(shown[1]).MailItem);
            await AddIn.Until(() => !addIn.Shell.IsBusy);
            // Unloading the page, as the view would, ends this step before the next courtesy page
            // is opened.
            await page.OnUnloaded();

            // Two mails selected on the page: the case search for both, with its recent cases.
            shown = addIn.ShownPages();
            // With no status given, this courtesy page is recorded as shown[0].
            addIn.Shell.NavigateToCourtesyView();
            page = Assert.IsType<CourtesyViewModel>(shown[0]);
            await page.OnLoaded();
            var mails = new[] { TestMail.Received(), TestMail.Received() };
            addIn.Shell.NotifyMultipleMailItemSelected(mails);
            var search = Assert.IsType<SearchCasesViewModel>(shown[1]);
            // The search page holds the same array instance that was passed to the shell.
            Assert.Same(mails, search.MultipleMailItemSelected);
            await AddIn.Until(() => search.Cases != null);
            Assert.Equal(6, search.Cases.Count());
        }

        [Fact]
        public async Task An_old_add_in_version_at_sign_in_opens_the_old_version_page_with_the_new_version()
        {
            _fixture.Server.KfoVersion = "2.0.0.0";
            try
            {
                var addIn = new AddIn(TestMail.Received());
                var login = Assert.IsType<LoginViewModel>(addIn.Shell.Content);
                ((ICommand)login.LoginCommand).Execute(null);
                await AddIn.Until(() => addIn.Shell.Content is OldVersionViewModel && !addIn.Shell.IsBusy);

                var page = (OldVersionViewModel)addIn.Shell.Content;
                Assert.Equal("2.0.0.0", page.NewVersion);
                // Both download links are built from the server's base URI.
                Assert.Equal(_fixture.Server.BaseUri + "downloads/KleosForOutlook.msi", page.LinkDownload);
                Assert.Equal(_fixture.Server.BaseUri + "downloads/", page.LinkServerDownload);
                // Finding an old version leaves the user signed out.
                Assert.False(addIn.Shell.IsLogged);
            }
            finally
            {
                _fixture.Server.KfoVersion = "1.0.0.0";
            }
        }
    }
}
