/*
 * Base tree node for case and folder trees. It carries an ID, name, optional description and
 * folder name, plus an area-selection flag that spreads up to every BoxViewModel ancestor and down
 * to every BoxViewModel descendant. Two commands switch the description on and off. LoadChildren
 * is empty here, so children come only from subclasses or from direct additions to Children.
 */
using Prism.Commands;
using System.Collections.Generic;
using System.Linq;
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public class BoxViewModel : HierarchicalViewModel
    {
        private int _id;
        private string _name;
        private bool _thereIsDescription = false;
        private string _description;
        private string _folderName;
        private bool _isAreaSelected;

        public BoxViewModel(IHierarchicalViewModel parent = null, bool isLazyLoading = false) : base(parent, isLazyLoading)
        {
            // Both can-execute predicates return true, so these commands are always enabled.
            AddDescriptionToAttachmentCommand = new DelegateCommand(AddDescriptionToAttachment, () => (true));
            RemoveDescriptionToAttachmentCommand = new DelegateCommand(RemoveDescriptionToAttachment, () => (true));

        }

        public virtual int ID
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        public virtual string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }
        public virtual bool ThereIsDescription
        {
            get { return _thereIsDescription; }
            set { SetProperty(ref _thereIsDescription, value); }
        }
        public virtual string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        public virtual string FolderName
        {
            get { return _folderName; }
            set { SetProperty(ref _folderName, value); }
        }

        public bool IsAreaSelected
        {
            get { return _isAreaSelected; }
            set
            {
                // This guard ends the mutual recursion. For example, selecting child A sets its
                // parent, and the parent then syncs its children, which sets A again. That second
                // assignment returns here because the value already matches.
                if (_isAreaSelected == value)
                    return;

                SetProperty(ref _isAreaSelected, value);

                // Synchronize parents Selected area
                var parent = Parent as BoxViewModel;
                // Setting true on any node sets its topmost BoxViewModel ancestor, and that
                // ancestor then syncs its whole subtree. Selecting child A of a root therefore
                // also selects its sibling B. Clearing works the same way. The walk stops at the
                // first parent that is not a BoxViewModel.
                while (parent != null)
                {
                    parent.IsAreaSelected = value;
                    parent = parent.Parent as BoxViewModel;
                }

                //Synchronize childs Selected area
                SynchronizeChildrenAreaSelected(Children);
            }
        }
        public DelegateCommand AddDescriptionToAttachmentCommand { get; private set; }
        public DelegateCommand RemoveDescriptionToAttachmentCommand { get; private set; }
        /// <summary>
        /// Only BoxViewModel children are visited, so the subtrees under other child types, such as
        /// a lazy-loading placeholder, are skipped. Each child's own setter already recurses
        /// downward, so this explicit call walks the same nodes again, and the equality guard turns
        /// those repeat assignments into no-ops.
        /// </summary>
        private void SynchronizeChildrenAreaSelected(IList<IHierarchicalViewModel> items)
        {
            foreach (var child in items.OfType<BoxViewModel>())
            {
                child.IsAreaSelected = _isAreaSelected;
                SynchronizeChildrenAreaSelected(child.Children);
            }
        }

        public override void LoadChildren()
        {
        }

        private void AddDescriptionToAttachment()
        {
            ThereIsDescription = true;
        }

        /// <summary>
        /// The description text is cleared as well, so adding a description again starts from an
        /// empty string.
        /// </summary>
        private void RemoveDescriptionToAttachment()
        {
            ThereIsDescription = false;
            Description = string.Empty;
        }
    }
}
