/*
 * Shows view models resolved from the Unity container in the frame given to Initialize, and keeps
 * a history stack of them for Back. NavigateToViewModel builds the page, updates the history
 * according to the NavigationMode flags, then calls OnDataLoaded. Initialize must run first, or
 * navigation throws. Current and CanGoBack read the stack, not the frame, so after a New
 * navigation, which empties the stack, Current is null although a page is shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using Serilog;

using Unity;
using Unity.Resolution;

using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.Infrastractures.WPF.Helpers;

namespace TelroVo.Kleos.Outlook.Infrastractures.WPF
{
    public class NavigationService : INavigationService
    {
        private readonly IUnityContainer _container;
        /// <summary>
        /// The top is the page last pushed; Back needs at least two entries, and Clear keeps only
        /// the bottom one.
        /// </summary>
        private readonly Stack<IViewModel> _history;
        public NavigationService(IUnityContainer container)
        {
            _container = container;
            _history = new Stack<IViewModel>();
        }

        public void NavigateToViewModel<T>() where T : IViewModel
        {
            NavigateToViewModel<T, object>(null, NavigationMode.None);
        }

        public void NavigateToViewModel<T, Y>(Y parameter, NavigationMode mode)
            where T : IViewModel
            where Y : class
        {
            if (Frame == null)
                throw new ApplicationException("NO Navigation frame configurated");

            if (parameter is IDictionary<string, object> dictionaryNavigationParameter)
            {
                var viewmodel = _container.Resolve<T>();
                // Takes the dispatcher of the page being replaced, so it is null on the first
                // navigation into an empty frame.
                viewmodel.Dispatcher = Frame.Content?.Dispatcher;
                foreach (var item in dictionaryNavigationParameter)
                {
                    // Keys are matched to properties ignoring case; a key with no matching
                    // property is skipped.
                    var property = viewmodel.GetType().GetPropertyCaseInsensitive(item.Key);
                    if (property == null)
                    {
                        continue;
                    }
                    property.SetValue(viewmodel, item.Value, null);
                }
                Frame.Content = viewmodel;
            }
            else if (parameter != null)
            {
                // The value is matched to a constructor argument named "parameter".
                Frame.Content = _container.Resolve<T>(new ParameterOverride("parameter", parameter));
            }
            else
            {
                Frame.Content = _container.Resolve<T>();
            }
            // Reset is the Clear bit (0x0002), so ClearHistory, ChangeClean and Refresh also land
            // here and leave the new page as the only entry.
            if (mode.HasFlag(NavigationMode.Reset))
            {
                _history.Clear();
                _history.Push(Frame.Content);
            }
            else if (mode.HasFlag(NavigationMode.New))
            {
                // Nothing is pushed, so CanGoBack stays false until a later navigation pushes
                // again.
                _history.Clear();
            }
            else //navigate with back
            {
                try
                {
                    // Drops top entries of the new page's type, so reopening a page replaces it:
                    // with [Choice, FollowUp] stacked, going to FollowUp again leaves [Choice, new
                    // FollowUp].
                    while (_history.Count > 0 && _history.Peek().GetType() == Frame.Content.GetType())
                    {
                        _history.Pop();
                    }
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex, "error in pop from hisotry");
                }
                _history.Push(Frame.Content);
                Log.Verbose("add viewmodel {0} to history", typeof(T));
            }
            // Skipped when the NoLoadData bit (CloseAndContinueWith) is set, whichever history
            // branch ran.
            if (Frame.Content != null && !mode.HasFlag(NavigationMode.CloseAndContinueWith))
            {
                Frame.Content.OnDataLoaded();
            }
        }

        public void Initialize(IFrame frame)
        {
            Frame = frame;
        }

        public void Back()
        {
            if (_history.Count > 1)
            {
                _history.Pop();
                // Shows the earlier page instance again without calling OnDataLoaded.
                Frame.Content = _history.Peek();
                Log.Verbose("num history {0}", _history.Count);
                Log.Verbose(_history.Peek().ToString());
            }
        }

        public void Clear()
        {
            while (_history.Count > 1)
            {
                _history.Pop();
            }
        }

        public T GetSideShellViewModel<T>(CultureInfo cultureInfo) where T : ISideShellViewModel
        {
            // Each call gets a new child container; the culture goes to a constructor argument
            // named "culture".
            IUnityContainer childContainer = _container.CreateChildContainer();
            return childContainer.Resolve<T>(new ParameterOverride("culture", cultureInfo)); ;
        }

        public IFrame Frame
        {
            get;
            private set;
        }

        public IViewModel Current
        {
            get
            {
                if (_history.Count > 0)
                {
                    return _history.Peek();
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// For implementing goBack button. Is disanable when back work is not possible
        /// </summary>
        public bool CanGoBack
        {
            get
            {
                return _history.Count > 1;
            }
        }
    }
}
