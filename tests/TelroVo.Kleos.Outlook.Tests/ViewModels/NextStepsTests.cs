/*
 * Drives the menu of a filed mail to each follow-on page, fills the page as a user would, saves,
 * and checks both the banner on the menu it returns to and the records then held by the fixture's
 * store. Filed seeds a mail document directly in the store and records its id, Menu signs in and
 * navigates to the menu, and BackOnTheMenu waits for the fresh menu instance. The store is shared
 * with the other classes of the server collection, so each access locks it, and Dispose removes
 * every record hanging off the documents this instance seeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using StandInServer;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastructures.Services;
using TelroVo.Kleos.Outlook.ViewModel;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using Unity;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    /// <summary>
    /// What the menu of a filed mail leads to: booking, appointment, task, follow-up and the
    /// next-steps wizard, each back on the menu with its banner.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class NextStepsTests : IDisposable
    {
        private static readonly CaseInfo Ferrari = new CaseInfo { ID = 1001, Name = "Ferrari v. Costruzioni Alfa", Reference = "2023/0012", CapOnHours = 120, CapOnFees = 25000 };
        /// <summary>
        /// The CapOnHours of 2 is small enough that the 3-hour booking in the cap test exceeds it,
        /// while the first case's caps leave room for the ordinary bookings.
        /// </summary>
        private static readonly CaseInfo Gamma = new CaseInfo { ID = 1005, Name = "Gamma Software - trademark", Reference = "2024/0058", CapOnHours = 2, CapOnFees = 500 };

        /// <summary>
        /// The collection's server fixture, shared with the other test classes that use it.
        /// </summary>
        private readonly ServerFixture _fixture;
        /// <summary>
        /// Ids of the documents that Filed seeds in this instance. Dispose uses them to remove the
        /// documents and everything booked against them.
        /// </summary>
        private readonly List<int> _documents = new List<int>();

        public NextStepsTests(ServerFixture fixture)
        {
            // xUnit builds a new instance per test, so this resets the shared fixture before each
            // one: no session left from an earlier test, and KfoVersion set to the value these
            // tests expect.
            _fixture = fixture;
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        private Store Data => _fixture.Server.Data;

        /// <summary>
        /// A mail filed in the case: a document on the server, and the case in AdditionalInfo as
        /// filing leaves it.
        /// </summary>
        private MailItemInfo Filed(CaseInfo filedIn)
        {
            int id;
            lock (Data)
            {
                // The id is taken and the record added under one lock, so concurrent access to the
                // store sees them together.
                id = Data.NextId("document", 5001);
                // The record looks like a stored mail (IsMail, a msg name, empty content). The
                // assertions find bookings on it only through DocumentID.
                Data.Documents.Add(new DocumentRecord { ID = id, CaseID = filedIn.ID, Name = "Test.msg", Extension = "msg", Content = new byte[0], IsMail = true, LastModified = DateTime.Now, StoredBy = "marco" });
            }
            // The id is recorded before returning, so Dispose still cleans up if the test then
            // fails.
            _documents.Add(id);
            var mail = TestMail.Received(documentId: id);
            // The pages reached from the menu book on this case, which is why the assertions
            // expect CaseID 1001 for mails filed in the first case.
            mail.AdditionalInfo.CaseDTO = filedIn;
            return mail;
        }

        /// <summary>
        /// The menu of the filed mail (or mails) with marco signed in, loaded.
        /// </summary>
        private async Task<(AddIn AddIn, MenuViewModel Menu)> Menu(MailItemInfo mail, MailItemInfo[] several = null, bool nextSteps = false)
        {
            // A new AddIn per call boots the application and its container afresh, so no page or
            // session carries over from another test.
            var addIn = new AddIn();
            await addIn.SignIn();
            // With views hosted, each page the shell shows is loaded and the page it leaves is
            // unloaded, as with real views.
            addIn.HostViews();
            // The menu may open the wizard before Navigate returns: it is taken as shown.
            var shown = addIn.ShownPages();
            addIn.Navigation.For<IMenuViewModel>()
                 .WithParam(x => x.MailItem, mail)
                 .WithParam(x => x.MultipleMailItemSelected, several)
                 .WithParam(x => x.IsAutomaticallyNextStep, nextSteps)
                 .Navigate();
            // Waits out the shell's busy state, so the menu's loading has finished before the test
            // acts on it.
            await AddIn.Until(() => !addIn.Shell.IsBusy);
            // shown[0] is the first page shown after subscribing, the menu itself, even when the
            // wizard has already replaced it as Content. The lock is the one the handler takes
            // when adding.
            lock (shown)
                return (addIn, Assert.IsType<MenuViewModel>(shown[0]));
        }

        private static async Task<MenuViewModel> BackOnTheMenu(AddIn addIn, MenuViewModel left)
        {
            // Returning creates a new menu, so comparing by reference keeps the old one from
            // counting as the arrival.
            await AddIn.Until(() => addIn.Shell.Content is MenuViewModel shown && shown != left);
            return (MenuViewModel)addIn.Shell.Content;
        }

        [Fact]
        public async Task An_activity_is_booked_on_the_case_of_the_mail()
        {
            var mail = Filed(Ferrari);
            var (addIn, menu) = await Menu(mail);

            ((ICommand)menu.BookActivityCommand).Execute(null);
            // The command switches Content synchronously, so the page is checked without waiting.
            var page = Assert.IsType<BookActivityViewModel>(addIn.Shell.Content);
            // The default owner is selected after the owners are listed.
            await AddIn.Until(() => page.SelectedOwner != null);
            Assert.Equal("Test", page.Description);
            Assert.Equal("Marco Bianchi", page.SelectedOwner.Name);
            ICommand save = page.SaveCommand;
            // Save starts disabled and is enabled only once the type, hours and description below
            // are set.
            Assert.False(save.CanExecute(null));

            page.SelectedActivityType = page.ActivityTypes.Single(t => t.Name == "Email");
            page.Hours = 0.5;
            page.Description = "Read the expert's report";
            Assert.True(save.CanExecute(null));
            save.Execute(null);

            var back = await BackOnTheMenu(addIn, menu);
            // The banner flag can be set after the menu appears, so it is awaited on its own.
            await AddIn.Until(() => back.IsEntityCreated);
            Assert.Equal("Activity booked", back.EntityTitleMessage);
            lock (Data)
            {
                var booked = Assert.Single(Data.Timesheets, t => t.DocumentID == mail.DocumentId);
                // One tuple compares every stored field in a single assertion, so a failure shows
                // them all together.
                Assert.Equal((1001, 3, 2, 0.5, 60.0, "Read the expert's report"),
                             (booked.CaseID, booked.ActivityTypeID, booked.OwnerID, booked.Hours, booked.Amount, booked.Description));
            }
        }

        [Fact]
        public async Task A_booking_over_the_cap_of_the_case_is_warned_before_it_is_saved()
        {
            var mail = Filed(Gamma);
            var (addIn, menu) = await Menu(mail);
            ((ICommand)menu.BookActivityCommand).Execute(null);
            var page = Assert.IsType<BookActivityViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => page.SelectedOwner != null);

            page.SelectedActivityType = page.ActivityTypes.Single(t => t.Name == "Meeting");
            // 3 hours against a CapOnHours of 2: the first save only raises the warning, keeps the
            // page shown and stores nothing.
            page.Hours = 3;
            ICommand save = page.SaveCommand;
            save.Execute(null);
            // The cap check completes asynchronously, so the test waits for the flag before
            // asserting that nothing was stored.
            await AddIn.Until(() => page.IsCapExceeded);

            Assert.Contains("cap", page.CapExceededMessage);
            Assert.Same(page, addIn.Shell.Content);
            lock (Data)
                Assert.DoesNotContain(Data.Timesheets, t => t.DocumentID == mail.DocumentId);

            // Saving again books it anyway.
            save.Execute(null);
            // A second save on the same page goes through despite the warning and returns to a new
            // menu.
            var back = await BackOnTheMenu(addIn, menu);
            await AddIn.Until(() => back.IsEntityCreated);
            lock (Data)
                Assert.Equal(3, Assert.Single(Data.Timesheets, t => t.DocumentID == mail.DocumentId).Hours);
        }

        [Fact]
        public async Task An_appointment_is_created_on_the_case()
        {
            var mail = Filed(Ferrari);
            var (addIn, menu) = await Menu(mail);

            ((ICommand)menu.AddAppointmentCommand).Execute(null);
            var page = Assert.IsType<AppointmentViewModel>(addIn.Shell.Content);
            // OfficeMembers being set marks the end of the page's loading, so the defaults are
            // checked only after it.
            await AddIn.Until(() => page.OfficeMembers != null);
            Assert.Equal("Hearing", page.SelectedAppointmentType.Name);
            Assert.Equal("Test", page.Subject);

            page.SelectedAppointmentType = page.AppointmentTypes.Single(t => t.Name == "Meeting");
            page.SelectedOwner = page.OfficeMembers.Single(m => m.Name == "Anna Rossi");
            page.Location = "Via Roma 1, Milano";
            page.StartDate = new DateTime(2031, 3, 5, 10, 0, 0);
            // Setting StartDate to 10:00 moves EndDate to 11:00, one hour later, and that end is
            // what the server then stores.
            Assert.Equal(new DateTime(2031, 3, 5, 11, 0, 0), page.EndDate);
            ((ICommand)page.SaveCommand).Execute(null);

            var back = await BackOnTheMenu(addIn, menu);
            await AddIn.Until(() => back.IsEntityCreated);
            Assert.Equal("Appointment added", back.EntityTitleMessage);
            lock (Data)
            {
                var created = Assert.Single(Data.Appointments, a => a.DocumentID == mail.DocumentId);
                Assert.Equal((1001, 2, 1, "Test", "Via Roma 1, Milano", new DateTime(2031, 3, 5, 10, 0, 0), new DateTime(2031, 3, 5, 11, 0, 0)),
                             (created.CaseID, created.AppointmentTypeID, created.OwnerID, created.Subject, created.Location, created.StartDate, created.EndDate));
            }
        }

        [Fact]
        public async Task A_task_is_created_for_each_of_several_mails()
        {
            var first = Filed(Ferrari);
            var second = Filed(Ferrari);
            // With both mails as the selection, one task form produces a task for each mail.
            var (addIn, menu) = await Menu(first, new[] { first, second });

            ((ICommand)menu.NewTaskCommand).Execute(null);
            var page = Assert.IsType<TaskViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => page.SelectedOwner != null);
            Assert.Equal(("Draft document", "Open", "Marco Bianchi"), (page.SelectedTaskType.Name, page.SelectedTaskState.Name, page.SelectedOwner.Name));

            page.SelectedTaskType = page.TaskTypes.Single(t => t.Name == "Review");
            page.Subject = "Answer the counterparty";
            page.DueDate = new DateTime(2031, 3, 5);
            ((ICommand)page.SaveCommand).Execute(null);

            var back = await BackOnTheMenu(addIn, menu);
            // The summary is filled entry by entry after MultipleEntity is set: the task's is the last.
            await AddIn.Until(() => back.MultipleEntity && back.EntityTask != null);
            Assert.True(back.IsEntityCreatedTask);
            Assert.Equal("Task added", back.EntityTask);
            // A multiple selection reports through IsEntityCreatedTask and EntityTask, not the
            // single-entity IsEntityCreated banner.
            Assert.False(back.IsEntityCreated);
            lock (Data)
            {
                var created = Data.Tasks.Where(t => t.DocumentID == first.DocumentId || t.DocumentID == second.DocumentId).ToList();
                // Exactly two tasks, one per selected mail, each carrying the same form values.
                Assert.Equal(2, created.Count);
                Assert.All(created, t => Assert.Equal((1001, 3, 1, 2, "Answer the counterparty", (DateTime?)new DateTime(2031, 3, 5)),
                                                      (t.CaseID, t.TaskTypeID, t.TaskStateID, t.OwnerID, t.Subject, t.DueDate)));
            }
        }

        [Fact]
        public async Task A_follow_up_is_added_to_the_filed_mail_and_the_menu_then_offers_no_other()
        {
            var mail = Filed(Ferrari);
            var (addIn, menu) = await Menu(mail);
            // A freshly filed mail has no follow-up yet, so the menu offers one. After saving, the
            // returned menu no longer does.
            Assert.True(menu.EnableFollowUpHasFollowUps);

            ((ICommand)menu.AddFollowUpCommand).Execute(null);
            var page = Assert.IsType<FollowUpViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => page.SelectedOwner != null);
            ICommand save = page.SaveCommand;
            // Save starts disabled and is executed only after the action, due date and note are
            // set.
            Assert.False(save.CanExecute(null));

            page.SelectedAction = page.Actions.Single(a => a.Name == "Reply");
            page.DueDate = new DateTime(2031, 3, 5);
            page.Note = "Answer by Friday";
            save.Execute(null);

            var back = await BackOnTheMenu(addIn, menu);
            await AddIn.Until(() => back.IsEntityCreated);
            Assert.Equal("Follow-up created", back.EntityTitleMessage);
            Assert.False(back.EnableFollowUpHasFollowUps);
            lock (Data)
            {
                var created = Assert.Single(Data.FollowUps, f => f.DocumentID == mail.DocumentId);
                Assert.Equal((1, 2, (DateTime?)new DateTime(2031, 3, 5), "Answer by Friday"), (created.ActionID, created.OwnerID, created.DueDate, created.Note));
            }

            // What the menu asks when it opens on the mail again.
            var followUps = await addIn.Container.Resolve<IFollowUpService>().GetDocumentFollowUps(mail.DocumentId, CancellationToken.None);
            // The server returns the saved follow-up under the chosen action's name.
            Assert.Equal("Reply", Assert.Single(followUps).ActionName);
        }

        [Fact]
        public async Task The_wizard_walks_through_the_next_steps_and_the_menu_sums_them_up()
        {
            var mail = Filed(Ferrari);
            // nextSteps sets IsAutomaticallyNextStep, which opens the wizard at once. Menu still
            // returns the menu seen first.
            var (addIn, menu) = await Menu(mail, nextSteps: true);
            var wizard = Assert.IsType<WizardNextStepsViewModel>(addIn.Shell.Content);

            // The wizard starts with booking. Each save or cancel moves CurrentStep on, so each
            // step is awaited by its type.
            var booking = Assert.IsType<BookActivityViewModel>(wizard.CurrentStep);
            await AddIn.Until(() => booking.SelectedOwner != null);
            booking.SelectedActivityType = booking.ActivityTypes.Single(t => t.Name == "Email");
            booking.Hours = 0.25;
            ((ICommand)booking.SaveCommand).Execute(null);

            await AddIn.Until(() => wizard.CurrentStep is AppointmentViewModel);
            var appointment = (AppointmentViewModel)wizard.CurrentStep;
            await AddIn.Until(() => appointment.OfficeMembers != null);
            ((ICommand)appointment.CancelCommand).Execute(null);

            // Cancelling the appointment step still advances to the task step, without creating an
            // appointment.
            await AddIn.Until(() => wizard.CurrentStep is TaskViewModel);
            var task = (TaskViewModel)wizard.CurrentStep;
            await AddIn.Until(() => task.SelectedOwner != null);
            ((ICommand)task.SaveCommand).Execute(null);

            // After the last step the wizard returns to a new menu instance.
            var back = await BackOnTheMenu(addIn, menu);
            await AddIn.Until(() => back.MultipleEntity && back.EntityTask != null);
            // The flags record which steps created something: the booking and the task did, the
            // cancelled appointment did not.
            Assert.Equal((true, false, true), (back.IsEntityCreatedActivity, back.IsEntityCreatedAppointment, back.IsEntityCreatedTask));
            lock (Data)
            {
                // Only the steps that were saved left records: one timesheet, no appointment, one
                // task.
                Assert.Single(Data.Timesheets, t => t.DocumentID == mail.DocumentId);
                Assert.DoesNotContain(Data.Appointments, a => a.DocumentID == mail.DocumentId);
                Assert.Single(Data.Tasks, t => t.DocumentID == mail.DocumentId);
            }
        }

        /// <summary>
        /// The server is left as seeded: the caps count every booking on a case.
        /// </summary>
        public void Dispose()
        {
            // Removes the seeded documents and every timesheet, appointment, task and follow-up
            // pointing at them, leaving the store's other records for later tests.
            lock (Data)
            {
                Data.Documents.RemoveAll(d => _documents.Contains(d.ID));
                Data.Timesheets.RemoveAll(t => _documents.Contains(t.DocumentID));
                Data.Appointments.RemoveAll(a => _documents.Contains(a.DocumentID));
                Data.Tasks.RemoveAll(t => _documents.Contains(t.DocumentID));
                Data.FollowUps.RemoveAll(f => _documents.Contains(f.DocumentID));
            }
        }
    }
}
