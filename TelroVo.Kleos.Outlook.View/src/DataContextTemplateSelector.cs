using Serilog;
using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View
{
    /// <summary>
    /// Picks a DataTemplate for a request by its input type and multiselection flag.
    /// </summary>
    public class DataContextTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// When overridden in a derived class, returns a <see cref="T:System.Windows.DataTemplate" /> based on custom logic.
        /// </summary>
        /// <param name="item">The data object for which to select the template.</param>
        /// <param name="container">The data-bound object.</param>
        /// <returns>
        /// Returns a <see cref="T:System.Windows.DataTemplate" /> or null. The default value is null.
        /// </returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            DataTemplate result = null;
            // item is expected to be an IRequestInfoViewModel.
            IRequestInfoViewModel templateRequest = item as IRequestInfoViewModel;

            // se c'è la multiselezione come stringa di unisce
            var multiSelectionKey = templateRequest.MultiSelection ? nameof(UserControlTypes.MultiSelection) : string.Empty;
            Log.Verbose("Load {0}", templateRequest.InputType);
            if (container is ContentPresenter presenter)
            {
                // Text and Amount requests with no answer yet get their default answer; an answer
                // already given is kept when the request is shown again.
                if (templateRequest.InputType == Core.Outlook.Model.InputType.Text && string.IsNullOrEmpty(templateRequest.Answer))
                {
                    templateRequest.Answer = "N";
                }
                else if (templateRequest.InputType == Core.Outlook.Model.InputType.Amount && string.IsNullOrEmpty(templateRequest.Answer))
                {
                    templateRequest.Answer = "0.0";
                }
                ReplaceNewLine(templateRequest);
                // Key is input type, optional "MultiSelection", then "Request", e.g.
                // "TextMultiSelectionRequest" or "TextRequest".
                result = presenter.TryFindResource($"{templateRequest.InputType}{multiSelectionKey}Request") as DataTemplate;

                if (result != null)
                {
                    return result;
                }
            }
            // Reached for other containers or a missing key; the base returns null.
            return base.SelectTemplate(item, container);
        }

        private static void ReplaceNewLine(IRequestInfoViewModel templateRequest)
        {
            // A null Question or Help stays null; "<br>" becomes a newline, "<tab>" one space.
            templateRequest.Question = templateRequest.Question?.Replace("<br>", "\n").Replace("<tab>", " ");
            templateRequest.Help = templateRequest.Help?.Replace("<br>", "\n").Replace("<tab>", " ");
        }
    }
}
