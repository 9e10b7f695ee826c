using System;
using System.Collections.Generic;

namespace TelroVo.Kleos.Outlook.ViewModel.Events
{
    /// <summary>
    /// Payload AppointmentCreatedEventArgs.
    /// </summary>
    public class AppointmentCreatedEvent { }

    /// <summary>
    /// Payload TaskCreatedEventArgs.
    /// </summary>
    public class TaskCreatedEvent { }

    /// <summary>
    /// Payload ActivityBookedEventArgs.
    /// </summary>
    public class ActivityBookedEvent { }

    /// <summary>
    /// Payload FollowUpCreatedEventArgs.
    /// </summary>
    public class FollowUpCreatedEvent { }

    /// <summary>
    /// Payload MultipleEntityEventArgs: what the next-steps wizard saved.
    /// </summary>
    public class MultipleEntityEvent { }

    public class CreatedEntityEventArgs
    {
        public DateTime? CreationTime { get; set; }
    }

    public class AppointmentCreatedEventArgs : CreatedEntityEventArgs { }

    public class TaskCreatedEventArgs : CreatedEntityEventArgs { }

    public class ActivityBookedEventArgs : CreatedEntityEventArgs { }

    public class FollowUpCreatedEventArgs : CreatedEntityEventArgs { }

    public class MultipleEntityEventArgs
    {
        /// <summary>
        /// Keyed by view model name ("AppointmentViewModel", "TaskViewModel",
        /// "BookActivityViewModel"): true when that entity was saved.
        /// </summary>
        public IDictionary<string, bool> SavedEntity { get; set; } = new Dictionary<string, bool>();
    }
}
