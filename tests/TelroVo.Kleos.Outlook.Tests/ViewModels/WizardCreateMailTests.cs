using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelroVo.Kleos.Outlook.ViewModel;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.ViewModels
{
    [Collection(ServerCollection.Name)]
    public class WizardCreateMailTests
    {
        private readonly ServerFixture _fixture;

        public WizardCreateMailTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _fixture.SignOut();
            _fixture.Server.KfoVersion = "1.0.0.0";
        }

        [Fact]
        public async Task A_new_mail_gets_the_mail_the_wizard_builds_from_a_template_found_on_the_template_page()
        {
            // The templates marco used last, as the server keeps them.
            var data = _fixture.Server.Data;
            lock (data)
                data.RecentTemplates["marco"] = new List<int> { 2, 4 };
            var mail = TestMail.Composed("Reminder");
            var outlook = (TestMail)mail.MailItemWrappedInfo;
            var addIn = new AddIn(mail);
            await addIn.SignIn();
            addIn.HostViews();

            // The start page sends the new mail to the case search, the case picked to the new-mail page.
            addIn.Shell.NavigateToStart();
            await AddIn.Until(() => addIn.Shell.Content is SearchCasesViewModel search && search.Cases != null);
            var cases = (SearchCasesViewModel)addIn.Shell.Content;
            cases.SelectedCase = cases.Cases.Single(c => c.ID == 1001);
            await AddIn.Until(() => addIn.Shell.Content is NewMailViewModel);
            var newMail = (NewMailViewModel)addIn.Shell.Content;

            ((ICommand)newMail.TemplateCommand).Execute(null);
            var templates = Assert.IsType<MailPatternViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => templates.Templates != null);
            Assert.Equal("Select a template", templates.Header);
            Assert.Equal(new[] { "Hearing notice", "Acknowledgement" }, templates.Templates.Select(t => t.Name));
            // The view types on its UI thread; the search runs once typing pauses.
            AddIn.UiThread()(() => templates.SearchKey = "reminder");
            await AddIn.Until(() => templates.Templates.Any(t => t.Name == "Payment reminder"));
            templates.SelectedTemplate = Assert.Single(templates.Templates);

            var wizard = Assert.IsType<WizardCreateMailViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => wizard.RequestsInfoViewModel != null);
            Assert.Equal(new[] { "Addressee", "Amount due", "Term" }, wizard.RequestsInfoViewModel.Select(q => q.Question));
            wizard.RequestsInfoViewModel[0].Answer = "Mr Ferrari";
            wizard.RequestsInfoViewModel[2].Answer = "30 days";
            ((ICommand)wizard.OkCommand).Execute(null);
            // The question left empty is asked again.
            await AddIn.Until(() => wizard.RequestsInfoViewModel.Count == 1);
            Assert.Equal("Amount due", wizard.RequestsInfoViewModel[0].Question);
            wizard.RequestsInfoViewModel[0].Answer = "1250.50";
            ((ICommand)wizard.OkCommand).Execute(null);

            // Back on the new-mail page, the mail being written holds the mail built.
            // The body is written before the recipients.
            await AddIn.Until(() => outlook.Body.Contains("1250.50") && outlook.Recipients.Count > 0);
            Assert.Same(newMail, addIn.Shell.Content);
            Assert.Contains("Dear Mr Ferrari", outlook.Body);
            Assert.Contains("within 30 days", outlook.Body);
            Assert.Equal(new[] { "paolo.ferrari@example.com" }, outlook.Recipients.Select(r => r.Email));
        }
    }
}
