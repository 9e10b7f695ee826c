/*
 * Resolves the add-in's services from a container built per test and runs them against the test
 * server. The tests cover password sign-in and its refusals, search, retry across a network drop,
 * address lookup, folders, mail filing, options, timesheets, follow-ups, templates and error
 * mapping after sign-out. The constructor clears sign-in state and caches and resets the server
 * version, and Dispose drops the container, so nothing carries from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.Exception;
using TelroVo.Kleos.Outlook.Infrastructures;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using Unity;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.Services
{
    /// <summary>004's services, joined as the container joins them, against the stand-in server.</summary>
    [Collection(ServerCollection.Name)]
    public class ServiceTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        private readonly IUnityContainer _container;
        private readonly CancellationToken _token = CancellationToken.None;

        public ServiceTests(ServerFixture fixture)
        {
            _fixture = fixture;
            // The shared fixture is reset before each test, and the CountryCode setting is saved
            // with the value "it" before any test runs.
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
            _container = Composition.Build();
            _container.Resolve<ISettingsService>().SaveSettings("it", "CountryCode");
        }

        public void Dispose() => _container.Dispose();

        private T Service<T>() => _container.Resolve<T>();

        /// <summary>
        /// The defaults sign in the usual test user; the short site name passed here comes back on
        /// the session as a full domain.
        /// </summary>
        private Task<WkContext> SignIn(string user = "anna", string password = "anna123") =>
            Service<ILoginService>().LoginUser(user, password, "demofirm", _token);

        [Fact]
        public async Task Password_sign_in_gives_the_session_of_the_user()
        {
            var session = await SignIn();

            Assert.Equal("anna", session.UserName);
            Assert.Equal("demofirm.it", session.Site);
            Assert.Contains("document/new", session.Permissions.ObjectTypeOperationGrants);
            Assert.Contains(session.ProfileProperties, p => p.Name == "MaxStreamLength");
        }

        [Fact]
        public async Task A_wrong_password_is_refused()
        {
            // Any exception counts, and no login state may be left saved.
            await Assert.ThrowsAnyAsync<Exception>(() => SignIn(password: "wrong"));
            Assert.False(_container.Resolve<IStatePersister>().ContainKey("ILoginViewModel"));
        }

        [Fact]
        public async Task A_server_version_unlike_the_add_in_stops_the_sign_in_with_the_download_links_saved()
        {
            // The server reports a version other than the add-in's, so sign-in fails with
            // OldVersionException naming that version, and the download link setting is still
            // saved.
            _fixture.Server.KfoVersion = "2.0.0.0";
            var error = await Assert.ThrowsAsync<OldVersionException>(() => SignIn());
            Assert.Contains("2.0.0.0", error.Message);
            Assert.NotNull(_container.Resolve<ISettingsService>().GetSettings("KleosForOutlookLinkDownload"));
        }

        [Fact]
        public async Task Recent_cases_and_text_search()
        {
            await SignIn();
            var cases = Service<ICasesService>();

            Assert.NotEmpty(await cases.GetCases(_token));
            var found = await cases.GetCases("beta logistics", _token);
            // The text search must return exactly these two cases, compared after sorting the IDs.
            Assert.Equal(new[] { 1002, 1004 }, found.Select(c => c.ID).OrderBy(i => i));
            Assert.Contains(await cases.GetCasesOfficeAddin("galli", _token), c => c.ID == 1003);
            // Texts containing an ampersand give empty results from both case search and recipient
            // search.
            Assert.Empty(await cases.GetCases("galli & sons", _token));
            Assert.Empty(await Service<IRecipientsService>().GetRecipients("galli & co", _token));
        }

        [Fact]
        public async Task A_short_network_failure_is_tried_again_but_an_upload_reports_it()
        {
            await SignIn();
            // Trace: the search task starts while the server is down and is not awaited yet. The
            // upload is awaited and fails with InternetConnectionException, and only then does the
            // server start again. The search, tried again, finishes with the expected case, so a
            // search is retried across the outage while an upload is not.
            _fixture.Server.Stop();
            var search = Service<ICasesService>().GetCases("galli", _token);
            var upload = await Record.ExceptionAsync(() => Service<IMailService>().StoreMailMessage(NewMail("Offline"), _token));
            _fixture.Server.Start();

            Assert.IsType<InternetConnectionException>(upload);
            Assert.Contains(await search, c => c.ID == 1003);
        }

        [Fact]
        public async Task A_failed_address_lookup_for_another_site_is_not_taken_as_done()
        {
            await SignIn();
            var environment = Service<IRestUriEnvironment>();
            var elsewhere = new WkContext { UserName = "anna", Site = "nowhere.it", SessionID = 1 };

            // Both calls fail: a lookup that failed once is tried again rather than remembered as
            // settled.
            await Assert.ThrowsAsync<InvalidConfigurationExcepiton>(() => environment.RestBaseUri(elsewhere, _token));
            await Assert.ThrowsAsync<InvalidConfigurationExcepiton>(() => environment.RestBaseUri(elsewhere, _token));
        }

        [Fact]
        public async Task A_folder_is_created_then_moved_in_the_case_tree()
        {
            await SignIn();
            var folders = Service<IFolderService>();
            var tree = (await folders.GetFoldersByCaseID(1001, _token)).ToList();
            var parent = tree.First();

            // The second SaveFolder, with the new folder's ID and another ParentID, moves that
            // folder rather than creating another.
            var id = await folders.SaveFolder(1001, new FolderInfo { Name = "Expert reports", ParentID = parent.ID }, _token);
            var moveTo = tree.Last();
            await folders.SaveFolder(1001, new FolderInfo { ID = id, Name = "Expert reports", ParentID = moveTo.ID }, _token);

            (folders as ICacheAbleService).Invalidate();
            // The folder service caches, so without the invalidation the read could return the
            // tree from before the move; Flatten lets the moved folder be found at any depth.
            var moved = Flatten(await folders.GetFoldersByCaseID(1001, _token)).Single(f => f.ID == id);
            Assert.Equal(moveTo.ID, moved.ParentID);
        }

        /// <summary>
        /// Treats null Children as empty and lists each folder before its descendants.
        /// </summary>
        private static IEnumerable<FolderInfo> Flatten(IEnumerable<FolderInfo> folders) =>
            folders.SelectMany(f => new[] { f }.Concat(Flatten(f.Children ?? new List<FolderInfo>())));

        [Fact]
        public async Task A_stored_mail_is_found_again_and_a_second_copy_conflicts()
        {
            await SignIn();
            var mails = Service<IMailService>();
            var mail = NewMail("Hearing date");

            var documentId = await mails.StoreMailMessage(mail, _token);

            Assert.True(documentId > 0);
            // The filed mail is found by its EntryId; an unknown EntryId is reported as not saved.
            Assert.True(await mails.CheckMailAlreadySaved(mail.EntryId, _token));
            Assert.False(await mails.CheckMailAlreadySaved("not-filed", _token));
            var again = NewMail("Hearing date");
            // NewMail gives each mail a new EntryId, so this conflict is not caused by a repeated
            // EntryId.
            await Assert.ThrowsAsync<ConflictException>(() => mails.StoreMailMessage(again, _token));
        }

        private static MailItemInfo NewMail(string subject)
        {
            var file = Path.GetTempFileName();
            // Writes a minimal EML file with From and Subject headers, a blank line and a body,
            // then points the wrapped mail at it, filed to case 1001 and folder 2001.
            File.WriteAllText(file, "From: a@b.it\r\nSubject: " + subject + "\r\n\r\nbody");
            var mail = new MailItemInfo { EntryId = Guid.NewGuid().ToString("N"), Subject = subject, MailFormat = MailFormat.EML, CaseID = 1001, MailItemWrappedInfo = new ViewModels.TestMail(subject) };
            mail.MailItemWrappedInfo.SetPath(file);
            mail.AdditionalInfo.FolderDTO = new FolderInfo { ID = 2001 };
            return mail;
        }

        [Fact]
        public async Task Every_option_asked_for_is_answered()
        {
            await SignIn();
            var options = await Service<IOptionService>().GetOptionsValueByKeys(new[] { "KeyCaseFoldersEnabled", "KeyNobodyKnows" }, _token);

            Assert.Equal("true", options["KeyCaseFoldersEnabled"]);
            // A key the server does not know is still present in the answer.
            Assert.True(options.ContainsKey("KeyNobodyKnows"));
        }

        [Fact]
        public async Task Time_is_booked_and_the_case_cap_is_checked()
        {
            await SignIn();
            var timesheet = Service<ITimesheetService>();
            var type = (await timesheet.GetTSActivityTypes(_token)).First(t => t.IsTimeBased);
            var entry = new TimesheetInfo { CaseID = 1005, ActivityTypeID = type.ID, Date = DateTime.Today, Hours = 1, Description = "Call" };

            // Trace: before the save, one hour on case 1005 is within the cap; after one hour is
            // booked, another 1.5 hours on the same case and day exceeds it.
            Assert.False(await timesheet.IsCapExceeded(entry, _token));
            Assert.True(await timesheet.SaveTimesheetActivity(entry, _token));
            Assert.True(await timesheet.IsCapExceeded(new TimesheetInfo { CaseID = 1005, ActivityTypeID = type.ID, Date = DateTime.Today, Hours = 1.5 }, _token));
        }

        [Fact]
        public async Task A_follow_up_is_created_and_listed_for_its_document()
        {
            await SignIn();
            var followUps = Service<IFollowUpService>();
            var action = (await followUps.GetActions(_token)).First();

            Assert.True(await followUps.SetFollowData(new FollowUpData { DocumentID = 5001, ActionID = action.ID, Note = "Reply by Friday" }, _token));
            Assert.Contains(await followUps.GetDocumentFollowUps(5001, _token), f => f.ActionID == action.ID && f.Note == "Reply by Friday");
        }

        [Fact]
        public async Task A_template_asks_its_questions_then_completes()
        {
            await SignIn();
            var patterns = Service<IMailPatternService>();

            var wizard = await patterns.CompileDocument(4, 1001, false, _token);
            // Template 4 may finish at once or need one more round with the result it returned;
            // either way it must end succeeded.
            if (!wizard.Succeded)
            {
                wizard = await patterns.CompileDocument(wizard, _token);
            }
            Assert.True(wizard.Succeded);

            var questions = await patterns.CompileDocument(1, 1001, false, _token);
            Assert.False(questions.Succeded);
            Assert.NotEmpty(questions.TemplateInfoRequests);
            foreach (var request in questions.TemplateInfoRequests)
                request.Answer = request.InputType == InputType.Amount ? "120" : request.Choices?.FirstOrDefault() ?? "next week";
            var done = await patterns.CompileDocument(questions, _token);
            Assert.True(done.Succeded);
            Assert.Contains("120", done.Body);
        }

        [Fact]
        public async Task Server_errors_map_to_the_add_in_exceptions()
        {
            await SignIn();
            await Assert.ThrowsAsync<WKResponseException>(() => Service<ICasesService>().GetCase(999999, _token));

            // After LogOff the case cache is invalidated so the next call reaches the server,
            // which refuses it with AuthException.
            await Service<ILoginService>().LogOff(_token);
            (Service<ICasesService>() as ICacheAbleService).Invalidate();
            await Assert.ThrowsAsync<AuthException>(() => Service<ICasesService>().GetCases(_token));
        }
    }
}
