/*
 * Drives the shell that the bootstrap builds, through the AddIn helper, against the server shared
 * by the collection. The constructor signs the fixture out and sets KfoVersion, and xUnit builds a
 * new instance per test, so every test starts that way. The tests cover the start page with nobody
 * signed in, signing in on the login page and logging out, clearing the navigation history, and a
 * session whose token cannot be refreshed.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using Unity;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>The shell that OutlookBoostrap's container gives the host: its start page, sign-in and logout.</summary>
    [Collection(ServerCollection.Name)]
    public class ShellTests
    {
        private readonly ServerFixture _fixture;

        public ShellTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        [Fact]
        public void The_shell_opens_the_start_page_on_the_mail_it_is_given()
        {
            var mail = TestMail.Received();
            var addIn = new AddIn(mail);

            // Nobody is signed in: the start page sends the user on to the login page.
            var start = Assert.IsAssignableFrom<ILoginViewModel>(addIn.Shell.Content);
            Assert.Same(mail, start.MailItem);
            Assert.False(addIn.Shell.IsLogged);
        }

        [Fact]
        public async Task Signing_in_on_the_login_page_and_out_through_the_shell()
        {
            _fixture.Server.Auth.DefaultUserName = "marco";
            var addIn = new AddIn(TestMail.Received());
            addIn.Navigation.For<ILoginViewModel>().Navigate();
            var login = Assert.IsType<LoginViewModel>(addIn.Shell.Content);
            // OnLoaded is called by hand, as the view would call it, before the command is asked
            // whether it can run.
            await login.OnLoaded();
            // The browser signs in: the button is enabled on a fresh page.
            ICommand signIn = login.LoginCommand;
            Assert.True(signIn.CanExecute(null));
            login.Username = "marco";
            login.Lawfirm = "demofirm";
            login.Password = "marco123";
            login.IsCheck = true;
            signIn.Execute(null);
            // The sign-in finishes asynchronously; the environment's Languages turning non-null is
            // what the test waits on before checking the shell.
            await AddIn.Until(() => addIn.Application.Enviroment.Languages != null);

            Assert.True(addIn.Shell.IsLogged);
            Assert.Equal("Marco Bianchi", addIn.Shell.UserName);
            // The login page stores the country code in the settings passed to the shell.
            Assert.Equal("it", addIn.Settings.GetSettings("CountryCode"));
            Assert.IsAssignableFrom<ICourtesyViewModel>(addIn.Shell.Content);

            // The shell goes back to the start page only after IsNotLogged has changed: the login page is waited for.
            ((ICommand)addIn.Shell.LogoutCommand).Execute(null);
            await AddIn.Until(() => addIn.Shell.Content is ILoginViewModel);

            Assert.True(addIn.Shell.IsNotLogged);
            // The token key joins the user name, the law firm and the country code, here marco,
            // demofirm and it. Logging out removes it.
            Assert.False(addIn.Container.Resolve<ITokenDataStore>().ContainKey("marco@demofirm.it"));
        }

        [Fact]
        public void Clearing_the_history_keeps_only_its_first_page()
        {
            var addIn = new AddIn();
            var first = addIn.Navigation.Current;
            // Two rounds push four pages on top of the first one. Clear must drop all of them,
            // leaving nothing to go back to and the page from construction as current.
            for (var i = 0; i < 2; i++)
            {
                addIn.Navigation.For<ISelectionCountryViewModel>().Navigate();
                addIn.Navigation.For<ILoginViewModel>().Navigate();
            }
            addIn.Navigation.Clear();
            Assert.False(addIn.Navigation.CanGoBack);
            Assert.Same(first, addIn.Navigation.Current);
        }

        [Fact]
        public async Task A_session_that_cannot_be_refreshed_signs_the_user_out()
        {
            var addIn = new AddIn();
            await addIn.SignIn();
            // The next morning: the access token has expired and the server no longer knows the refresh token.
            var tokens = addIn.Container.Resolve<ITokenDataStore>();
            var stored = tokens.GetToken<TokenInfoResult>("marco@demofirm.it");
            // A zero expires_in makes the stored access token count as expired, so the next server
            // call tries the refresh token. The token is stored back under the same key so the
            // services read the changed copy.
            stored.expires_in = 0;
            stored.refresh_token = "forgotten";
            tokens.StoreToken(stored, "marco@demofirm.it");

            // The case search calls the server as soon as it is shown, which triggers the failed
            // refresh.
            addIn.Navigation.For<ISearchCasesViewModel>().WithParam(x => x.MailItem, TestMail.Received()).Navigate(NavigationMode.ClearHistory);
            await AddIn.Until(() => addIn.Shell.Content is ILoginViewModel);

            Assert.True(addIn.Shell.IsNotLogged);
            Assert.True(addIn.Shell.IsOnError);
            // The session ends with an error shown, not with a silent return to the login page.
            Assert.Equal("The session has expired. Please sign in again.", addIn.Shell.ErrorMessage);
        }
    }
}
