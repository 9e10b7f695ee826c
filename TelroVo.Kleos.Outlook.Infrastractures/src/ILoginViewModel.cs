namespace TelroVo.Kleos.Outlook.Infrastractures
{
    /// <summary>
    /// The sign-in page; its name is also the key under which the login state is persisted.
    /// </summary>
    public interface ILoginViewModel : IViewModel
    {
    }
}
