/*
 * Attached properties that enable, hide or leave a FrameworkElement as it is, according to
 * PermissionChecker's verdict on its ACL string and the current user's permissions. Setting ACL or
 * Behavior runs Initialize, which hooks Loaded and Unloaded and, through AttachToControl,
 * IsEnabledChanged and IsVisibleChanged. Each hook leads to VerifyAuthorizations, which takes the
 * user from the element's IPageViewModel data context and applies the chosen behaviour. Every
 * handler is static and removed before it is added, so setting the properties again never stacks
 * subscriptions. Unloading drops only the enabled and visible hooks; the next Loaded restores them
 * and checks again.
 */
using System;
using System.ComponentModel;
using System.Windows;
using TelroVo.Kleos.Outlook.Infrastractures;

namespace TelroVo.Kleos.Outlook.View.ACL
{
    public static class AuthorizationSystem
    {
        /// <summary>
        /// Defaults to null, so the first assignment in XAML is a change and runs Initialize on the
        /// element.
        /// </summary>
        public static readonly DependencyProperty ACLProperty = DependencyProperty.RegisterAttached(
            "ACL",
            typeof(string),
            typeof(AuthorizationSystem),
            new PropertyMetadata(null, OnACLChanged));

        /// <summary>
        /// Defaults to Hide, so an element that sets only ACL is collapsed when access is not
        /// granted.
        /// </summary>
        public static readonly DependencyProperty BehaviorProperty = DependencyProperty.RegisterAttached(
            "Behavior",
            typeof(AuthorizationBehaviors),
            typeof(AuthorizationSystem),
            new PropertyMetadata(AuthorizationBehaviors.Hide, OnBehaviorChanged));

        public static string GetACL(DependencyObject instance)
        {
            return (string)instance.GetValue(ACLProperty);
        }

        public static void SetACL(DependencyObject d, string value)
        {
            d.SetValue(ACLProperty, value);
        }

        private static void OnACLChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Initialize(d);
        }

        public enum AuthorizationBehaviors
        {
            Disable,
            Hide,
            Lock,
            Nothing // non fa niente solo setta i valori
        }

        public static AuthorizationBehaviors GetBehavior(DependencyObject instance)
        {
            return (AuthorizationBehaviors)instance.GetValue(BehaviorProperty);
        }

        public static void SetBehavior(DependencyObject obj, AuthorizationBehaviors value)
        {
            obj.SetValue(BehaviorProperty, value);
        }

        private static void OnBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Initialize(d);
        }

        /// <summary>
        /// Removing a handler that was never added does nothing, so this keeps exactly one
        /// subscription per element however often Initialize or Loaded runs.
        /// </summary>
        private static void AttachToControl(FrameworkElement control)
        {
            DetachFromControl(control); // Cleanup old event registration

            control.IsEnabledChanged += Control_IsEnabledChanged;
            control.IsVisibleChanged += Control_IsVisibleChanged;

            // Before the element is loaded the check waits for Control_Loaded, which calls this
            // method again.
            if (control.IsLoaded)
                VerifyAuthorizations(control);
        }

        private static void DetachFromControl(FrameworkElement control)
        {
            control.IsEnabledChanged -= Control_IsEnabledChanged;
            control.IsVisibleChanged -= Control_IsVisibleChanged;
        }

        private static void Initialize(DependencyObject d)
        {
            // The type test runs before the design-mode test, so putting ACL or Behavior on a
            // non-FrameworkElement throws even in the designer.
            if (!(d is FrameworkElement))
                throw new InvalidOperationException("This property is allowed only for FrameworkElement controls.");

            // In the designer no handlers are hooked, so nothing is hidden or disabled there.
            if (DesignerProperties.GetIsInDesignMode(d))
                return;

            if (d is FrameworkElement)
            {
                FrameworkElement control = (FrameworkElement)d;

                // Loaded and Unloaded stay hooked after unloading, so a reloaded element is
                // attached and checked again.
                control.Loaded -= Control_Loaded;
                control.Unloaded -= Control_Unloaded;

                control.Loaded += Control_Loaded;
                control.Unloaded += Control_Unloaded;

                AttachToControl(control);
            }
        }

        #region Event handlers
        private static void Control_Loaded(object sender, RoutedEventArgs e)
        {
            AttachToControl((FrameworkElement)sender);
        }

        private static void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            DetachFromControl((FrameworkElement)sender);
        }

        private static void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement control = (FrameworkElement)sender;

            // Only a change to visible triggers a check, so collapsing the element under Hide
            // raises this event without looping back.
            if (control.IsVisible)
                VerifyAuthorizations(control);
        }

        private static void Control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement control = (FrameworkElement)sender;

            // Only becoming enabled triggers a check: Disable setting IsEnabled to false does not
            // re-enter, while anything that enables the element again, such as a binding, causes a
            // fresh check that disables it again when not granted.
            if (control.IsEnabled)
                VerifyAuthorizations(control);
        }
        #endregion Event handlers

        private static void VerifyAuthorizations(FrameworkElement control)
        {
            // Without an IPageViewModel data context the element is left untouched, and a change
            // of DataContext alone does not trigger a new check.
            IPageViewModel pageViewModel = control.DataContext as IPageViewModel;
            if (pageViewModel != null)
            {
                var userInfo = pageViewModel.EnvironmentVM.GetUserInfo();
                string acl = control.GetValue(ACLProperty) as string;

                PermissionChecker permissionChecker = new PermissionChecker();
                bool isGranted = permissionChecker.IsGranted(acl, userInfo.User.Permissions);

                AuthorizationBehaviors behavior = (AuthorizationBehaviors)control.GetValue(BehaviorProperty);
                // Example: with Hide and a denied ACL the element goes Collapsed, and a later
                // granted check sets it Visible. Lock and Nothing leave it unchanged; a value
                // outside the enum, reachable through a cast, throws.
                switch (behavior)
                {
                    case AuthorizationBehaviors.Disable:
                        control.IsEnabled = isGranted;
                        break;
                    case AuthorizationBehaviors.Hide:
                        control.Visibility = isGranted ?
                            Visibility.Visible : Visibility.Collapsed;
                        break;
                    case AuthorizationBehaviors.Lock:
                        break;
                    case AuthorizationBehaviors.Nothing:
                        break;
                    default:
                        throw new InvalidOperationException("Unsupported behavior.");
                }
            }
        }
    }
}
