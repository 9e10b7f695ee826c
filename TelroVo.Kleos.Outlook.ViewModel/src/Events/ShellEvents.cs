namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    // Event types are only keys of IMessageBroker: Publish<BusyEvent, bool>(true). The payload is
    // the second type argument.

    /// <summary>
    /// Payload bool: true when an operation starts, false when it ends.
    /// </summary>
    public class BusyEvent { }

    /// <summary>
    /// Payload MessageEVentPayload: the message for the shell's error banner.
    /// </summary>
    public class MessageEvent { }

    /// <summary>
    /// Payload SeeTutorialEventArgs.
    /// </summary>
    public class SeeTutorialEvent { }

    /// <summary>
    /// Payload ChoiceCountryEventArgs.
    /// </summary>
    public class ChoiceCountryEvent { }

    /// <summary>
    /// Ok clears the banner; the others show it.
    /// </summary>
    public enum Status
    {
        Ok,
        IsNotConnected,
        IsOnAuthError,
        IsOnGenericError
    }

    public class MessageEVentPayload
    {
        /// <summary>
        /// An Ok message without text: it clears the banner.
        /// </summary>
        public static readonly MessageEVentPayload Empty = new MessageEVentPayload(null, null, Status.Ok);

        public MessageEVentPayload(string message, string stackTrace, Status status)
        {
            Message = message;
            StackTrace = stackTrace;
            Status = status;
        }

        public string Message { get; }
        public string StackTrace { get; }
        public Status Status { get; }
    }

    public class SeeTutorialEventArgs
    {
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// Visibility of the country selector and, when not empty, the chosen country code.
    /// </summary>
    public class ChoiceCountryEventArgs
    {
        public bool Visibility { get; set; }
        public string CountryCode { get; set; }
    }
}
