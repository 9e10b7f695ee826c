using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using StandInServer;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Events;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using Unity;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>Filing a selected mail (FiledViewModel) and sending and filing a new one (NewMailViewModel).</summary>
    [Collection(ServerCollection.Name)]
    public class FilingTests
    {
        private readonly ServerFixture _fixture;
        private readonly string _stamp = Guid.NewGuid().ToString("N").Substring(0, 8);

        public FilingTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        [Fact]
        public async Task A_selected_mail_is_filed_with_its_attachment_in_the_folder_picked()
        {
            var mail = TestMail.Received(subject: "Site inspection " + _stamp);
            mail.From = new RecipientInfo { Name = "Paolo Ferrari", Email = "paolo.ferrari@example.com" };
            mail.Attachments = new List<AttachmentsInfo> { new AttachmentsInfo { Name = "photos " + _stamp + ".txt", Index = 1 } };
            var addIn = await SignedIn(mail);

            var shown = addIn.ShownPages();
            addIn.Shell.NavigateToStart();
            FiledViewModel filed;
            lock (shown)
                filed = Assert.Single(shown.OfType<FiledViewModel>());
            Assert.Equal("Paolo Ferrari", filed.Sender);
            Assert.Equal(mail.Subject, filed.Subject);

            // Not filed yet: the case search, then the folder tree of the case with its default folder marked.
            await PickCase(addIn, 1001);
            var folders = await FolderPage(addIn);
            Assert.Equal(1001, folders.CaseVM.ID);
            Assert.Equal(Folder(1001, "Correspondence").ID, Assert.Single(Tree(folders), f => f.IsDefault).ID);
            var incoming = Folder(1001, "Incoming");
            PickFolder(folders, incoming.ID);

            var menu = await Shown<MenuViewModel>(addIn);
            Assert.Equal(incoming.ID, menu.CaseVM.FolderID);
            var stored = Assert.Single(Stored(mail));
            Assert.Equal(mail.DocumentId, stored.ID);
            Assert.Equal(incoming.ID, stored.FolderID);
            Assert.Equal(incoming.ID, mail.AdditionalInfo.FolderDTO.ID);
            Assert.Contains(Documents(d => d.FolderID == incoming.ID), d => d.Name == "photos " + _stamp + ".txt");
            Assert.Equal(new[] { "Filed in Kleos" }, ((TestMail)mail.MailItemWrappedInfo).Categories);
        }

        [Fact]
        public async Task A_folder_is_created_on_the_folder_page_and_moved_into_another()
        {
            var addIn = await SignedIn(TestMail.Received(subject: "Expert report " + _stamp));
            addIn.Shell.NavigateToStart();
            await PickCase(addIn, 1002);
            var page = await FolderPage(addIn);
            ICommand create = page.CreateFolderCommand;
            // The case option allows new folders.
            await AddIn.Until(() => create.CanExecute(null));

            // The create button asks the command again only when told to.
            var button = true;
            create.CanExecuteChanged += (sender, e) => button = create.CanExecute(null);
            create.Execute(null);
            var created = page.Folders[0];
            Assert.True(created.IsInEditing);
            Assert.False(button);
            var name = "Expert reports " + _stamp;
            created.Name = name;
            // Another folder selected commits the name typed.
            var invoices = Folder(1002, "Invoices");
            page.SelectedFolder = Tree(page).Single(f => f.ID == invoices.ID);
            await AddIn.Until(() => !created.IsInEditing && button);
            var saved = Folder(1002, name);
            Assert.Equal((created.ID, 0), (saved.ID, saved.ParentID));
            // A search cleared shows the new folder again.
            Search(page, "expert");
            Assert.Contains(created, page.Folders);

            // Dropped on Invoices in the tree: the server shows its new parent, and the tree shows it there alone.
            ((ICommand)page.DroppingFolderCommand).Execute(new Drop(created, Tree(page).Single(f => f.ID == invoices.ID)));
            await AddIn.Until(() => Folder(1002, name).ParentID == invoices.ID);
            Search(page, "expert");
            Assert.Equal(new int?[] { invoices.ID }, Tree(page).Where(f => f.Name == name).Select(f => (f.Parent as FolderViewModel)?.ID));

            // The page loaded again, as its view loads it, shows each folder once.
            await page.OnUnloaded();
            await page.OnLoaded();
            Search(page, "expert");
            var ids = Tree(page).Select(f => f.ID).ToList();
            Assert.Equal(ids.Distinct(), ids);
            lock (_fixture.Server.Data)
                _fixture.Server.Data.Folders.Remove(saved);
        }

        [Fact]
        public async Task A_mail_already_filed_is_not_stored_again_unless_filed_again()
        {
            var mail = TestMail.Received(subject: "Hearing adjourned " + _stamp);
            var addIn = await SignedIn(mail);
            addIn.Shell.NavigateToStart();
            await PickCase(addIn, 1003);
            PickFolder(await FolderPage(addIn), Folder(1003, "Incoming").ID);
            await Shown<MenuViewModel>(addIn);
            await AddIn.Until(() => !addIn.Shell.IsBusy);

            // Selected again: the page shows the mail and stores nothing.
            addIn.Shell.NavigateToStart();
            var filed = Assert.IsType<FiledViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => !addIn.Shell.IsBusy);
            Assert.Same(filed, addIn.Shell.Content);
            Assert.Single(Stored(mail));

            // The page shows the activity booked while it is loaded.
            await filed.OnLoaded();
            var booked = new DateTime(2025, 3, 5, 14, 7, 9);
            addIn.Container.Resolve<IMessageBroker>().Publish<ActivityBookedEvent, ActivityBookedEventArgs>(new ActivityBookedEventArgs { CreationTime = booked });
            Assert.Equal(booked, filed.ActivityDateBooked);
            Assert.Equal("Activity booked", filed.ActivityDescriptionBooked);
            await filed.OnUnloaded();

            // Filed again, as the menu's way back does: the case search with FileAgain.
            addIn.Navigation.For<ISearchCasesViewModel>()
                 .WithParam(x => x.MailItem, mail)
                 .WithParam(x => x.FileAgain, true)
                 .Navigate(NavigationMode.New);
            await PickCase(addIn, 1004);
            PickFolder(await FolderPage(addIn), Folder(1004, "Incoming").ID);
            await Shown<MenuViewModel>(addIn);

            Assert.Equal(new[] { 1003, 1004 }, Stored(mail).Select(d => d.CaseID).OrderBy(id => id));
        }

        [Fact]
        public async Task Several_mails_are_filed_at_once()
        {
            var mails = Enumerable.Range(1, 3).Select(i => TestMail.Received(subject: "Invoice " + i + " " + _stamp)).ToArray();
            var addIn = await SignedIn(mails[0]);

            // The case search of a multiple selection goes on to the filing page with the case.
            addIn.Navigation.For<ISearchCasesViewModel>()
                 .WithParam(x => x.MailItem, mails[0])
                 .WithParam(x => x.MultipleMailItemSelected, mails)
                 .Navigate(NavigationMode.ClearHistory);
            await PickCase(addIn, 1002);
            var invoices = Folder(1002, "Invoices");
            PickFolder(await FolderPage(addIn), invoices.ID);

            var menu = await Shown<MenuViewModel>(addIn);
            Assert.Same(mails, menu.MultipleMailItemSelected);
            foreach (var mail in mails)
                Assert.Equal(invoices.ID, Assert.Single(Stored(mail)).FolderID);
        }

        [Fact]
        public async Task A_new_mail_gets_a_party_and_a_case_document_and_is_filed_when_its_sent_copy_arrives()
        {
            var mail = TestMail.Composed("Engagement " + _stamp);
            var outlook = (TestMail)mail.MailItemWrappedInfo;
            var (addIn, page) = await NewMail(mail, 1001);

            Assert.Equal(new[] { "Avv. Sara Conti", "Costruzioni Alfa S.r.l.", "Ing. Franco Moretti", "Paolo Ferrari" }, page.Recipients.Select(r => r.Name).OrderBy(n => n));
            ((ICommand)page.AddRecipientCommand).Execute(page.Recipients.Single(r => r.Name == "Paolo Ferrari").Emails.Single());
            // A party of another case, through the party search.
            page.SearchKey = "elena";
            ((ICommand)page.SearchRecipientsCommand).Execute(null);
            await AddIn.Until(() => page.Recipients.Any(r => r.Name == "Elena Galli"));
            ((ICommand)page.AddRecipientCommand).Execute(page.Recipients.Single(r => r.Name == "Elena Galli").Emails.Single());
            Assert.Equal(new[] { "paolo.ferrari@example.com", "elena.galli@example.com" }, outlook.Recipients.Select(r => r.Email));

            var letter = page.Attachments.Single(a => a.Attachments.ID == 5001);
            ((ICommand)page.AttachCommand).Execute(letter);
            await AddIn.Until(() => letter.OkDownload || letter.ShowError);
            Assert.True(letter.OkDownload);
            Assert.Equal(new[] { "Engagement letter.txt" }, outlook.Attached);

            page.Description = "Please find our engagement letter.";
            page.ShowAdditionalSteps = true;
            ((ICommand)page.SendAndFileCommand).Execute(null);
            Assert.True(outlook.Sent);
            Assert.Empty(Stored(mail));

            Assert.True(await outlook.Arrive());
            var stored = Assert.Single(Stored(mail));
            Assert.Equal(1001, stored.CaseID);
            Assert.Equal(mail.DocumentId, stored.ID);
            // The description above the body (the signature) of the copy stored.
            Assert.Contains("Please find our engagement letter.\nRegards", Encoding.UTF8.GetString(stored.Content));
            Assert.True(mail.AdditionalInfo.ShowAdditionalSteps);
            Assert.Equal(new[] { "Filed in Kleos" }, outlook.Categories);

            // The detached window that the add-in then opens (ShowDetachedWindow) starts on the mail handed on:
            // the menu of its case, which starts its next steps.
            var detached = (ShellViewModel)addIn.Application.GetAndTrackShellViewModel(CultureInfo.GetCultureInfo("en-GB"), addIn.Settings, null, true, mail, true);
            // The wizard is shown before it shows its first step.
            await AddIn.Until(() => detached.Content is WizardNextStepsViewModel shown && shown.CurrentStep != null);
            var wizard = (WizardNextStepsViewModel)detached.Content;
            Assert.Same(mail, wizard.MailItem);
            Assert.Equal(1001, Assert.IsType<BookActivityViewModel>(wizard.CurrentStep).CaseID);
        }

        [Fact]
        public async Task A_new_mail_is_filed_as_a_draft()
        {
            var mail = TestMail.Composed("Draft opinion " + _stamp);
            var outlook = (TestMail)mail.MailItemWrappedInfo;
            var (addIn, page) = await NewMail(mail, 1002);

            page.Description = "First draft.";
            ((ICommand)page.FileAsDraftCommand).Execute(null);

            var menu = await Shown<MenuViewModel>(addIn);
            Assert.Equal(1002, menu.CaseVM.ID);
            Assert.False(outlook.Sent);
            var stored = Assert.Single(Stored(mail));
            Assert.Equal(1002, stored.CaseID);
            Assert.Equal(mail.DocumentId, stored.ID);
            Assert.Equal(new[] { "Filed in Kleos" }, outlook.Categories);

            // Giulia, in a new session, has no grant to file: the server's refusal shows, and she stays signed in.
            _fixture.SignOut();
            var refused = TestMail.Composed("Draft reply " + _stamp);
            (addIn, page) = await NewMail(refused, 1002, "giulia");
            ((ICommand)page.FileAsDraftCommand).Execute(null);
            await AddIn.Until(() => addIn.Shell.IsOnError);
            Assert.Equal("The user has no 'document/new' grant", addIn.Shell.ErrorMessage);
            Assert.True(addIn.Shell.IsLogged);
            Assert.Same(page, addIn.Shell.Content);
            Assert.Empty(Stored(refused));
        }

        /// <summary>Signed in with the mail given to the shell.</summary>
        private static async Task<AddIn> SignedIn(MailItemInfo mail, string user = "marco")
        {
            var addIn = new AddIn(mail);
            await addIn.SignIn(user, user + "123");
            return addIn;
        }

        /// <summary>The shell's start page sends the new mail to the case search, and the case picked to the new-mail page.</summary>
        private static async Task<(AddIn, NewMailViewModel)> NewMail(MailItemInfo mail, int caseId, string user = "marco")
        {
            var addIn = await SignedIn(mail, user);
            addIn.Shell.NavigateToStart();
            await PickCase(addIn, caseId);
            var page = await Shown<NewMailViewModel>(addIn);
            await AddIn.Until(() => page.Recipients != null && page.Attachments != null);
            return (addIn, page);
        }

        private static async Task PickCase(AddIn addIn, int caseId)
        {
            var search = await Shown<SearchCasesViewModel>(addIn);
            // The filing page that opened the search takes the case once it has cleared its busy panel.
            await AddIn.Until(() => search.Cases != null && !addIn.Shell.IsBusy);
            search.SelectedCase = search.Cases.Single(c => c.ID == caseId);
        }

        /// <summary>The folder page the filing page opens, loaded as its view loads it: the case's folder tree from the server.</summary>
        private static async Task<SearchFoldersViewModel> FolderPage(AddIn addIn)
        {
            var page = await Shown<SearchFoldersViewModel>(addIn);
            // A filing page that opened it while loading takes the folder once it has cleared its busy panel.
            await AddIn.Until(() => !addIn.Shell.IsBusy);
            await page.OnLoaded();
            return page;
        }

        /// <summary>The key typed in the folder search, then cleared.</summary>
        private static void Search(SearchFoldersViewModel page, string key)
        {
            page.SearchKey = key;
            page.SearchKey = "";
        }

        private static List<FolderViewModel> Tree(SearchFoldersViewModel page) =>
            page.Folders.SelectMany(f => f.ToFlattenedStructure(null)).Cast<FolderViewModel>().ToList();

        /// <summary>The folder selected in the tree, then the page's command that files into it.</summary>
        private static void PickFolder(SearchFoldersViewModel page, int folderId)
        {
            ICommand navigate = page.NavigateToFilingCommand;
            var button = false;
            navigate.CanExecuteChanged += (sender, e) => button = navigate.CanExecute(null);
            page.SelectedFolder = Tree(page).Single(f => f.ID == folderId);
            // The button bound to the command is enabled by the selection.
            Assert.True(button);
            navigate.Execute(null);
        }

        private static async Task<T> Shown<T>(AddIn addIn)
        {
            await AddIn.Until(() => addIn.Shell.Content is T);
            return (T)(object)addIn.Shell.Content;
        }

        private FolderRecord Folder(int caseId, string name)
        {
            lock (_fixture.Server.Data)
                return _fixture.Server.Data.Folders.Single(f => f.CaseID == caseId && f.Name == name);
        }

        private List<DocumentRecord> Documents(Func<DocumentRecord, bool> which)
        {
            lock (_fixture.Server.Data)
                return _fixture.Server.Data.Documents.Where(which).ToList();
        }

        /// <summary>The documents the server keeps for the mail.</summary>
        private List<DocumentRecord> Stored(MailItemInfo mail) => Documents(d => d.IsMail && d.MailIds.Contains(mail.EntryId));

        /// <summary>What the view's folder tree hands to DroppingFolderCommand when a folder is dropped on another.</summary>
        private sealed class Drop : IDroppingElement
        {
            public Drop(object source, object target)
            {
                SourceItem = source;
                TargetItem = target;
            }

            public object SourceItem { get; }
            public object TargetItem { get; }
        }
    }
}
