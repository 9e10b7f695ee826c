/*
 * An attached bool property that, once set true on a FrameworkElement, hooks that element's Loaded
 * and Unloaded events and forwards them to its DataContext when that implements
 * IUserInterfaceObserver. On every load the element's Dispatcher is handed to the observer before
 * OnLoaded is awaited, so the view model has it during its loading work.
 */
using System.Windows;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.View.Helpers
{
    /// <summary>
    /// Tells a page's view model (IUserInterfaceObserver) when its view is loaded and unloaded; on load it hands on
    /// the view's Dispatcher first.
    /// </summary>
    public static class UserInterfaceObserver
    {
        public static readonly DependencyProperty ObserveProperty =
            DependencyProperty.RegisterAttached("Observe", typeof(bool), typeof(UserInterfaceObserver), new PropertyMetadata(false, OnObserveChanged));

        public static bool GetObserve(DependencyObject element) => (bool)element.GetValue(ObserveProperty);

        public static void SetObserve(DependencyObject element, bool value) => element.SetValue(ObserveProperty, value);

        private static void OnObserveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Setting false, or setting it on an element that is not a FrameworkElement, attaches
            // nothing; handlers added by an earlier true stay in place.
            if (d is FrameworkElement element && (bool)e.NewValue)
            {
                element.Loaded += async (s, a) =>
                {
                    // DataContext is read when the event fires, not when the property is set, so a
                    // context assigned later still receives the calls.
                    if (element.DataContext is IUserInterfaceObserver observer)
                    {
                        observer.Dispatcher = element.Dispatcher;
                        await observer.OnLoaded();
                    }
                };
                element.Unloaded += async (s, a) => { if (element.DataContext is IUserInterfaceObserver observer) await observer.OnUnloaded(); };
            }
        }
    }
}
