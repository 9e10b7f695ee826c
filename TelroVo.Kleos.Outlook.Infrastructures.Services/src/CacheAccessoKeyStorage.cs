/*
 * Holds an immutable pair of a group name and a parameters string. It is the element type that
 * ICacheAbleService.Keys exposes.
 */
namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    public class CacheAccessoKeyStorage
    {
        private readonly string _groupName;
        private readonly string _parameters;

        /// <summary>
        /// Both values are stored as given, with no null or empty check.
        /// </summary>
        public CacheAccessoKeyStorage(string groupName, string parameters)
        {
            _groupName = groupName;
            _parameters = parameters;
        }
        public string GroupName { get { return this._groupName; } }
        public string Parameters { get { return this._parameters; } }
    }
}
