namespace TelroVo.Kleos.Outlook.Infrastructures.Services
{
    /// <summary>
    /// Immutable pair naming a cached entry: the group it belongs to and the parameters that
    /// produced it. Both values are stored as given, null included.
    /// </summary>
    public class CacheAccessoKeyStorage
    {
        private readonly string _groudpName;
        private readonly string _parameters;

        public CacheAccessoKeyStorage(string groupName, string parameters)
        {
            _groudpName = groupName;
            _parameters = parameters;
        }
        public string GroupName { get { return this._groudpName; } }
        public string Patameters { get { return this._parameters; } }
    }
}
