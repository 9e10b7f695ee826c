/*
 * Reads the View assembly's manifest resources with ResourceReader alone, and never loads a WPF
 * type. It checks that only one entry matches the keys ResourcesMerger keeps, the templates
 * dictionary. It then checks that this dictionary's text names each page view model together with
 * its view. It also checks for a wizard question template for every InputType, in both single and
 * multi-selection forms. Both tests search the BAML bytes decoded as UTF-8 text.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.ViewModel;
using Xunit;

namespace TelroVo.Kleos.Outlook.Tests.Views
{
    /// <summary>
    /// The View assembly's BAML as ResourcesMerger reads it; WPF does not run under Mono, so only the
    /// manifest resources are read and no WPF type is loaded.
    /// </summary>
    public class ViewResourcesTests
    {
        /// <summary>
        /// One case for each page view model, with the name of the View class its template shows.
        /// </summary>
        [Theory]
        [InlineData("LoginViewModel", "Login")]
        [InlineData("MenuViewModel", "Menu")]
        [InlineData("SearchCasesViewModel", "SearchCases")]
        [InlineData("WizardCreateMailViewModel", "WizardCreateMail")]
        [InlineData("MailPatternViewModel", "MailPattern")]
        [InlineData("ActivityViewModel", "Activity")]
        [InlineData("AppointmentViewModel", "Appointment")]
        [InlineData("BookActivityViewModel", "BookActivity")]
        [InlineData("TaskViewModel", "Task")]
        [InlineData("FollowUpViewModel", "FollowUp")]
        [InlineData("NewMailViewModel", "NewMail")]
        [InlineData("FiledViewModel", "NewMailFiled")]
        [InlineData("OldVersionViewModel", "OldVersion")]
        [InlineData("CourtesyViewModel", "Courtesy")]
        [InlineData("SelectionCountryViewModel", "SelectionCountry")]
        [InlineData("SearchFoldersViewModel", "SearchFolders")]
        [InlineData("TutorialViewModel", "Tutorial")]
        [InlineData("WizardNextStepsViewModel", "WizardNextSteps")]
        public void The_templates_the_shell_merges_show_each_page_view_model_with_its_view(string viewModel, string view)
        {
            // throwOnError makes the test fail at once if the view model class has been renamed or
            // removed, instead of searching for a null name.
            var viewModelType = typeof(ViewModelBase).Assembly.GetType("TelroVo.Kleos.Outlook.ViewModel." + viewModel, throwOnError: true);
            var templates = MergedBaml();
            // Both the view model's full name and the view's full name must appear in the decoded
            // BAML text.
            Assert.Contains(viewModelType.FullName, templates);
            Assert.Contains("TelroVo.Kleos.Outlook.View." + view, templates);
        }

        [Fact]
        public void The_templates_hold_a_wizard_question_template_for_each_input_type()
        {
            var templates = MergedBaml();
            // Every name of the InputType enum needs a plain template and a multi-selection
            // template.
            foreach (var inputType in Enum.GetNames(typeof(InputType)))
            {
                Assert.Contains(inputType + "Request", templates);
                Assert.Contains(inputType + "MultiSelectionRequest", templates);
            }
        }

        /// <summary>The BAML ResourcesMerger keeps (key holds "template", "style" or "themes"): the templates dictionary alone.</summary>
        private static string MergedBaml()
        {
            var assembly = Assembly.Load("TelroVo.Kleos.Outlook.View");
            // Reads every entry of every manifest resource and keeps those whose key contains
            // "template", "style" or "themes".
            var kept = assembly.GetManifestResourceNames()
                .SelectMany(name => new ResourceReader(assembly.GetManifestResourceStream(name)).Cast<DictionaryEntry>())
                .Where(entry => new[] { "template", "style", "themes" }.Any(entry.Key.ToString().Contains))
                .ToList();
            // Exactly one kept entry is allowed, so any added style or theme resource fails this
            // check.
            var templates = Assert.Single(kept);
            Assert.Equal("src/templates.baml", templates.Key);
            // The entry's value is read as a Stream and copied into memory to get its bytes.
            using (var baml = new MemoryStream())
            {
                ((Stream)templates.Value).CopyTo(baml);
                // The binary parts decode to replacement characters, but the type names the tests
                // look for remain readable substrings.
                return Encoding.UTF8.GetString(baml.ToArray());
            }
        }
    }
}
