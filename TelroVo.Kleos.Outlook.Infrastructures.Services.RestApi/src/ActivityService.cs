/*
 * Wraps a set of activity endpoints (appointments, tasks, office members and activity owners) as
 * async methods on top of the inherited request helpers. Read calls go through GetAsync with a
 * fixed route, and create calls go through PostWKAsync with the model object as the request body.
 * The class holds no state of its own: both constructor arguments are handed straight to
 * BaseAuthenticationService, and each method is a single independent request.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using TelroVo.Core.Outlook.Model;
using TelroVo.Kleos.Outlook.Infrastractures;
using TelroVo.Kleos.Outlook.Infrastructures;

namespace TelroVo.Kleos.Outlook.Infrastructures.Services.RestApi
{
    public class ActivityService : BaseAuthenticationService, IActivityService
    {
        /// <summary>
        /// Only forwards the persister and URI environment to the base class. No field is kept
        /// here, unlike some sibling services.
        /// </summary>
        public ActivityService(IStatePersister statePersister, IRestUriEnvironment restUriEnvironment)
                                  : base(statePersister, restUriEnvironment) { }

        public async Task<AppointmentTypeInfos> GetAppointmentTypes(CancellationToken cancellationToken)
        {
            return await GetAsync<AppointmentTypeInfos>("/ActivitiesManager/GetAppointmentTypes", cancellationToken);
        }

        /// <summary>
        /// The appointment object is the request body, and the boolean the endpoint sends back is
        /// returned unchanged. CreateTask below follows the same pattern with TaskData.
        /// </summary>
        public async Task<bool> CreateAppointment(AppointmentData appointment, CancellationToken cancellationToken)
        {
            return await PostWKAsync<bool>("/ActivitiesManager/CreateAppointment", appointment, cancellationToken);
        }

        /// <summary>
        /// The office member list is deserialized straight into
        /// IEnumerable&lt;OfficeMemberInfo&gt;. Nothing is trimmed or filtered here, so the caller
        /// gets whatever the endpoint returns.
        /// </summary>
        public async Task<IEnumerable<OfficeMemberInfo>> GetOfficeMembers(CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<OfficeMemberInfo>>("/ActivitiesManager/GetOfficeMembers", cancellationToken);
        }

        public async Task<TaskTypeInfos> GetTaskTypes(CancellationToken cancellationToken)
        {
            return await GetAsync<TaskTypeInfos>("/ActivitiesManager/GetTaskTypes", cancellationToken);
        }

        public async Task<IEnumerable<TaskState>> GetTaskStates(CancellationToken cancellationToken)
        {
            return await GetAsync<IEnumerable<TaskState>>("/ActivitiesManager/GetTaskStates", cancellationToken);
        }

        public async Task<bool> CreateTask(TaskData task, CancellationToken cancellationToken)
        {
            return await PostWKAsync<bool>("/ActivitiesManager/CreateTask", task, cancellationToken);
        }


        public async Task<ActivityOwnersInfos> GetActivityOwners(CancellationToken cancellationToken)
        {
            return await GetAsync<ActivityOwnersInfos>("/ActivitiesManager/GetActivityOwners", cancellationToken);
        }
        /// <summary>
        /// Returns the same ActivityOwnersInfos type as GetActivityOwners but reads a separate
        /// route. Callers choose between the two by endpoint, not by any parameter.
        /// </summary>
        public async Task<ActivityOwnersInfos> GetActivityOwnersforBookActivityandFollowUp(CancellationToken cancellationToken)
        {
            return await GetAsync<ActivityOwnersInfos>("/ActivitiesManager/GetActivityOwnersforBookActivityandFollowUp", cancellationToken);
        }
    }
}
