/*
 * Search box control built from a TextBoxEX, a filter button that opens a popup, a folder button
 * and that popup. The two-way TextSearch property and the inner box's text mirror each other: one
 * direction goes through the change callback, the other through the box's TextChanged handler. The
 * visibility of each button is read from its property when the template is applied. A folder
 * button click is passed on as the control's own bubbling Click routed event. ListBoxHasItems
 * reports whether a filter data source has been provided.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    public class SearchControl : Control
    {
        private TextBoxEX _textBoxEX;
        private Button _filterButton;
        private Button _folderButton;
        private Popup _popUp;

        private bool _listBoxHasItems;

        public static readonly DependencyProperty TextSearchProperty =
            DependencyProperty.Register("TextSearch", typeof(string),
                 typeof(SearchControl),
                 new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                 OnTextSearchChanged, null));

        private static void OnTextSearchChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var searchControl = (SearchControl)sender;
            // Null until the template is applied; skipped when the box already holds the text,
            // as it does while the user types.
            if (searchControl._textBoxEX != null && searchControl._textBoxEX.Text != (string)e.NewValue)
                searchControl._textBoxEX.Text = (string)e.NewValue;
        }

        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string),
                typeof(SearchControl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ImageSearchProperty =
            DependencyProperty.Register("ImageSearch", typeof(ImageSource),
                typeof(SearchControl),
                new PropertyMetadata(null));

        /// <summary>
        /// Applies to the filter button. No change callback watches it, so it takes effect only in
        /// OnApplyTemplate, where Hidden or Collapsed also widens the text box.
        /// </summary>
        public static readonly DependencyProperty VisibilityButtonProperty =
            DependencyProperty.Register("VisibilityButton", typeof(Visibility),
                typeof(SearchControl),
                new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                null, null));

        /// <summary>
        /// Applies to the folder button and, likewise, is read only in OnApplyTemplate.
        /// </summary>
        public static readonly DependencyProperty VisibilityButtonFolderProperty =
            DependencyProperty.Register("VisibilityButtonFolder", typeof(Visibility),
                typeof(SearchControl),
                new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                null, null));

        public static readonly DependencyProperty FilterDataSourceProperty =
            DependencyProperty.Register("FilterDataSource",
            typeof(IEnumerable<FilterItem>),
            typeof(SearchControl),
            new PropertyMetadata(null));

        public string TextSearch
        {
            get { return (string)GetValue(TextSearchProperty); }
            set { SetValue(TextSearchProperty, value); }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public ImageSource ImageSearch
        {
            get { return (ImageSource)GetValue(ImageSearchProperty); }
            set { SetValue(ImageSearchProperty, value); }
        }

        public Visibility VisibilityButton
        {
            get { return (Visibility)GetValue(VisibilityButtonProperty); }
            set { SetValue(VisibilityButtonProperty, value); }
        }
        public Visibility VisibilityButtonFolder
        {
            get { return (Visibility)GetValue(VisibilityButtonFolderProperty); }
            set { SetValue(VisibilityButtonFolderProperty, value); }
        }

        public bool ListBoxHasItems => _listBoxHasItems;

        /// <summary>
        /// After the template is applied the flag is set only by this CLR setter; bindings and
        /// styles call SetValue directly and leave it as it was.
        /// </summary>
        public IEnumerable<FilterItem> FilterDataSource
        {
            get { return (IEnumerable<FilterItem>)GetValue(FilterDataSourceProperty); }
            set
            {
                SetValue(FilterDataSourceProperty, value);
                // The flag records that this setter ran, not whether the sequence holds elements:
                // assigning null or an empty list here still makes it true.
                _listBoxHasItems = true;
            }
        }

        static SearchControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchControl), new FrameworkPropertyMetadata(typeof(SearchControl)));
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain SearchTextBox, FilterButton, FolderButton and pUpExtention
            // of these types; a wrong type throws on the cast, and an absent one leaves a null
            // field that the lines below throw on.
            _textBoxEX = (TextBoxEX)GetTemplateChild("SearchTextBox");
            // Copies the initial search text; later changes to TextSearch reach the box through
            // OnTextSearchChanged.
            _textBoxEX.Text = TextSearch;
            _filterButton = (Button)GetTemplateChild("FilterButton");
            _folderButton = (Button)GetTemplateChild("FolderButton");
            _popUp = (Popup)GetTemplateChild("pUpExtention");

            _filterButton.Visibility = VisibilityButton;
            _folderButton.Visibility = VisibilityButtonFolder;

            // Hooked after the initial copy, so filling the box from TextSearch does not write
            // back. From here each edit sets TextSearch, whose callback then finds the box already
            // equal.
            _textBoxEX.TextChanged += _textBoxEX_TextChanged;
            _filterButton.Click += FilterButton_Click;
            _folderButton.Click += OnClick;
            // The popup opens from the filter button and closes whenever a mouse wheel event
            // reaches it.
            _popUp.MouseWheel += PopUp_MouseWheel;

            // A data source set before the template was applied still counts as items.
            _listBoxHasItems = FilterDataSource != null;

            // Example: with the default Collapsed the filter button takes no space, so the text
            // box spans two grid columns to fill it; with Visible its span stays as the template
            // set it.
            if (VisibilityButton == Visibility.Hidden || VisibilityButton == Visibility.Collapsed)
                _textBoxEX.SetValue(Grid.ColumnSpanProperty, 2);
        }


        /// <summary>
        /// Raised only when the folder button is clicked; since it bubbles, handlers on ancestor
        /// elements receive it too.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        private void RaiseClickEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SearchControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        private void OnClick(Object sender, RoutedEventArgs e)
        {
            RaiseClickEvent();
        }

        /// <summary>
        /// Static field initialisers run before the static constructor, so the event is registered
        /// before any instance can raise it.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
        EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(SearchControl));

        private void PopUp_MouseWheel(Object sender, MouseEventArgs e)
        {
            Log.Verbose("mouse wheel");
            _popUp.IsOpen = false;
        }

        private void FilterButton_Click(object sender, RoutedEventArgs e)
        {
            _popUp.IsOpen = true;
        }

        private void _textBoxEX_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextSearch = ((TextBoxEX)sender).Text;
        }
    }
}
