/*
 * Extends TextBox with a templated delete button that clears the text, plus a border and an icon
 * whose colours track hover and focus. At rest they are light gray, they turn gray on hover while
 * unfocused, and they use the BorderFocusBrush resource while focused. The delete button shows
 * only when the text is non-blank and the box is editable and enabled. ElaborateUI fades it in or
 * out on load and on every text change, and the focus handlers reapply the same rule.
 * OnApplyTemplate both finds the template parts and attaches every handler, so none of this works
 * until the template has been applied.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
	public class TextBoxControl : TextBox
	{
		/// <summary>
		/// Element names searched for inside the applied template.
		/// </summary>
		private const string DELETE_BUTTON = "deleteButton";
		private const string IMAGE_DELETE_BUTTON = "imageDeleteButton";
		private Border border;
		private Button deleteButton;
		private Image imageDeleteButton;
		private Image magnifyingGlass;
		private TextBlock searchTextBlock;
		private VectorImage image;
		static TextBoxControl()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxControl), new FrameworkPropertyMetadata(typeof(TextBoxControl)));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			Loaded += TextBoxControl_Loaded;
			TextChanged += TextBoxControl_TextChanged;

			deleteButton = (Button)Template.FindName(DELETE_BUTTON, this);
			imageDeleteButton = (Image)Template.FindName(IMAGE_DELETE_BUTTON, this);
			
			deleteButton.MouseEnter += DeleteButton_MouseEnter;
			deleteButton.MouseLeave += DeleteButton_MouseLeave;
			deleteButton.Click += DeleteButton_Click;

			imageDeleteButton.MouseEnter += DeleteButton_MouseEnter;
			imageDeleteButton.MouseLeave += DeleteButton_MouseLeave;

			LostFocus += TextBoxControl_LostFocus;
			GotFocus += TextBoxControl_GotFocus;
			searchTextBlock = (TextBlock)GetTemplateChild("searchTextBlock");
			MouseEnter += SearchBoxMouseEnter;
			MouseLeave += SearchBoxMouseLeave;

			image = (VectorImage)GetTemplateChild(IMAGE_DELETE_BUTTON);
			border = (Border)GetTemplateChild("Bd");

			// The starting colours are the same resting colours that LostFocus and
			// SearchBoxMouseLeave restore.
			image.DefaultColor = Brushes.LightGray;
			image.MouseEnterColor = Brushes.LightGray;
			border.BorderBrush = Brushes.LightGray;
		}

		private void SearchBoxMouseLeave(object sender, MouseEventArgs e)
		{
			// While focused, the focus brush takes priority, so hovering does not replace it.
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

		private void TextBoxControl_GotFocus(object sender, RoutedEventArgs e)
		{
			// FindResource searches up the element tree and application resources, and throws if
			// the key is not found.
			Brush borderFocusBrush = (Brush)FindResource("BorderFocusBrush");
			image.DefaultColor = borderFocusBrush;
			image.MouseEnterColor = borderFocusBrush;
			border.BorderBrush = borderFocusBrush;

			// The button follows ElaborateUI's rule: whitespace counts as empty, and a read-only or
			// disabled box never shows it.
			if (!string.IsNullOrWhiteSpace(Text) && !IsReadOnly && IsEnabled)
				deleteButton.Visibility = Visibility.Visible;
			else
				deleteButton.Visibility = Visibility.Hidden;

		}

		private void TextBoxControl_LostFocus(object sender, RoutedEventArgs e)
		{
			image.DefaultColor = Brushes.LightGray;
			image.MouseEnterColor = Brushes.LightGray;
			border.BorderBrush = Brushes.LightGray;

			if (!string.IsNullOrWhiteSpace(Text) && !IsReadOnly && IsEnabled)
			{
				deleteButton.Visibility = Visibility.Visible;
			}
			else
			{
				deleteButton.Visibility = Visibility.Hidden;
			}
		}

		private void TextBoxControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Skipped in the designer, where the template parts and text may not behave as they do
			// at run time.
			if (!DesignerProperties.GetIsInDesignMode(this))
			{
				ElaborateUI();
			}
		}

		private void TextBoxControl_TextChanged(object sender, TextChangedEventArgs e)
		{
			ElaborateUI();
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			Focus();
			// Clearing the text raises TextChanged, so ElaborateUI fades the button out.
			this.Text = "";
			// The only place this class changes searchTextBlock; nothing here hides it again.
			searchTextBlock.Visibility = Visibility.Visible;
			// Moves keyboard focus to the element below. If focus leaves the box, LostFocus resets
			// the colours to light gray and keeps the now-empty box's button hidden.
			MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
		}

		private void DeleteButton_MouseLeave(object sender, MouseEventArgs e)
		{
			// Null removes the override and restores normal cursor handling. The button and its
			// image share these handlers, so the cursor is a hand over either one.
			Mouse.OverrideCursor = null;
		}

		private void DeleteButton_MouseEnter(object sender, MouseEventArgs e)
		{
			Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
		}

		private void ElaborateUI()
		{
			// Whitespace-only text such as "   " counts as empty here, the same way as "".
			if (string.IsNullOrWhiteSpace(Text))
			{
				DoubleAnimation animation = new DoubleAnimation
				{
					Duration = new Duration(TimeSpan.FromMilliseconds(200)),
					To = 0
				};
				// Opacity animates to 0 over 200 ms. Hidden keeps the button's layout space,
				// unlike Collapsed.
				deleteButton.BeginAnimation(OpacityProperty, animation);
				deleteButton.Visibility = Visibility.Hidden;
			}
			else if (!string.IsNullOrWhiteSpace(Text))
			{
				// Made visible before the fade starts, so the animation to opacity 1 can be seen.
				deleteButton.Visibility = Visibility.Visible;
				DoubleAnimation animation = new DoubleAnimation
				{
					Duration = new Duration(TimeSpan.FromMilliseconds(200)),
					To = 1
				};
				deleteButton.BeginAnimation(OpacityProperty, animation);
			}

			// Runs after both branches so it overrides them. For example, a read-only box
			// containing "abc" is first shown and then hidden here.
			if (IsReadOnly || !IsEnabled)
			{
				deleteButton.Visibility = Visibility.Hidden;
			}
		}
	}
}
