// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: the session (NameSpace) with its stores, accounts, current user and categories, all in memory.
// A profile has one account and one default store named after the account's SMTP address; the store holds the
// default folders Inbox, Drafts, Sent Items, Deleted Items and Outbox under its root folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class NameSpace
    {
        internal NameSpace(OutlookInstance instance, string userName, string smtpAddress)
        {
            Application = instance.Application;
            var store = new Store(instance, smtpAddress);
            Stores = new Stores(new[] { store });
            CurrentUser = new Recipient(instance, userName, smtpAddress, (int)OlMailRecipientType.olOriginator);
            Accounts = new Accounts(new[] { new Account(userName, smtpAddress, store, CurrentUser) });
            Categories = new Categories();
        }

        public Application Application { get; }

        public Stores Stores { get; }

        public Accounts Accounts { get; }

        /// <summary>The profile's user, as a Recipient.</summary>
        public Recipient CurrentUser { get; }

        public Categories Categories { get; }

        internal Account DefaultAccount => Accounts[1];
    }

    public class Stores : IEnumerable
    {
        private readonly List<Store> _items;

        internal Stores(IEnumerable<Store> stores) => _items = stores.ToList();

        public int Count => _items.Count;

        /// <summary>1-based index, or the store's display name.</summary>
        public Store this[object Index] => Index is string name
            ? _items.First(s => string.Equals(s.DisplayName, name, StringComparison.OrdinalIgnoreCase))
            : _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Store
    {
        /// <summary>PR_IPM_SENTMAIL_ENTRYID: the store property holding the binary EntryID of its sent-items folder.</summary>
        internal const string SentMailEntryIdTag = "http://schemas.microsoft.com/mapi/proptag/0x35E40102";

        private readonly Dictionary<OlDefaultFolders, Folder> _defaultFolders = new Dictionary<OlDefaultFolders, Folder>();
        private readonly Folder _root;

        internal Store(OutlookInstance instance, string displayName)
        {
            DisplayName = displayName;
            StoreID = instance.NewId("57");
            FilePath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Outlook", displayName + ".ost");
            _root = new Folder(instance, this, null, displayName);
            foreach (var (kind, name) in new[]
            {
                (OlDefaultFolders.olFolderInbox, "Inbox"),
                (OlDefaultFolders.olFolderDrafts, "Drafts"),
                (OlDefaultFolders.olFolderSentMail, "Sent Items"),
                (OlDefaultFolders.olFolderDeletedItems, "Deleted Items"),
                (OlDefaultFolders.olFolderOutbox, "Outbox"),
            })
            {
                _defaultFolders[kind] = _root.Folders.AddFolder(name);
            }

            PropertyAccessor = new PropertyAccessor(tag => tag == SentMailEntryIdTag
                ? PropertyAccessor.HexToBinary(_defaultFolders[OlDefaultFolders.olFolderSentMail].EntryID)
                : null);
        }

        public string DisplayName { get; }

        /// <summary>A name only: the stand-in keeps the store in memory.</summary>
        public string FilePath { get; }

        public string StoreID { get; }

        public PropertyAccessor PropertyAccessor { get; }

        public Folder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            if (_defaultFolders.TryGetValue(FolderType, out var folder))
            {
                return folder;
            }

            throw new System.Runtime.InteropServices.COMException($"The store '{DisplayName}' has no default folder {FolderType}.");
        }

        public Folder GetRootFolder() => _root;
    }

    public class Accounts : IEnumerable
    {
        private readonly List<Account> _items;

        internal Accounts(IEnumerable<Account> accounts) => _items = accounts.ToList();

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public Account this[object Index] => _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Account
    {
        internal Account(string userName, string smtpAddress, Store deliveryStore, Recipient currentUser)
        {
            UserName = userName;
            SmtpAddress = smtpAddress;
            DeliveryStore = deliveryStore;
            CurrentUser = currentUser;
        }

        public string UserName { get; }

        public string SmtpAddress { get; }

        /// <summary>The store where the account's mail is delivered and sent mail is filed.</summary>
        public Store DeliveryStore { get; }

        public Recipient CurrentUser { get; }
    }

    public class Categories : IEnumerable
    {
        private readonly List<Category> _items = new List<Category>();

        internal Categories()
        {
        }

        public int Count => _items.Count;

        /// <summary>By name (null when there is no such category) or by 1-based index.</summary>
        public Category this[object Index] => Index is string name
            ? _items.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
            : _items[Convert.ToInt32(Index) - 1];

        public Category Add(string Name, object Color = null, object ShortcutKey = null)
        {
            if (this[Name] != null)
            {
                throw new System.Runtime.InteropServices.COMException($"The category '{Name}' already exists.");
            }

            var category = new Category(
                Name,
                Color is OlCategoryColor color ? color : OlCategoryColor.olCategoryColorNone,
                ShortcutKey is OlCategoryShortcutKey key ? key : OlCategoryShortcutKey.olCategoryShortcutKeyNone);
            _items.Add(category);
            return category;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Category
    {
        internal Category(string name, OlCategoryColor color, OlCategoryShortcutKey shortcutKey)
        {
            Name = name;
            Color = color;
            ShortcutKey = shortcutKey;
        }

        public string Name { get; }

        public OlCategoryColor Color { get; }

        public OlCategoryShortcutKey ShortcutKey { get; }
    }
}
