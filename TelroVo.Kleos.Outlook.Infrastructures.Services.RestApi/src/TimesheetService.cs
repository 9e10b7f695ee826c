/*
 * Reads timesheet activity types, checks whether any time-based or flat type exists, saves a
 * timesheet activity and asks whether a cap is exceeded, each through a TimesheetManager endpoint
 * on the inherited helpers. The save call and the cap check both post a TimesheetInfo as the
 * request body and return the endpoint's boolean reply. No call depends on another's result inside
 * this class, so callers choose the order.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    /// <summary>
    /// Timesheet service
    /// </summary>
    public class TimesheetService : BaseAuthenticationService, ITimesheetService
    {
        /// <summary>
        /// Stored from the constructor, although no method here reads it. Requests rely on the base
        /// class instead.
        /// </summary>
        private IStatePersister _statePersister;
        /// <summary>
        ///  Constructor.
        /// </summary>
        /// <param name="statePersister"></param>
        /// <param name="restUriEnvironment"></param>
        public TimesheetService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment) : base(statePersister, restUriEnvironment)
        {
            _statePersister = statePersister;
        }

        /// <summary>
        /// Get TS activity types
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IList<TsActivityTypeInfo>> GetTSActivityTypes(CancellationToken cancellationToken)
        {
            // The reply is deserialized into an IList, so callers can index into it directly.
            return await GetAsync<IList<TsActivityTypeInfo>>("/TimesheetManager/GetTSActivityType", cancellationToken);
        }

        public async Task<bool> ContainsTSActivityTypeTimeBasedOrFlat(CancellationToken cancellationToken)
        {
            // A plain GET whose boolean reply is returned unchanged. No parameters are sent.
            return await GetAsync<bool>("/TimesheetManager/ContainsTSActivityTypeTimeBasedOrFlat", cancellationToken);
        }

        /// <summary>
        /// Save Timesheet
        /// </summary>
        /// <param name="activity"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<bool> SaveTimesheetActivity(TimesheetInfo activity, CancellationToken cancellationToken)
        {
            return await PostWKAsync<bool>("/TimesheetManager/SaveTimesheetActivity", activity, cancellationToken);
        }
        /// <summary>
        /// Takes the same TimesheetInfo type as SaveTimesheetActivity, so one activity object can
        /// be sent to both endpoints.
        /// </summary>
        public async Task<bool> IsCapExceeded(TimesheetInfo activity, CancellationToken cancellationToken)
        {
            return await PostWKAsync<bool>("/TimesheetManager/IsCapExceeded", activity, cancellationToken);
        }
    }
}
