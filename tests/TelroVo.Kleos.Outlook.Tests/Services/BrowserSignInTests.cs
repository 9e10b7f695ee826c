/*
 * Signs in through the browser flow, with the test server's sign-in answering for a chosen user
 * name. The tests then read back the session and what the state persister kept. Each test builds
 * its own container, so resolved services are not shared between tests.
 */
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using Unity;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.Services
{
    /// <summary>LoginService.LoginWeb through OfficeWebBroker, the browser stand-in and the stand-in sign-in server.</summary>
    [Collection(ServerCollection.Name)]
    public class BrowserSignInTests
    {
        private readonly ServerFixture _fixture;

        public BrowserSignInTests(ServerFixture fixture)
        {
            _fixture = fixture;
            // The fixture is shared by the whole collection and xUnit builds this class for every
            // test, so the sign-out and the version reset run before each test.
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        [Fact]
        public async Task The_browser_sign_in_gives_the_session_and_persists_login_state_and_token()
        {
            _fixture.Server.Auth.DefaultUserName = "marco";
            var container = Composition.Build();

            var session = await container.Resolve<ILoginService>().LoginWeb(true, CancellationToken.None);

            Assert.Equal("marco", session.UserName);
            var state = container.Resolve<IStatePersister>();
            // Passing true to LoginWeb must come back as AutoLogin, and the token is kept under a
            // key built from the user name and the site.
            var login = state.Load<LoginPersisterState>("ILoginViewModel");
            Assert.True(login.AutoLogin);
            Assert.Equal("demofirm.it", login.User.Site);
            Assert.True(state.ContainKey("TokenDataStore_marco@demofirm.it"));
        }

        [Fact]
        public async Task A_callback_with_an_error_gives_no_session()
        {
            _fixture.Server.Auth.DefaultUserName = "nobody";
            var container = Composition.Build();

            Assert.Null(await container.Resolve<ILoginService>().LoginWeb(false, CancellationToken.None));
            Assert.False(container.Resolve<IStatePersister>().ContainKey("ILoginViewModel"));
        }
    }
}
