/*
 * An editable combo box whose template holds a delete button that clears the text and opens the
 * drop-down, plus a border and icon recoloured for hover and focus. Selection changes, key
 * releases, focus changes and Loaded all call ElaborateUI. That method fades the delete button in
 * whenever there is text or a selected item, and hides it otherwise or when the box is read-only
 * or disabled. A handler on the inner text box remembers the caret position and restores it while
 * the drop-down is open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// Customized combobox with animated button and mouse events
    /// </summary>
    public class ComboBoxControl : ComboBox
    {
        /// <summary>
        /// Template part names; FindName and GetTemplateChild below look elements up by these
        /// strings, so they must match the control's template.
        /// </summary>
        private const string DELETE_BUTTON = "deleteButton";
        private const string IMAGE_DELETE_BUTTON = "imageDeleteButton";

        private Border border;
        private Button deleteButton;
        private Image imageDeleteButton;
        private VectorImage image;
        private TextBox editableTextBox;
        /// <summary>
        /// Last caret index seen with no text selected; OnDropSelectionChanged restores it while
        /// the drop-down is open.
        /// </summary>
        private int caretPosition = 0;

        static ComboBoxControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ComboBoxControl), new FrameworkPropertyMetadata(typeof(ComboBoxControl)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Loaded += ComboBoxControl_Loaded;
            KeyUp += ComboBoxControl_KeyUp;
            SelectionChanged += ComboBoxControl_SelectionChanged;

            // The template must contain these named parts of these types; a missing part leaves
            // null and the event subscriptions that follow throw.
            deleteButton = (Button)Template.FindName(DELETE_BUTTON, this);
            imageDeleteButton = (Image)Template.FindName(IMAGE_DELETE_BUTTON, this);

            deleteButton.MouseEnter += DeleteButton_MouseEnter;
            deleteButton.MouseLeave += DeleteButton_MouseLeave;
            deleteButton.Click += DeleteButton_Click;
            imageDeleteButton.MouseEnter += DeleteButton_MouseEnter;
            imageDeleteButton.MouseLeave += DeleteButton_MouseLeave;

            LostFocus += ComboBoxControl_LostFocus;
            GotFocus += ComboBoxControl_GotFocus;
            MouseEnter += SearchBoxMouseEnter;
            MouseLeave += SearchBoxMouseLeave;

            // Looks up the same element as imageDeleteButton again, this time typed as VectorImage
            // so its colour properties can be set.
            image = (VectorImage)GetTemplateChild(IMAGE_DELETE_BUTTON);
            border = (Border)GetTemplateChild("Bd");
            // PART_EditableTextBox is the inner text box of an editable combo box; its selection
            // events drive the caret handling.
            editableTextBox = (TextBox)GetTemplateChild("PART_EditableTextBox");
            editableTextBox.SelectionChanged += OnDropSelectionChanged;

            image.DefaultColor = Brushes.LightGray;
            image.MouseEnterColor = Brushes.LightGray;
            border.BorderBrush = Brushes.LightGray;

        }

        /// <summary>
        /// When the drop-down opens while the user types, text in the inner box can become
        /// selected. This handler moves the caret back to the position saved at the last plain
        /// caret move. Example: the user types "ab", so index 2 is stored; if the drop-down is open
        /// and text becomes selected, CaretIndex is set back to 2.
        /// </summary>
        void OnDropSelectionChanged(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox != null)
            {
                
                if (this.IsDropDownOpen && textBox.SelectionLength > 0)
                {
                    textBox.CaretIndex = this.caretPosition;
                }
                // A caret at index 0 is never stored, so the previously saved index survives a
                // jump to the start.
                if (textBox.SelectionLength == 0 && textBox.CaretIndex != 0)
                {
                    this.caretPosition = textBox.CaretIndex;
                }
            }
        }

        private void ComboBoxControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ElaborateUI();
        }

        private void ComboBoxControl_KeyUp(object sender, KeyEventArgs e)
        {
            ElaborateUI();
        }

        /// <summary>
        /// Hover colours apply only while the control is not focused, so the focus brush set in
        /// ComboBoxControl_GotFocus stays in place under the mouse.
        /// </summary>
        private void SearchBoxMouseLeave(object sender, MouseEventArgs e)
        {
            if (!IsFocused)
            {
                image.DefaultColor = Brushes.LightGray;
                image.MouseEnterColor = Brushes.LightGray;
                border.BorderBrush = Brushes.LightGray;
            }
        }

        private void SearchBoxMouseEnter(object sender, MouseEventArgs e)
        {
            if (!IsFocused)
            {
                image.DefaultColor = Brushes.Gray;
                image.MouseEnterColor = Brushes.Gray;
                border.BorderBrush = Brushes.Gray;
            }
        }

        private void ComboBoxControl_GotFocus(object sender, RoutedEventArgs e)
        {
            // FindResource throws if no BorderFocusBrush resource is reachable from this control.
            Brush borderFocusBrush = (Brush)FindResource("BorderFocusBrush");
            image.DefaultColor = borderFocusBrush;
            image.MouseEnterColor = borderFocusBrush;
            border.BorderBrush = borderFocusBrush;

            ElaborateUI();
        }

        private void ComboBoxControl_LostFocus(object sender, RoutedEventArgs e)
        {
            image.DefaultColor = Brushes.LightGray;
            image.MouseEnterColor = Brushes.LightGray;
            border.BorderBrush = Brushes.LightGray;

            ElaborateUI();
        }

        /// <summary>
        /// Skipped in the designer, where the template parts the method touches may not be set up.
        /// </summary>
        private void ComboBoxControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                ElaborateUI();
        }

        /// <summary>
        /// Focus comes first so the box has keyboard focus when the drop-down opens on the emptied
        /// text.
        /// </summary>
        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Focus();

            if (Text != null)
            {
                Text = "";
                IsDropDownOpen = true;
                deleteButton.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Mouse.OverrideCursor affects the whole application, so entering the button sets the hand
        /// cursor and leaving it must clear the override.
        /// </summary>
        private void DeleteButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = null;
        }

        private void DeleteButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Hand;
        }

        /// <summary>
        /// The two branches test exact opposites, so one always runs. Empty or whitespace text with
        /// no selected item fades the button out and collapses it; otherwise it is made visible and
        /// faded back to full opacity over 200 ms. Example: Text "  " with SelectedItem null takes
        /// the first branch.
        /// </summary>
        private void ElaborateUI()
        {
            if (string.IsNullOrWhiteSpace(Text) && this.SelectedItem == null)
            {
                DoubleAnimation animation = new DoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                animation.To = 0;

                deleteButton.BeginAnimation(OpacityProperty, animation);
                deleteButton.Visibility = Visibility.Collapsed;
            }
            else if (!string.IsNullOrWhiteSpace(Text) || this.SelectedItem != null)
            {
                deleteButton.Visibility = Visibility.Visible;

                DoubleAnimation animation = new DoubleAnimation();
                animation.Duration = new Duration(TimeSpan.FromMilliseconds(200));
                animation.To = 1;
                deleteButton.BeginAnimation(OpacityProperty, animation);
            }

            // This check runs last, so a read-only or disabled box never shows the delete button,
            // whichever branch ran above.
            if (IsReadOnly || !IsEnabled)
                deleteButton.Visibility = Visibility.Collapsed;
        }
    }
}
