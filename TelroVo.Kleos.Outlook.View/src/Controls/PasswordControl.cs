/*
 * Password entry control that keeps a PasswordBox, a clear TextBox copy of the same text and the
 * two-way PasswordText property in step. Typing updates the copy and the property, while setting
 * the property from a binding writes into the PasswordBox, whose change event then refreshes the
 * copy. Pressing the left mouse button on the template's stack panel shows the clear copy, and
 * releasing it or leaving the panel brings back the masked box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    public class PasswordControl : Control
    {
        private TextBox _clearTextBox;
        private PasswordBox _passwordBox;
        private StackPanel _stackPanel;

        public static readonly DependencyProperty PasswordTextProperty =
            DependencyProperty.Register("PasswordText",
                typeof(string),
                typeof(PasswordControl),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPasswordTextChanged));

        private static void OnPasswordTextChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordControl = (PasswordControl)sender;
            // Null until the template is applied; skipped when the box already holds the password,
            // as it does while the user types.
            if (passwordControl._passwordBox != null && passwordControl._passwordBox.Password != (string)e.NewValue)
                passwordControl._passwordBox.Password = (string)e.NewValue;
        }

        static PasswordControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PasswordControl), new FrameworkPropertyMetadata(typeof(PasswordControl)));
            // The control itself takes no focus, so focus goes to the inner boxes, and Local
            // navigation scopes their tab order to this control.
            FocusableProperty.OverrideMetadata(typeof(PasswordControl), new FrameworkPropertyMetadata(false));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(PasswordControl),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Local));
        }

        public string PasswordText
        {
            get { return (string)GetValue(PasswordTextProperty); }
            set { SetValue(PasswordTextProperty, value); }
        }

        private void _passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _clearTextBox.Text = _passwordBox.Password;
            PasswordText = _passwordBox.Password;
        }

        /// <summary>
        /// Also runs on MouseLeave, so moving off the panel with the button still held hides the
        /// clear text again.
        /// </summary>
        private void ShowPassword_MouseUp(object sender, MouseEventArgs e)
        {
            _passwordBox.Visibility = Visibility.Visible;
            _clearTextBox.Visibility = Visibility.Hidden;
            _passwordBox.Focus();
        }

        private void HiddenPassword_MouseDown(object sender, MouseEventArgs e)
        {
            _passwordBox.Visibility = Visibility.Hidden;
            _clearTextBox.Visibility = Visibility.Visible;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must supply stackPanel, passwordBox and clearTextBox of these types; a
            // wrong type makes the cast throw, and an absent one leaves a null field that the
            // lines below throw on.
            _stackPanel = (StackPanel)GetTemplateChild("stackPanel");
            _passwordBox = (PasswordBox)GetTemplateChild("passwordBox");
            _clearTextBox = (TextBox)GetTemplateChild("clearTextBox");

            // Removing first keeps a second template application on the same panel from doubling
            // the handlers.
            _stackPanel.MouseLeftButtonUp -= ShowPassword_MouseUp;
            _stackPanel.MouseLeftButtonDown -= HiddenPassword_MouseDown;
            _stackPanel.MouseLeave -= ShowPassword_MouseUp;

            _stackPanel.MouseLeftButtonUp += ShowPassword_MouseUp;
            _stackPanel.MouseLeftButtonDown += HiddenPassword_MouseDown;
            _stackPanel.MouseLeave += ShowPassword_MouseUp;

            // Subscribed before the stored password is copied in, so that assignment also fills
            // the clear text box through _passwordBox_PasswordChanged.
            _passwordBox.PasswordChanged += _passwordBox_PasswordChanged;
            _passwordBox.Password = PasswordText;
        }
    }
}
