using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.ViewModel.Helpers
{
    /// <summary>
    /// Fluent navigation: navigationService.For&lt;ISearchCasesViewModel&gt;().WithParam(x =&gt; x.MailItem, mail).Navigate().
    /// </summary>
    public static class NavigationExstension
    {
        public static NavigationRequest<T> For<T>(this INavigationService navigationService) where T : IViewModel
        {
            return new NavigationRequest<T>(navigationService);
        }
    }

    /// <summary>
    /// Collects the properties to set on page T, by name; the navigation service sets them on the
    /// page it resolves.
    /// </summary>
    public class NavigationRequest<T> where T : IViewModel
    {
        private readonly INavigationService _navigationService;
        private readonly IDictionary<string, object> _parameters = new Dictionary<string, object>();

        public NavigationRequest(INavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        public NavigationRequest<T> WithParam<TProperty>(Expression<Func<T, TProperty>> property, TProperty value)
        {
            var body = property.Body is UnaryExpression convert ? convert.Operand : property.Body;
            _parameters[((MemberExpression)body).Member.Name] = value;
            return this;
        }

        /// <summary>
        /// By default the page is added to the history, so back navigation returns to the page before.
        /// </summary>
        public void Navigate(NavigationMode mode = NavigationMode.None)
        {
            _navigationService.NavigateToViewModel<T, IDictionary<string, object>>(_parameters, mode);
        }
    }
}
