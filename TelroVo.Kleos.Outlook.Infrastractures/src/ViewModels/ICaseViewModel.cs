/*
 * Case data for binding: identity, name, description, reference, the chosen folder's name and ID,
 * and the hour and fee caps.
 */
namespace TelroVo.Kleos.Outlook.Infrastractures.ViewModels
{
    public interface ICaseViewModel
    {
        int ID { get; set; }
        string Name { get; set; }
        string Description { get; set; }
        string Reference { get; set; }
        string FolderName { get; set; }
        int FolderID { get; set; }
        double CapOnHours { get; set; }
        double CapOnFees { get; set; }
    }
}
