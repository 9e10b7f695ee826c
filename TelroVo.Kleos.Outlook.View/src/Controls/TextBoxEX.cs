/*
 * Text box whose template supplies a clear button, a magnifying glass and a watermark text block,
 * with their visibility following the text, focus and editability. ElaborateUI runs on Loaded and
 * on every text change. Blank text animates the clear button's opacity to 0, hides it and shows
 * the watermark and glass; other text shows the button, animates it to 1 and hides them. A
 * read-only or disabled box never shows the button. Focus changes adjust the same parts and
 * recolour the clear button image, and clicking the button empties the text and moves focus
 * onward.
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
    public class TextBoxEX : System.Windows.Controls.TextBox
    {
        #region private members

        private const string DELETE_BUTTON = "deleteButton";
        private const string IMAGE_DELETE_BUTTON = "imageDeleteButton";

        private System.Windows.Controls.Button deleteButton;
        private System.Windows.Controls.Image imageDeleteButton;
        private System.Windows.Controls.Image magnifyingGlass;
        private TextBlock searchTextBlock;
        private VectorImage image;

        #endregion private members

        #region public members

        public static readonly DependencyProperty WaterMarkTextProperty = DependencyProperty.Register(name: "WaterMarkText", propertyType: typeof(string), ownerType: typeof(TextBoxEX), typeMetadata: new PropertyMetadata(null));

        public string WaterMarkText
        {
            get { return (string)GetValue(WaterMarkTextProperty); }
            set { SetValue(WaterMarkTextProperty, value); }
        }

        #endregion public members

        static TextBoxEX()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextBoxEX), new FrameworkPropertyMetadata(typeof(TextBoxEX)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // These handlers are hooked here, and the parts they touch are fetched within this
            // same call, so each handler runs with its fields already set.
            Loaded += TextBoxEX_Loaded;

            TextChanged += TextBoxEX_TextChanged;

            // If the template lacks this part, FindName returns null and the subscriptions below
            // throw.
            deleteButton = (System.Windows.Controls.Button)Template.FindName(DELETE_BUTTON, this); // elementi presenti nel template del controllo

            imageDeleteButton = (System.Windows.Controls.Image)Template.FindName(IMAGE_DELETE_BUTTON, this);

            deleteButton.MouseEnter += DeleteButton_MouseEnter;
            deleteButton.MouseLeave += DeleteButton_MouseLeave;
            
            deleteButton.Click += DeleteButton_Click;
            imageDeleteButton.MouseEnter += DeleteButton_MouseEnter; //per forzare il MouseEnter e il MouseLeave anche sull'immagine
            imageDeleteButton.MouseLeave += DeleteButton_MouseLeave; //perchè erano simultanei anche se posizionati 1 sopra l'altro

            LostFocus += TextBoxEX_LostFocus;
            GotFocus += TextBoxEX_GotFocus;

            magnifyingGlass = (System.Windows.Controls.Image)GetTemplateChild("magnifyingGlass");
            searchTextBlock = (TextBlock)GetTemplateChild("searchTextBlock");
            // This is the same named element as imageDeleteButton, read again as VectorImage so
            // that its colours can be set.
            image = (VectorImage)GetTemplateChild(IMAGE_DELETE_BUTTON);

            // A box that already holds text starts without watermark or glass; an empty one keeps
            // the template's own visibility until ElaborateUI runs on Loaded.
            if (!string.IsNullOrEmpty(Text))
            {
                magnifyingGlass.Visibility = Visibility.Hidden;
                searchTextBlock.Visibility = Visibility.Hidden;
            }
        }

        #region Event Handlers

        private void TextBoxEX_GotFocus(object sender, RoutedEventArgs e)
        {
            // FindResource throws when BorderFocusBrush cannot be found from this box. The brush
            // colours the clear button image in both its states while focused.
            Brush borderFocusBrush = (Brush)FindResource("BorderFocusBrush");

            image.DefaultColor = borderFocusBrush;
            image.MouseEnterColor = borderFocusBrush;

            // These hide on focus even when the box is empty, so an empty focused box shows
            // neither.
            magnifyingGlass.Visibility = Visibility.Hidden;
            searchTextBlock.Visibility = Visibility.Hidden;

            // The button follows ElaborateUI's rule: whitespace counts as empty, and a read-only or
            // disabled box never shows it.
            if (!string.IsNullOrWhiteSpace(Text) && !IsReadOnly && IsEnabled)
                deleteButton.Visibility = Visibility.Visible;
            else deleteButton.Visibility = Visibility.Hidden;
        }

        private void TextBoxEX_LostFocus(object sender, RoutedEventArgs e)
        {
            image.DefaultColor = Brushes.DarkGray;
            image.MouseEnterColor = Brushes.Gray;

            if (!string.IsNullOrWhiteSpace(Text))
            {
                // As in ElaborateUI, a read-only or disabled box never shows the button.
                deleteButton.Visibility = IsReadOnly || IsEnabled == false ? Visibility.Hidden : Visibility.Visible;
                searchTextBlock.Visibility = Visibility.Hidden;
                magnifyingGlass.Visibility = Visibility.Hidden;
            }
            else
            {
                deleteButton.Visibility = Visibility.Hidden;
                searchTextBlock.Visibility = Visibility.Visible;
                magnifyingGlass.Visibility = Visibility.Visible;
            }
        }

        private void TextBoxEX_Loaded(object sender, RoutedEventArgs e)
        {
            // In the designer the parts stay as the template draws them.
            if (!DesignerProperties.GetIsInDesignMode(this))
                ElaborateUI();
        }

        private void TextBoxEX_TextChanged(object sender, TextChangedEventArgs e)
        {
            ElaborateUI();
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Trace: Focus raises GotFocus if the box lacked focus. Clearing Text raises
            // TextChanged, so ElaborateUI hides the button and shows watermark and glass. If
            // moving focus down succeeds, LostFocus then sees empty text, shows both and keeps the
            // button hidden.
            Focus();
            Text = "";
            
            searchTextBlock.Visibility = Visibility.Visible;

            MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
        }

        private void DeleteButton_MouseLeave(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, and null hands the cursor back to
            // the elements under the mouse.
            Mouse.OverrideCursor = null;
            // Back to the colour the box's focus state gives: blue while focused, dark gray as set on
            // LostFocus otherwise.
            image.DefaultColor = IsFocused ? (SolidColorBrush)new BrushConverter().ConvertFrom("#4D82B8") : Brushes.DarkGray;
        }

        private void DeleteButton_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hand cursor stays application-wide until MouseLeave on the button or its image
            // resets it.
            Mouse.OverrideCursor = Cursors.Hand;
            image.DefaultColor = Brushes.Black; 
        }

        private void ElaborateUI()
        {
            // Whitespace counts as blank, so a box holding only spaces is treated like an empty
            // one.
            if (string.IsNullOrWhiteSpace(Text))
            {
                // The animation holds its final value, so the button's opacity stays 0 until the
                // non-blank branch animates it back to 1.
                DoubleAnimation animation = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = 0
                };
                deleteButton.BeginAnimation(OpacityProperty, animation);

                deleteButton.Visibility = Visibility.Hidden;

                searchTextBlock.Visibility = Visibility.Visible;
                magnifyingGlass.Visibility = Visibility.Visible;
            }
            else if (!string.IsNullOrWhiteSpace(Text))
            {
                deleteButton.Visibility = Visibility.Visible;

                searchTextBlock.Visibility = Visibility.Hidden;

                magnifyingGlass.Visibility = Visibility.Hidden;

                DoubleAnimation animation = new DoubleAnimation
                {
                    Duration = TimeSpan.FromMilliseconds(200),
                    To = 1
                };
                deleteButton.BeginAnimation(OpacityProperty, animation); 
            }

            // Applied last so it overrides the non-blank branch: a read-only box with text shows
            // no button but still hides the watermark and glass.
            if (IsReadOnly || IsEnabled == false)
                deleteButton.Visibility = Visibility.Hidden;

        }
        #endregion Event Handlers
    }
}
