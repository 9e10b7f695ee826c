/*
 * A templated control that shows a folder name next to an exit button and turns a click on that
 * button into its own bubbling ClickExit routed event. NameFolder reaches the template's
 * FolderName text block in one of two ways: OnApplyTemplate copies it once the parts exist, and
 * the change callback copies every later value. The template must supply a Button named ButtonExit
 * and a TextBlock named FolderName, or OnApplyTemplate throws.
 */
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
        /// Uses Bubble routing, so an ancestor can handle a chip's exit click without holding a
        /// reference to the chip.
        /// </summary>
        public static readonly RoutedEvent ClickExitEvent = EventManager.RegisterRoutedEvent(
        "ClickExit",
         RoutingStrategy.Bubble,
         typeof(RoutedEventHandler),
         typeof(ChipFolder));

        /// <summary>
        /// Defaults to an empty string, so the label is blank until a name is set.
        /// </summary>
        public static readonly DependencyProperty NameFolderProperty = DependencyProperty.Register("NameFolder", typeof(string), typeof(ChipFolder),
                                            new PropertyMetadata(string.Empty, OnNameFolderChanged));

        private static void OnNameFolderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var chip = (ChipFolder)obj;
            // Null until the template is applied; OnApplyTemplate shows the name then.
            if (chip._folderName != null)
                chip._folderName.Text = (string)e.NewValue;
        }

        static ChipFolder()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ChipFolder), new FrameworkPropertyMetadata(typeof(ChipFolder)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // GetTemplateChild returns null when no element has that name, and the next lines then
            // throw; an element of another type makes the cast throw.
            _buttonExit = (Button)GetTemplateChild("ButtonExit");
            _folderName = (TextBlock)GetTemplateChild("FolderName");

            _buttonExit.Click += OnClickExit;
            // Shows the name set before the template was applied; later changes reach the label
            // through OnNameFolderChanged.
            _folderName.Text = NameFolder;
        }

        /// <summary>
        /// ClickExit UIEvent
        /// </summary>
        public event RoutedEventHandler ClickExit
        {
            add { AddHandler(ClickExitEvent, value); }
            remove { RemoveHandler(ClickExitEvent, value); }
        }

        /// <summary>
        /// RaiseEvent fills in the chip as the event source, so handlers see the chip rather than
        /// its inner button.
        /// </summary>
        private void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ChipFolder.ClickExitEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Leaves the inner button's Click unhandled, so that event keeps bubbling alongside the
        /// new ClickExit.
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
