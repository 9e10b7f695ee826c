namespace TelroVo.Core.Outlook.Model
{
    /// <summary>
    /// Billing item shown by IBillingItemViewModel. None of its fields is read or set.
    /// </summary>
    public class BillingItemInfo
    {
    }
}
