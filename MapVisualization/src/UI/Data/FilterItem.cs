using Synoro.Products.TourPlanner.MapVisualization.Data;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Synoro.Products.TourPlanner.MapVisualization.UI.Data
{
    /// <summary>
    /// Implements the list filter item, representing multiple nodes or 
    /// vehicles. 
    /// 
    /// Has internally stored properties for item states (checked, unchecked,
    /// some unchecked).
    /// </summary>
    public class FilterItem : FrameworkElement
    {
        public static readonly DependencyProperty ParentItemProperty =
            DependencyProperty.Register("ParentItem", typeof(FilterItem), typeof(FilterItem), new PropertyMetadata(null));
        public static readonly DependencyProperty ItemNameProperty =
            DependencyProperty.Register("ItemName", typeof(string), typeof(FilterItem), new PropertyMetadata(""));
        public static readonly DependencyProperty IsCheckedProperty =
            DependencyProperty.Register("IsChecked", typeof(bool?), typeof(FilterItem), new PropertyMetadata(true));

        /// <summary>
        /// Constructors, initializes the items as checked
        /// </summary>
        public FilterItem()
        {
            // Every item starts checked, with no parent and no sub items.
            ParentItem = null;
            SubItems = new ObservableCollection<FilterItem>();
            IsChecked = true;
            Name = "";
        }

        /// <summary>
        /// Dependency property for parent
        /// </summary>
        public FilterItem ParentItem
        {
            get { return (FilterItem)GetValue(ParentItemProperty); }
            set { SetValue(ParentItemProperty, value); }
        }

        /// <summary>
        /// Dependency property for name
        /// </summary>
        public string ItemName
        {
            get { return (string)GetValue(ItemNameProperty); }
            set { SetValue(ItemNameProperty, value); }
        }

        /// <summary>
        /// Dependency property for content
        /// </summary>
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

        // Reference item
        public IFilterItem TheItem { get; set; }

        /// <summary>
        /// The colour mark is shown for tours only, which carry the map colour.
        /// </summary>
        public Visibility ColorVisibility
        {
            get { return TheItem is Tour ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// A tour shows its time span, any other item its name.
        /// </summary>
        public string ItemToolTip
        {
            get
            {
                var tour = TheItem as Tour;
                return tour == null ? ItemName : string.Format("{0}: {1:g} - {2:g}", ItemName, tour.StartingDate, tour.CompletionDate);
            }
        }

        /// <summary>
        /// Holds a collection of subitems
        /// </summary>
        public ObservableCollection<FilterItem> SubItems { get; set; }

        /// <summary>
        /// Internal handler: adapts its own state to the new state given
        /// and forwards the change to all sub items (and their sub items
        /// and so on).
        /// </summary>
        /// <param name="newState"></param>
        public void ChangeState(bool newState)
        {
            // adapt own state
            IsChecked = newState;

            // set reference
            if (this.TheItem != null)
                this.TheItem.IsEnabled = newState;

            // forward change to all subitems
            foreach (FilterItem item in SubItems)
            {
                item.ChangeState(newState);
            }

            // notify parent about new state
            if (ParentItem != null)
                ParentItem.CheckDownState();
        }

        /// <summary>
        /// Internal handler. Goes down the tree to query the actual checking states 
        /// of all children. Sets its own state based on what it can find
        /// </summary>
        private void CheckDownState()
        {
            bool isFirstNode = true;

            // Buffer value to store the first encountered boolean value
            bool previousValue = false;

            // Buffer to store whether the children's states are mixed
            bool isParent = false;

            // Iterate over all children
            foreach (FilterItem child in SubItems)
            {
                if (isFirstNode)
                {
                    // Have to do this because we have no value to compare to
                    if (child.IsChecked == null)
                    {
                        IsChecked = null;
                        isParent = true;
                        break;
                    }

                    isFirstNode = false;
                    previousValue = child.IsChecked.Value;
                }
                else
                {
                    if ((child.IsChecked == null) || (previousValue != child.IsChecked.Value))
                    {
                        IsChecked = null;
                        isParent = true;
                        break;
                    }
                }
            }

            // If the children's states are not mixed, take over their common state
            if (!isParent)
            {
                // Here all children share one state, so it is copied and the recount continues up
                // the tree.
                IsChecked = previousValue;

                // set reference
                if (this.TheItem != null)
                    this.TheItem.IsEnabled = previousValue;
            }
            else
            {
                // Set reference to true as well even if the state is 
                // not set explicitly
                if (this.TheItem != null)
                    this.TheItem.IsEnabled = true;
            }
            
            // if there is a parent, notify having done that
            if (ParentItem != null)
                ParentItem.CheckDownState();
        }
    }
}
