/*
 * Shows a tree of TreeSelectorItem nodes as a row of drop-down lists, where each entry in
 * _currentPath supplies the choices for one list. When the user picks in a list,
 * pathSubItemSelector_SelectionChanged trims and extends the path and then sets SelectedItem. When
 * code sets SelectedItem, ReflectSelectedItem rebuilds the path by walking the item's parent
 * chain. Both directions share _flags, so neither one handles again the writes the other makes.
 * TreeSelectorItem keeps Parent in step with its Items collection, and the upward walk depends on
 * that.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using vsmPanel.Lib.Collections.Extensions;

namespace vsmPanel.Presentation.Controls
{
   public partial class TreeSelector : UserControl
   {
      public static readonly DependencyProperty SelectedItemProperty =
          DependencyProperty.Register("SelectedItem",
          typeof(TreeSelectorItem), typeof(TreeSelector),
          new UIPropertyMetadata(null, SelectedItemPropertyChanged));

      public TreeSelectorItem SelectedItem {
         get { return (TreeSelectorItem)GetValue(SelectedItemProperty); }
         set { SetValue(SelectedItemProperty, value); }
      }

      /// <summary>
      /// Runs on every change of SelectedItem, whether from code or a list pick. IsLeafSelected
      /// becomes true only for a non-null item with no children, the routed event carries the old
      /// and new values, and the path is then rebuilt.
      /// </summary>
      private static void SelectedItemPropertyChanged(DependencyObject obj,
          DependencyPropertyChangedEventArgs e) {
         TreeSelector ut = (TreeSelector)obj;
         TreeSelectorItem item = e.NewValue as TreeSelectorItem;
         ut.SetValue(IsLeafSelectedProperty, (item != null) && (item.Items.Count == 0));
         ut.RaiseSelectionChangedEvent(e.OldValue, e.NewValue);
         ut.ReflectSelectedItem();
      }

      /// <summary>
      /// Reuses ItemsControl's ItemTemplate property under the CLR name ItemTemplate; its value is
      /// copied onto each list when that list initializes.
      /// </summary>
      public static readonly DependencyProperty SubItemTemplateProperty =
          ItemsControl.ItemTemplateProperty.AddOwner(typeof(TreeSelector), new UIPropertyMetadata(null));

      public System.Windows.DataTemplate ItemTemplate {
         get { return (System.Windows.DataTemplate)GetValue(SubItemTemplateProperty); }
         set { SetValue(SubItemTemplateProperty, value); }
      }

      /// <summary>
      /// Registered as attached so it can be set both on this control and on each list;
      /// pathSubItemSelector_Initialized copies the control's value to every list.
      /// </summary>
      public static readonly DependencyProperty SelectionBoxItemTemplateProperty =
          DependencyProperty.RegisterAttached("SelectionBoxItemTemplate",
          typeof(System.Windows.DataTemplate), typeof(TreeSelector), new UIPropertyMetadata(null));

      public static System.Windows.DataTemplate GetSelectionBoxItemTemplate(DependencyObject obj) {
         return (System.Windows.DataTemplate)obj.GetValue(SelectionBoxItemTemplateProperty);
      }

      public static void SetSelectionBoxItemTemplate(DependencyObject obj, System.Windows.DataTemplate value) {
         obj.SetValue(SelectionBoxItemTemplateProperty, value);
      }

      public static readonly DependencyProperty IsLeafSelectedProperty =
          DependencyProperty.Register("IsLeafSelected", typeof(bool), typeof(TreeSelector),
          new UIPropertyMetadata(false));

      /// <summary>
      /// Has no setter; SelectedItemPropertyChanged writes it through SetValue.
      /// </summary>
      public bool IsLeafSelected {
         get { return (bool)GetValue(IsLeafSelectedProperty); }
      }

      public static readonly DependencyProperty ItemTemplateSelectorProperty =
          ItemsControl.ItemTemplateSelectorProperty.AddOwner(typeof(TreeSelector), new UIPropertyMetadata(null));

      public System.Windows.Controls.DataTemplateSelector ItemTemplateSelector {
         get { return (System.Windows.Controls.DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
         set { SetValue(ItemTemplateSelectorProperty, value); }
      }

      public static readonly RoutedEvent SelectionChangedEvent =
          EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble,
          typeof(SelectionChangedEventHandler), typeof(TreeSelector));


      public event SelectionChangedEventHandler SelectionChanged {
         add { AddHandler(SelectionChangedEvent, value); }
         remove { RemoveHandler(SelectionChangedEvent, value); }
      }

      /// <summary>
      /// Both arrays always hold exactly one entry, which may be null, so the first selection
      /// reports a removed item of null.
      /// </summary>
      void RaiseSelectionChangedEvent(object oldItem, object newItem) {
         var eventArgs = new SelectionChangedEventArgs(SelectionChangedEvent, new object[] { oldItem }, new object[] { newItem });
         RaiseEvent(eventArgs);
      }

      public TreeSelectorItem RootItem {
         get { return _root; }
      }


      #region Private Members

      /// <summary>
      /// Entries shown by pathSelector, from the root down; each entry's SelectedItem is the choice
      /// made in that entry's list.
      /// </summary>
      private ObservableCollection<TreeSelectorItem> _currentPath = new ObservableCollection<TreeSelectorItem>();
      /// <summary>
      /// Hidden top node whose Items are the first list's choices; ReflectSelectedItem stops its
      /// upward walk when it reaches this node.
      /// </summary>
      private TreeSelectorItem _root = new TreeSelectorItem();

      #endregion

      #region Constructors
      public TreeSelector() {
         InitializeComponent();
         pathSelector.ItemsSource = _currentPath;
         pathSelector.DataContext = this;
         // Putting the root in the path here means the first list exists before anything is
         // selected.
         ResetPath();
         var itemTemplate = (System.Windows.DataTemplate)FindResource("defaultItemTemplate");
         ItemTemplate = itemTemplate;
         // The default template serves both as the list item template and as the selection box
         // template.
         SetSelectionBoxItemTemplate(this, itemTemplate);
      }
      #endregion

      /// <summary>
      /// ReflectingSelectedItem is set while the path is rebuilt from SelectedItem;
      /// CommittingSelectedItem is set while a list pick updates the path and SelectedItem.
      /// </summary>
      [Flags]
      enum Flags {
         None = 0x00,
         ReflectingSelectedItem = 0x01,
         CommittingSelectedItem = 0x02,
      }

      Flags _flags;


      private void pathSubItemSelector_SelectionChanged(object sender, SelectionChangedEventArgs e) {
         // Selections caused by ReflectSelectedItem writing SelectedItem on path entries are
         // ignored, so they are not committed back as user picks.
         if ((_flags & Flags.ReflectingSelectedItem) != 0) {
            return;
         }

         // Events with no added item, such as those from clearing a list's selection, change
         // nothing.
         if ((e.AddedItems != null) && (e.AddedItems.Count > 0)) {
            _flags |= Flags.CommittingSelectedItem;

            // The list's DataContext is the path entry whose children it shows, and the added item
            // is the chosen child.
            TreeSelectorItem oldItem = ((FrameworkElement)sender).DataContext as TreeSelectorItem;
            TreeSelectorItem newItem = e.AddedItems[0] as TreeSelectorItem;
            if (oldItem != null) {
               // Entries below oldItem are dropped, with each one's SelectedItem cleared first.
               // For example, with the path root, A, B, a pick in A's list removes B and leaves
               // root, A.
               int oldItemIndex = _currentPath.IndexOf(oldItem) + 1;
               while (oldItemIndex < _currentPath.Count) {
                  _currentPath[oldItemIndex].SelectedItem = null;
                  _currentPath.RemoveAt(oldItemIndex);
               }

               if (newItem != null) {
                  // Only a chosen item with children gets a path entry, because a leaf offers no
                  // choices for a further list.
                  if (newItem.Items.Any()) {
                     _currentPath.Add(newItem);
                  }

                  SelectedItem = newItem;
               }
               else {
                  // If the added item is not a TreeSelectorItem, the list's own entry becomes
                  // SelectedItem.
                  SelectedItem = oldItem;
               }
            }

            _flags &= ~Flags.CommittingSelectedItem;
         }
      }

      private void pathSubItemSelector_Initialized(object sender, EventArgs e) {
         var comboBox = (sender as ComboBox);
         if (comboBox != null) {
            // These values are copied once per list at initialization, so later changes on the
            // control do not reach lists that already exist.
            SetSelectionBoxItemTemplate(comboBox, GetSelectionBoxItemTemplate(this));
            comboBox.ItemTemplate = ItemTemplate;
            comboBox.ItemTemplateSelector = ItemTemplateSelector;
         }
      }

      private void ReflectSelectedItem() {
         // During a list pick, the commit has already updated the path itself.
         if ((_flags & Flags.CommittingSelectedItem) != 0) {
            return;
         }

         _flags |= Flags.ReflectingSelectedItem;
         ResetPath();

         var items = new List<TreeSelectorItem>();
         TreeSelectorItem selectedItem = SelectedItem;
         if (selectedItem != null && selectedItem.Items.Any()) {
            items.Add(selectedItem);
         }

         // For example, with root, A, B and leaf C, selecting C sets B.SelectedItem to C,
         // A.SelectedItem to B and root.SelectedItem to A, and gathers B then A; C is skipped
         // because it has no children.
         TreeSelectorItem item = selectedItem;
         while (item != null) {
            if (item.Parent != null) {
               item.Parent.SelectedItem = item;
               // The root is not gathered, since ResetPath has already put it first; the walk also
               // ends when an item has no parent.
               if (item.Parent == _root) {
                  break;
               }

               items.Add(item.Parent);
            }

            item = item.Parent;
         }

         // Items were gathered bottom-up, so reversing them appends them in root-to-leaf order
         // after the root, giving root, A, B in the example.
         foreach (TreeSelectorItem ti in items.Reverse<TreeSelectorItem>()) {
            _currentPath.Add(ti);
         }

         _flags &= ~Flags.ReflectingSelectedItem;
      }

      private void ResetPath() {
         // Each current entry's SelectedItem is cleared before the path is emptied, so nodes
         // leaving the path keep no stale choice. Afterwards only the root remains.
         _currentPath.ForEach(item => { item.SelectedItem = null; });
         _currentPath.Clear();
         _currentPath.Add(_root);
      }
   }

   /// <summary>
   /// Tree node holding an arbitrary Value, its children and the child currently chosen under it.
   /// </summary>
   public class TreeSelectorItem : DependencyObject
   {
      public static readonly DependencyProperty ParentProperty =
          DependencyProperty.Register("Parent", typeof(TreeSelectorItem), typeof(TreeSelectorItem),
          new UIPropertyMetadata(null));

      /// <summary>
      /// Has no setter; only the Items change handler in the constructor writes it.
      /// </summary>
      public TreeSelectorItem Parent {
         get { return (TreeSelectorItem)GetValue(ParentProperty); }
      }

      public static readonly DependencyProperty SelectedItemProperty =
          DependencyProperty.Register("SelectedItem", typeof(TreeSelectorItem), typeof(TreeSelectorItem),
          new UIPropertyMetadata(null));

      public TreeSelectorItem SelectedItem {
         get { return (TreeSelectorItem)GetValue(SelectedItemProperty); }
         set { SetValue(SelectedItemProperty, value); }
      }

      public static readonly DependencyProperty ValueProperty =
          DependencyProperty.Register("Value", typeof(object), typeof(TreeSelectorItem),
          new UIPropertyMetadata(null));

      public object Value {
         get { return GetValue(ValueProperty); }
         set { SetValue(ValueProperty, value); }
      }
      public TreeSelectorItem() {
         // Keeps each child's Parent in step with Items: removed or replaced children lose their
         // Parent, and added ones get this node. Other actions, such as Move or Reset, leave
         // Parent values unchanged.
         _items.CollectionChanged += (sender, e) => {
            if (e.Action == NotifyCollectionChangedAction.Remove || e.Action == NotifyCollectionChangedAction.Replace) {
               foreach (TreeSelectorItem item in e.OldItems) {
                  item.SetValue(ParentProperty, null);
               }
            }
            if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace) {
               foreach (TreeSelectorItem item in e.NewItems) {
                  item.SetValue(ParentProperty, this);
               }
            }
         };
      }

      private ObservableCollection<TreeSelectorItem> _items = new ObservableCollection<TreeSelectorItem>();
      public ObservableCollection<TreeSelectorItem> Items {
         get { return _items; }
      }
   }
}
