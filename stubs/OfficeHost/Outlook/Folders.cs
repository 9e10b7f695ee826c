// Plain stand-in of the Outlook object model (Microsoft.Office.Interop.Outlook) for running the add-in without
// its host: folders, their subfolders and their items, in memory. Items.ItemAdd is raised whenever an item
// arrives in the folder (MailItem.Send into Sent Items, MailItem.Save into Drafts, MailItem.Move).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Folder
    {
        private readonly Folder _parent;

        internal Folder(OutlookInstance instance, Store store, Folder parent, string name)
        {
            Instance = instance;
            Store = store;
            _parent = parent;
            Name = name;
            EntryID = instance.NewId("F0");
            Folders = new Folders(this);
            Items = new Items(instance);
        }

        internal OutlookInstance Instance { get; }

        public string Name { get; }

        public string EntryID { get; }

        public Store Store { get; }

        /// <summary>"\\store\Inbox" for a default folder, "\\store" for the root.</summary>
        public string FullFolderPath => _parent == null ? @"\\" + Name : _parent.FullFolderPath + @"\" + Name;

        public Folders Folders { get; }

        public Items Items { get; }
    }

    public class Folders : IEnumerable
    {
        private readonly Folder _owner;
        private readonly List<Folder> _items = new List<Folder>();

        internal Folders(Folder owner) => _owner = owner;

        public int Count => _items.Count;

        /// <summary>1-based index, or the folder's name.</summary>
        public Folder this[object Index] => Index is string name
            ? _items.First(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase))
            : _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.GetEnumerator();

        internal Folder AddFolder(string name)
        {
            var folder = new Folder(_owner.Instance, _owner.Store, _owner, name);
            _items.Add(folder);
            return folder;
        }
    }

    public class Items : IEnumerable
    {
        private readonly OutlookInstance _instance;
        private readonly List<object> _items = new List<object>();

        internal Items(OutlookInstance instance) => _instance = instance;

        /// <summary>Raised with the item when it arrives in the folder.</summary>
        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public int Count => _items.Count;

        /// <summary>1-based, as Outlook's collections.</summary>
        public object this[object Index] => _items[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => _items.ToList().GetEnumerator();

        internal void Arrived(object item)
        {
            _items.Add(item);
            _instance.Raise(ItemAdd, handler => handler(item));
        }

        internal void Left(object item) => _items.Remove(item);
    }
}
