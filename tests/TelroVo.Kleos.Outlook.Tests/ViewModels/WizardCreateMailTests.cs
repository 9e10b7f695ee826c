using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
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
        public async Task The_wizard_answers_the_questions_of_a_template_and_hands_on_the_mail()
        {
            var addIn = new AddIn();
            await addIn.SignIn();
            BuildCompletedEventArgs built = null;
            addIn.Container.Resolve<IMessageBroker>().Subscribe<BuildCompletedEvent, BuildCompletedEventArgs>(e => built = e);

            addIn.Navigation.For<IWizardCreateMailViewModel>()
                 .WithParam(x => x.Template, new TemplateInfo { Id = 1, IsLocal = false })
                 .WithParam(x => x.SelectedId, 1001)
                 .Navigate();
            var wizard = Assert.IsType<WizardCreateMailViewModel>(addIn.Shell.Content);
            await AddIn.Until(() => wizard.RequestsInfoViewModel != null);

            Assert.Equal(new[] { "Addressee", "Amount due", "Term" }, wizard.RequestsInfoViewModel.Select(q => q.Question));
            wizard.RequestsInfoViewModel[0].Answer = "Mr Ferrari";
            wizard.RequestsInfoViewModel[1].Answer = "1250.50";
            wizard.RequestsInfoViewModel[2].Answer = "30 days";
            ((ICommand)wizard.OkCommand).Execute(null);
            await AddIn.Until(() => built != null);

            Assert.True(built.MailItemInfo.Succeded);
            Assert.Contains("Mr Ferrari", built.MailItemInfo.Body);
            Assert.Contains("1250.50", built.MailItemInfo.Body);
            Assert.Contains("30 days", built.MailItemInfo.Body);
        }
    }
}
