using System.Windows;
using System.Windows.Controls;
using TelroVo.Kleos.Outlook.View.UserControls;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    /// <summary>
    /// Implements a logical UI Folder Chip component.
    /// </summary>
    public class ChipFolder : Control
    {
        private Button _buttonExit;
        private TextBlock _folderName;

        /// <summary>
        /// Bubbles, so a parent container can handle removal of any chip it holds.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
        "ClickExit",
         RoutingStrategy.Bubble,
         typeof(RoutedEventHandler),
         typeof(ChipFolder));

        /// <summary>
        /// The empty-string default gives a blank label when no name is set.
        /// </summary>
        public static readonly DependencyProperty NameFolderProperty = DependencyProperty.Register("NameFolder", typeof(string), typeof(ChipFolder),
                                            new PropertyMetadata(string.Empty));

        static ChipFolder()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChipFolder), new FrameworkPropertyMetadata(typeof(ChipFolder)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Casts and handler wiring throw if the template lacks "ButtonExit" or "FolderName".
            _buttonExit = (Button)GetTemplateChild("ButtonExit");
            _folderName = (TextBlock)GetTemplateChild("FolderName");

            _buttonExit.Click += OnClickExit;
            // Copied once when the template is applied; later changes to NameFolder do not update
            // the label.
            _folderName.Text = NameFolder;
        }

        /// <summary>
        /// ClickExit UIEvent
        /// </summary>
        public event RoutedEventHandler ClickExit
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        private void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ChipFolder.ClickEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Passes the button click on as the chip's own ClickExit routed event, with the chip as
        /// source.
        /// </summary>
        private void OnClickExit(object sender, RoutedEventArgs e)
        {
            RaiseClickEvent();
        }

        /// <summary>
        /// FolderName dependency property
        /// </summary>
        public string NameFolder
        {
            get { return (string)GetValue(NameFolderProperty); }
            set { SetValue(NameFolderProperty, value); }
        }

    }
}
