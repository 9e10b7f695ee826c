using System.Globalization;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    /// <summary>
    /// One question of a template build; the answer is written into the request it wraps.
    /// </summary>
    public class RequestInfoViewModel : ViewModelBase, IRequestInfoViewModel
    {
        private readonly TemplateInfoRequest _request;
        private string _error;

        /// <summary>
        /// error is the text shown when the answer is not valid.
        /// </summary>
        public RequestInfoViewModel(TemplateInfoRequest request, string error)
        {
            _request = request;
            _error = error;
        }

        public InputType InputType
        {
            get { return _request.InputType; }
            set { _request.InputType = value; RaisePropertyChanged(); }
        }

        public string Answer
        {
            get { return _request.Answer; }
            set
            {
                _request.Answer = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(CheckedNumber));
            }
        }

        public bool MultiSelection
        {
            get { return _request.MultiSelection; }
            set { _request.MultiSelection = value; RaisePropertyChanged(); }
        }

        public string Question
        {
            get { return _request.Question; }
            set { _request.Question = value; RaisePropertyChanged(); }
        }

        public string Help
        {
            get { return _request.Help; }
            set { _request.Help = value; RaisePropertyChanged(); }
        }

        public string Error
        {
            get { return _error; }
            set { SetProperty(ref _error, value); }
        }

        /// <summary>
        /// False only for an Amount whose answer is not a number, e.g. "12,50 EUR".
        /// </summary>
        public bool CheckedNumber =>
            InputType != InputType.Amount || decimal.TryParse(Answer, NumberStyles.Number, CultureInfo.InvariantCulture, out _);

        public TemplateInfoRequest GetInnerObject()
        {
            return _request;
        }
    }
}
