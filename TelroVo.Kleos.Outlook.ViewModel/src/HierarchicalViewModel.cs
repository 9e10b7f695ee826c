/*
 * Base for lazily loaded tree nodes. When lazy loading is on, a placeholder child stands in until
 * IsExpanded is first set. At that point the placeholder is removed and the subclass's
 * LoadChildren fills Children. Expanding a node also expands every ancestor in turn.
 * ToFlattenedStructure yields this node and its descendants through the Traverse helper,
 * optionally filtered.
 */
using TelroVo.Kleos.Outlook.Infrastractures.ViewModels;
using TelroVo.Kleos.Outlook.ViewModel.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TelroVo.Kleos.Outlook.ViewModel
{
    public abstract class HierarchicalViewModel : ViewModelBase, IHierarchicalViewModel
    {
        private readonly IHierarchicalViewModel _parent = null;
        private readonly ObservableCollection<IHierarchicalViewModel> _children =
            new ObservableCollection<IHierarchicalViewModel>();

        private bool _isExpanded = false;
        private bool _isSelected = false;
        /// <summary>
        /// Holds the placeholder so that IsExpanded can recognise it by comparing with Equals.
        /// </summary>
        private HierarchicalViewModel _fakeItem;

        public HierarchicalViewModel(IHierarchicalViewModel parent = null, bool isLazyLoading = false)
        {
            _parent = parent;

            IsLazyLoading = isLazyLoading;

            // The placeholder gives the node one child before any real children are loaded.
            if (IsLazyLoading)
            {
                _fakeItem = new FakeHierarchicalViewModel();
                _children.Add(_fakeItem);
            }

        }
        public ObservableCollection<IHierarchicalViewModel> Children
        {
            get { return _children; }
        }

        public bool IsLazyLoading { get; private set; }

        public bool IsExpanded
        {
            get { return _isExpanded; }

            set
            {
                SetProperty(ref _isExpanded, value);

                // Each parent's setter repeats this step for its own parent, so expansion climbs
                // to the root. Collapsing does not spread upward.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;
                // Loadchildren in accordance with  IsLazyLoading

                if (IsLazyLoading && (Children.Count == 1 && Children[0].Equals(_fakeItem)))
                {
                    // The placeholder is removed first so that it is not left ahead of the loaded
                    // children.
                    Children.RemoveAt(0);
                    LoadChildren();
                }

            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public IHierarchicalViewModel Parent
        {
            get { return _parent; }
        }

        public IEnumerable<IHierarchicalViewModel> ToFlattenedStructure(Func<IHierarchicalViewModel, bool> predicate)
        {
            // The cast requires every descendant to derive from HierarchicalViewModel. An
            // unexpanded lazy node contributes its placeholder to the result.
            IEnumerable<HierarchicalViewModel> flattenedStructure = new[] { this }.Traverse(p => p.Children.Select(s => (HierarchicalViewModel)s));

            return predicate != null ? flattenedStructure.Where(predicate) : flattenedStructure;
        }

        public abstract void LoadChildren();

        /// <summary>
        /// The placeholder is created without lazy loading and loads nothing, so it never has
        /// children of its own.
        /// </summary>
        private class FakeHierarchicalViewModel : HierarchicalViewModel
        {
            public FakeHierarchicalViewModel() : base(null, false) {}
            public override void LoadChildren() { }// Do nothing
        }
    }
}
