/*
 * Navigation contract bound to an IFrame through Initialize. It moves between view models by type,
 * optionally with a parameter and a NavigationMode. It exposes Back, CanGoBack, Clear and Current,
 * and resolves side shell view models for a given culture.
 */
using System.Globalization;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.Infrastractures
{
    public interface INavigationService
    {
        void Initialize(IFrame frame);
        void NavigateToViewModel<T>() where T : IViewModel;
        void NavigateToViewModel<T , Y>(Y parameter,NavigationMode navigationMode ) where T: IViewModel where Y:class;
        T GetSideShellViewModel<T>(CultureInfo cultureInfo) where T : ISideShellViewModel;
        void Back();
        void Clear();

        IViewModel Current { get; }
        bool CanGoBack { get; }
    }
}
