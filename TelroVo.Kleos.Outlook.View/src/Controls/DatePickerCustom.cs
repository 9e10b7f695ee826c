/*
 * A date picker made of a read-only text block, a calendar in a popup, a calendar button and a
 * "today" button. SelectedDate is a two-way dependency property; its change callback calls the
 * setter, which rewrites the text block, and also pushes the value into the calendar. A date
 * picked in the calendar flows back into SelectedDate and raises the bubbling SelectedDateChanged
 * event. A change pushed into the calendar by the callback can therefore re-enter
 * Changed_SelectedDate as well.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Serilog;

namespace TelroVo.Kleos.Outlook.View.Controls
{
    public class DatePickerCustom : Control
    {
        private Button _buttonCalendar;
        private Button _buttonActualDay;
        private Calendar _calendar;
        private TextBlock _textBlockDateTime;
        private Popup _popupCalendar;


        /// <summary>
        /// The registered default is taken once when the property is registered; each picker sets
        /// today's date in its constructor.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate",
            typeof(DateTime),
            typeof(DatePickerCustom),
            new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

        public static readonly RoutedEvent SelectedDateChangedEvent =
             EventManager.RegisterRoutedEvent(
             "SelectedDateChanged",
             RoutingStrategy.Bubble,
             typeof(RoutedEventHandler),
             typeof(DatePickerCustom));

        static DatePickerCustom()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePickerCustom), new FrameworkPropertyMetadata(typeof(DatePickerCustom)));
        }

        public DatePickerCustom()
        {
            // Sets a local value at construction, so each picker starts on its own current date
            // and time rather than the one captured at registration.
            SelectedDate = DateTime.Now;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _buttonCalendar = (Button)GetTemplateChild("ButtonCalendar");
            _popupCalendar = (Popup)GetTemplateChild("PART_Popup");
            _buttonActualDay = (Button)GetTemplateChild("PART_ActualDate");
            _textBlockDateTime = (TextBlock)GetTemplateChild("PART_TextBox");
            _calendar = (Calendar)GetTemplateChild("Calendar");

            // ToShortDateString formats with the current culture; the time part of SelectedDate is
            // not shown.
            _textBlockDateTime.Text = SelectedDate.ToShortDateString();

            _buttonCalendar.Click += Click_ButtonCalendar;
            _buttonActualDay.Click += Click_ButtonActualDay;
            _textBlockDateTime.PreviewMouseDown += TextBlockDateTime_PreviewMouseDown;
            _calendar.SelectedDatesChanged += Changed_SelectedDate;
        }

        /// <summary>
        /// Runs for every calendar selection change, including ones made in code through
        /// OnSelectedDateChanged or the today button, so those raise SelectedDateChanged and close
        /// the popup too.
        /// </summary>
        private void Changed_SelectedDate(object sender, SelectionChangedEventArgs e)
        {
            if (_calendar.SelectedDate.HasValue)
            {
                SelectedDate = _calendar.SelectedDate.Value;
                RaiseDateChanged();
            }
            // Closes the popup even when the selection was cleared and SelectedDate was left
            // unchanged.
            _popupCalendar.IsOpen = false;
        }

        private void Click_ButtonActualDay(object sender, RoutedEventArgs e)
        {
            SelectedDate = DateTime.Now;
            // Setting the calendar may run Changed_SelectedDate, which closes the popup, before
            // the next line opens it again.
            _calendar.SelectedDate = DateTime.Now;
            _popupCalendar.IsOpen = true;
        }

        private void TextBlockDateTime_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            if (_popupCalendar.IsOpen)
                _popupCalendar.IsOpen = false;
        }

        /// <summary>
        /// Only opens the popup; a click while it is open does nothing, and clicking the text block
        /// is what closes it.
        /// </summary>
        private void Click_ButtonCalendar(object sender, RoutedEventArgs e)
        {
            if (_popupCalendar.IsOpen == false)
            {
                _popupCalendar.IsOpen = true;
            }
        }

        #region Properties

        public DateTime SelectedDate
        {
            get
            {
                return (DateTime)GetValue(SelectedDateProperty);
            }
            set
            {
                // Bindings and styles call SetValue directly, not this setter; those updates reach
                // the text block because OnSelectedDateChanged calls this setter with the new
                // value.
                SetValue(SelectedDateProperty, value);
                if (_textBlockDateTime != null)
                    _textBlockDateTime.Text = value.ToShortDateString();
                Log.Verbose("change selected date");
            }
        }

        /// <summary>
        /// Setting SelectedDate to the value it already has does not raise another change, so
        /// calling the setter here ends after one pass.
        /// </summary>
        private static void OnSelectedDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DatePickerCustom datePicker = sender as DatePickerCustom;
            DateTime value = (DateTime)e.NewValue;
            datePicker.SelectedDate = value;
            if (datePicker._calendar != null)
                datePicker._calendar.SelectedDate = value;
        }

        // Provide CLR accessors for the event
        public event RoutedEventHandler SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }

        // This method raises the SelectedDateChanged event
        void RaiseDateChanged()
        {
            // The picker becomes the event source; listeners read the new date from SelectedDate,
            // since plain RoutedEventArgs carry no value.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(DatePickerCustom.SelectedDateChangedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion
    }
}
