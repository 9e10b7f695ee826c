/*
 * Checks which next-step pages the menu of a filed mail opens by itself, depending on the server's
 * options and on the user's grants. NextSteps signs out through the shared fixture, signs a fresh
 * add-in in, navigates to the menu with IsAutomaticallyNextStep set and records every page the
 * shell shows. It then maps each wizard step to its interface by name. The test changes the shared
 * server's options under a lock and sets them back in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    [Collection(ServerCollection.Name)]
    public class MenuTests
    {
        private readonly ServerFixture _fixture;

        public MenuTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        /// <summary>
        /// Opens the menu of a filed mail asking for the next steps; gives the steps the wizard got
        /// (none when it did not open) and the menu.
        /// </summary>
        private async Task<(Type[] Steps, MenuViewModel Menu)> NextSteps(string user)
        {
            _fixture.SignOut();
            var addIn = new AddIn();
            await addIn.SignIn(user, user + "123");
            var filed = new CaseInfo { ID = 1001, Name = "Ferrari v. Costruzioni Alfa", Reference = "2023/0012", CapOnFees = 25000, CapOnHours = 120 };
            var caseVM = new CaseViewModel(null, filed, null, false, addIn.Container.Resolve<ILocalizationService>(), addIn.Container.Resolve<IMessageBroker>());

            // The menu may open the wizard before Navigate returns: the pages are taken as shown.
            var shown = addIn.ShownPages();
            addIn.Navigation.For<IMenuViewModel>()
                 .WithParam(x => x.MailItem, TestMail.Received(documentId: 5001))
                 .WithParam(x => x.CaseVM, caseVM)
                 .WithParam(x => x.IsAutomaticallyNextStep, true)
                 .Navigate();
            // The menu clears the busy panel once it has opened the wizard, or decided not to.
            await AddIn.Until(() => !addIn.Shell.IsBusy);
            MenuViewModel menu;
            IWizardNextStepsViewModel wizard;
            lock (shown)
            {
                // The first Content change after subscribing is the menu itself. The wizard, if
                // any, follows it in the list.
                menu = Assert.IsType<MenuViewModel>(shown[0]);
                // SingleOrDefault gives null when the wizard never opened. It throws if the wizard
                // was shown twice.
                wizard = shown.OfType<IWizardNextStepsViewModel>().SingleOrDefault();
            }

            var steps = wizard?.ViewModels ?? new List<IViewModel>();
            // Each step's concrete type is turned into the interface named "I" plus the type name,
            // so BookActivityViewModel becomes IBookActivityViewModel. A step with no such
            // interface yields null, and the test's Equal then fails.
            return (steps.Select(s => s.GetType().GetInterface("I" + s.GetType().Name)).ToArray(), menu);
        }

        [Fact]
        public async Task The_next_steps_follow_the_options_and_the_permissions()
        {
            var (steps, menu) = await NextSteps("marco");
            Assert.Equal(new[] { typeof(IBookActivityViewModel), typeof(IAppointmentViewModel), typeof(ITaskViewModel) }, steps);
            Assert.True(((ICommand)menu.BookActivityCommand).CanExecute(null));

            // Options is taken outside the lock, but every write to it happens inside, because the
            // server reads the same dictionary from its own threads.
            var options = _fixture.Server.Data.Options;
            lock (_fixture.Server.Data)
            {
                // With no default event for mail import and a closing date for activities enabled,
                // the appointment step drops out and BookActivityCommand is disabled. The date is
                // written as ddMMyyyy, day then month then four-digit year with no separators.
                options["KeyDefaultEventEmailImport"] = "";
                options["KeyEnableClosingDateActivity"] = "True";
                options["KeyDefaultClosingDateActivity"] = DateTime.Today.AddDays(10).ToString("ddMMyyyy");
            }
            try
            {
                (steps, menu) = await NextSteps("marco");
                Assert.Equal(new[] { typeof(IBookActivityViewModel), typeof(ITaskViewModel) }, steps);
                Assert.False(((ICommand)menu.BookActivityCommand).CanExecute(null));
            }
            finally
            {
                lock (_fixture.Server.Data)
                {
                    // The three options are reset even when an assertion fails, since the server
                    // is shared by the test classes in the same collection.
                    options["KeyDefaultEventEmailImport"] = "2";
                    options["KeyEnableClosingDateActivity"] = "False";
                    options["KeyDefaultClosingDateActivity"] = "";
                }
            }

            // Giulia may read cases but create nothing: no step, the menu stays.
            (steps, menu) = await NextSteps("giulia");
            // Only the steps are checked for giulia; the menu returned is not.
            Assert.Empty(steps);
        }
    }
}
