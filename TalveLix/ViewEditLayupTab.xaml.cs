/*
 * Code-behind for a WPF user control that shows a layup tree and passes button clicks and keyboard
 * shortcuts to static helpers on ViewModelStaticMethods, each given the owning panel's view model.
 * Handlers read the tree's current item from LayupTreeView.SelectedItem as a LayupItem, and those
 * acting on a "similar" group do nothing when no item is selected. A right-button press counts
 * checked items in AddPath.Instance's view model down to three levels. When at most one is
 * checked, it selects the row under the cursor, then installs a freshly built context menu on the
 * tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace TalveLix
{
    /// <summary>
    ///     Interaction logic for ViewEditLayupTab.xaml
    /// </summary>
    public partial class ViewEditLayupTab : UserControl
    {
        /// <summary>
        /// Set once in the constructor; its ViewModel is the one every helper call in this control
        /// works on.
        /// </summary>
        private readonly AddPathPanel parentPanel;

        public ViewEditLayupTab(AddPathPanel parent)
        {
            parentPanel = parent;
            InitializeComponent();
        }

        private void UnselectAll_Click(object sender, RoutedEventArgs e)
        {
            // With no selected item there is no reference item to compare against, so the click
            // does nothing.
            if (LayupTreeView.SelectedItem == null)
            {
                return;
            }
            ViewModelStaticMethods.DoUnSelectAllSimilar((LayupItem)LayupTreeView.SelectedItem, parentPanel.ViewModel);
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (LayupTreeView.SelectedItem == null)
            {
                return;
            }
            ViewModelStaticMethods.DoSelectAllSimilar((LayupItem)LayupTreeView.SelectedItem, parentPanel.ViewModel);
        }

        private void InvertSelection_Click(object sender, RoutedEventArgs e)
        {
            if (LayupTreeView.SelectedItem == null)
            {
                return;
            }
            ViewModelStaticMethods.DoInvertSelect((LayupItem)LayupTreeView.SelectedItem, parentPanel.ViewModel);
        }

        private void ShowSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            // The show, hide, suppress and clear actions take only the view model, so they run
            // without any selected tree item.
            ViewModelStaticMethods.DoShowMultiple(parentPanel.ViewModel);
        }

        private void HideSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModelStaticMethods.DoHideMultiple(parentPanel.ViewModel);
        }

        private void SupressSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModelStaticMethods.DoSupressMultiple(parentPanel.ViewModel);
        }

        private void UnSupressSelectedButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModelStaticMethods.DoUnSupressMultiple(parentPanel.ViewModel);
        }

        private void ClearSelection_Click(object sender, RoutedEventArgs e)
        {
            ViewModelStaticMethods.DoClearSelection(parentPanel.ViewModel);
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard.IsKeyDown reads the live key state rather than e.Key, so the chord matches
            // whichever of its keys arrives last. Only left Ctrl counts, and several of these
            // blocks can run in the same key event.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.A))
            {
                LayupItem layupItem = (LayupItem)LayupTreeView.SelectedItem;
                if (layupItem != null)
                {
                    // Ctrl+A toggles by the selected item's own state: a checked item unselects
                    // all similar items, an unchecked one selects them.
                    if (layupItem.IsChecked)
                    {
                        ViewModelStaticMethods.DoUnSelectAllSimilar(layupItem, parentPanel.ViewModel);
                    }
                    else
                    {
                        ViewModelStaticMethods.DoSelectAllSimilar(layupItem, parentPanel.ViewModel);
                    }
                }
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.I))
            {
                LayupItem layupItem = (LayupItem)LayupTreeView.SelectedItem;
                if (layupItem != null)
                {
                    ViewModelStaticMethods.DoInvertSelect((LayupItem)LayupTreeView.SelectedItem, parentPanel.ViewModel);
                }
            }
            // Ctrl+Shift+E expands and Ctrl+Shift+C collapses all items similar to the selected
            // one.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.E))
            {
                LayupItem layupItem = (LayupItem)LayupTreeView.SelectedItem;
                if (layupItem != null)
                {
                    ViewModelStaticMethods.ExpandAllSimilar(layupItem, parentPanel.ViewModel);
                }
            }
            if (Keyboard.IsKeyDown(Key.LeftCtrl) && Keyboard.IsKeyDown(Key.LeftShift) && Keyboard.IsKeyDown(Key.C))
            {
                LayupItem layupItem = (LayupItem)LayupTreeView.SelectedItem;
                if (layupItem != null)
                {
                    ViewModelStaticMethods.CollapseAllSimilar(layupItem, parentPanel.ViewModel);
                }
            }
            // This test uses e.Key, so Space or Return flips the selected item's IsChecked
            // whatever modifiers are held.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                LayupItem layupItem = (LayupItem)LayupTreeView.SelectedItem;
                if (layupItem != null)
                {
                    if (layupItem.IsChecked)
                    {
                        layupItem.IsChecked = false;
                    }
                    else
                    {
                        layupItem.IsChecked = true;
                    }
                }
            }
        }

        private void LayupTreeView_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void LayupTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception is swallowed. A failure before the last step leaves the previous
            // context menu on the tree.
            try
            {

                // The count walks AddPath.Instance.AddPathViewModel.Items, not
                // parentPanel.ViewModel, and covers roots, their children and grandchildren only.
                // For example, one checked root plus one checked grandchild gives 2.
                int numChecked = 0;

                foreach (LayupItem addpathLayupItem in AddPath.Instance.AddPathViewModel.Items)
                {
                    if (addpathLayupItem.IsChecked)
                    {
                        numChecked++;
                    }
                    if (addpathLayupItem.Children != null)
                    {
                        foreach (LayupItem secondChild in addpathLayupItem.Children)
                        {
                            if (secondChild.IsChecked)
                            {
                                numChecked++;
                            }
                            if (secondChild.Children != null)
                            {
                                foreach (LayupItem thirdChild in secondChild.Children)
                                {
                                    if (thirdChild.IsChecked)
                                    {
                                        numChecked++;
                                    }
                                }
                            }
                        }
                    }
                }

                // With zero or one checked items, the pressed row becomes the selected item, so
                // the menu acts on it. With two or more, the current selection is left as it is.
                if (numChecked <= 1)
                {

                    // OriginalSource is the element inside the item template that was hit. Each of
                    // these four element types is tested for a LayupItem DataContext. A hit on any
                    // other element type leaves the selection unchanged.
                    if (e.OriginalSource is TextBlock source)
                    {
                        if (source.DataContext is LayupItem layupItem)
                        {
                            layupItem.IsSelected = true;
                        }
                    }
                    else if (e.OriginalSource is Rectangle rect)
                    {
                        if (rect.DataContext is LayupItem layupItem)
                        {
                            layupItem.IsSelected = true;
                        }
                    }
                    else if (e.OriginalSource is System.Windows.Documents.Run)
                    {
                        System.Windows.Documents.Run run = e.OriginalSource as System.Windows.Documents.Run;
                        if (run.DataContext is LayupItem layupItem)
                        {
                            layupItem.IsSelected = true;
                        }
                    }
                    else if (e.OriginalSource is Border border)
                    {
                        if (border.DataContext is LayupItem layupItem)
                        {
                            layupItem.IsSelected = true;
                        }
                    }

                }

                // The context menu is rebuilt on every right-button press, whether or not the
                // selection changed above.
                LayupTreeView.ContextMenu = ViewModelStaticMethods.GetContextMenu();

            }
            catch (Exception)
            {
            }
        }

    }
}
