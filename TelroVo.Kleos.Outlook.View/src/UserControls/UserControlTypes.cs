namespace TelroVo.Kleos.Outlook.View.UserControls
{
    /// <summary>
    /// Kinds of request control; a name here is part of the template key that
    /// DataContextTemplateSelector looks up, e.g. "TextMultiSelectionRequest".
    /// </summary>
    public enum UserControlTypes
    {
        MultiSelection
    }
}
