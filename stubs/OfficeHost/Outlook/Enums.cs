// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: the enums the add-in names, with the members it uses (plus the few default folders and modules a host
// needs to build a profile and switch modules). Values the add-in relies on (OlMailRecipientType, used as int)
// follow Outlook's numbering.
namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType
    {
        olMailItem = 0
    }

    public enum OlDefaultFolders
    {
        olFolderDeletedItems = 3,
        olFolderOutbox = 4,
        olFolderSentMail = 5,
        olFolderInbox = 6,
        olFolderDrafts = 16
    }

    public enum OlImportance
    {
        olImportanceLow = 0,
        olImportanceNormal = 1,
        olImportanceHigh = 2
    }

    /// <summary>The add-in compares Recipient.Type (an int) with these values: To 1, CC 2, BCC 3.</summary>
    public enum OlMailRecipientType
    {
        olOriginator = 0,
        olTo = 1,
        olCC = 2,
        olBCC = 3
    }

    public enum OlUserPropertyType
    {
        olYesNo = 6
    }

    public enum OlNavigationModuleType
    {
        olModuleMail = 0,
        olModuleCalendar = 1,
        olModuleContacts = 2
    }

    public enum OlAddressEntryUserType
    {
        olExchangeUserAddressEntry = 0,
        olExchangeRemoteUserAddressEntry = 5,
        olSmtpAddressEntry = 30
    }

    /// <summary>The stand-in writes one format for SaveAs: see MailItem.SaveAs.</summary>
    public enum OlSaveAsType
    {
        olMSGUnicode = 9
    }

    public enum OlCategoryColor
    {
        olCategoryColorNone = -1,
        olCategoryColorBlue = 8
    }

    public enum OlCategoryShortcutKey
    {
        olCategoryShortcutKeyNone = 0
    }

    public enum OlAttachmentType
    {
        olByValue = 1,
        olEmbeddeditem = 5
    }

    public enum OlInspectorClose
    {
        olSave = 0,
        olDiscard = 1,
        olPromptForSave = 2
    }
}
