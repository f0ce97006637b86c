/*
 * Connects the tree of LayupItem view-model entries to the laminate model in
 * AddPath.Instance.LayupList, matching items to model objects by their laminate, ply and pass
 * numbers. Getters and setters repeat that lookup on every call and read or write display,
 * suppression, direction, selection and expansion flags; the private Checked, UnChecked, Select
 * and UnSelect helpers also recolor a pass's tape. The context-menu builders either bind menu
 * entries to LayupItem properties or wire them to handlers that open option windows, flip
 * directions or run one batch action over every checked tree item. Batch operations switch the
 * redraw toggle off while they change many items, then switch it back on and redraw once.
 * RobotTreeViewSelectionChanged turns the whole laminate set, or one chosen tree item, into an
 * ordered list of robot poses with home frames and gives it to the workspace robot.
 */
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using static TalveLix.EnumClass;

namespace TalveLix
{
    /// <summary>
    /// This class encapsulates methods that operate on the Items Collection of AddPathViewModel. 
    /// These methods are shared between the Layers tab of the GUI (tree view) as well as the 
    /// Additive Path context menu. 
    /// </summary>
    public class ViewModelStaticMethods
    {
        /// <summary>
        /// This function get the current name of a item in the tree
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>the name of the item</returns>
        public static string GetItemName(LayupItem layupItem)
        {
            // The item is matched by the numbers it carries, not by its position: the laminate by
            // LayupNumber, then the ply inside it by LayerNumber, then the pass inside that ply by
            // PassNumber. If any list is null or any Find finds nothing, the ?. chain gives null,
            // so the method returns null. Only an item type outside the three cases returns
            // string.Empty.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.ToString();
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.ToString();
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.ToString();
            }
            return string.Empty;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetVisibleStatus(LayupItem layupItem)
        {
            // Each level keeps its visibility flag somewhere different: a laminate in
            // Visualization.ShowLayup, a ply in Visualization.ShowLayer, and a pass in ShowPass
            // directly on the Pass. SetVisibleStatus writes the same three places. A laminate, ply
            // or pass that cannot be found reads as false through ?? false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.Visualization.ShowLayup ?? false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.ShowLayer ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.ShowPass ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetLayupAreaVisibility(LayupItem layupItem)
        {
            // Only laminates have a layup area. Ply and pass items fall through to false without
            // any lookup, and so does a laminate number that is not in LayupList.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            if (layupItem.ItemType == LayupItemType.Layup)
                return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.Visualization.ShowLayupArea ?? false;
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetMoldVisibility(LayupItem layupItem)
        {
            // The mold flag sits on the laminate's LayupMold, not on its Visualization like the
            // other laminate display flags. SetMoldVisibility writes the same field. Plies and
            // passes always read false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            if (layupItem.ItemType == LayupItemType.Layup)
                return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayupMold.ShowMold ?? false;
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetBoundaryAreaVisibility(LayupItem layupItem)
        {
            // Boundary-area visibility is a laminate-only flag read from
            // Visualization.ShowBoundaryArea. Other item types, and a laminate that is not found,
            // give false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            if (layupItem.ItemType == LayupItemType.Layup)
                return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.Visualization.ShowBoundaryArea ?? false;
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetSupressStatus(LayupItem layupItem)
        {
            // Suppression is stored per level as SupressLayup, SupressLayer and SupressPass on the
            // model objects themselves. The same flags decide which laminates, plies and passes
            // RobotTreeViewSelectionChanged and GetRoboSimItemName treat as active, so a
            // suppressed item also drops out of the robot pose list.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.SupressLayup ?? false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.SupressLayer ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.SupressPass ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetShowTapes(LayupItem layupItem)
        {
            // Tape geometry display is a ply setting only. Laminate and pass items answer false
            // without a lookup. The ply case reads Visualization.ShowTapes, the flag SetShowTapes
            // writes and the ShowTapeGeometries and HideTapeGeometries common actions change
            // through the tree item.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.ShowTapes ?? false;
                case LayupItemType.Pass:
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetShowTapeEdges(LayupItem layupItem)
        {
            // Tape-edge display, like tape geometry, is stored only on plies, in
            // Visualization.ShowTapeEdges. Every other item type reads false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.ShowTapeEdges ?? false;
                case LayupItemType.Pass:
                    return false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetShowFrames(LayupItem layupItem)
        {
            // Frames can be shown per ply or per pass: a ply reads Visualization.ShowFrames, while
            // a pass reads ShowFrames directly on the Pass. These are the two targets
            // SetShowFrames writes. Laminates have no frame flag and answer false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.ShowFrames ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.ShowFrames ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetFlipDirection(LayupItem layupItem)
        {
            // Reads IsFlipped on the model object at the item's own level. GetRoboSimItemName uses
            // the same flag to put "[F] " in front of a label, so this value and the label prefix
            // always agree.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.IsFlipped ?? false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.IsFlipped ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.IsFlipped ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetIsSelected(LayupItem layupItem)
        {
            // Selection is kept in the model's Visualization.IsSelected at all three levels.
            // Select and UnSelect are the only methods here that write it.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.Visualization.IsSelected ?? false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.IsSelected ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList.Find(p => p.PassNumber == passNum)?.Visualization.IsSelected ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetSelectedStatus(LayupItem layupItem)
        {
            // Unlike GetIsSelected, this infers the highlight from the tape colors. Select sets
            // TapeColor to TapeSelectedColor, so a pass whose current color equals its selected
            // color is reported as highlighted. Laminates and plies have no tape color and answer
            // false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return false;
                case LayupItemType.Layer:
                    return false;
                case LayupItemType.Pass:
                    // Both colors are read through the same lookup chain into nullable Color
                    // values, so a missing level gives null instead of throwing.
                    Color? tapeColor = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.Visualization.DisplayProperties.TapeColor;
                    Color? tapeSelectedColor = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum)?.Visualization.DisplayProperties.TapeSelectedColor;
                    // Any difference between the two colors means the tape is not showing its
                    // selected look. This includes the checked color applied by Checked and the
                    // default color restored by UnChecked or UnSelect.
                    if (tapeColor != tapeSelectedColor)
                        return false;
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetShowPath(LayupItem layupItem)
        {
            // Motion-path display exists for plies and passes, both in their
            // Visualization.ShowMotionPath. SetShowPath writes the same two places. Laminates
            // answer false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.ShowMotionPath ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList.Find(p => p.PassNumber == passNum)?.Visualization.ShowMotionPath ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetIsChecked(LayupItem layupItem)
        {
            // The check state is kept in the model's Visualization.IsChecked at each level.
            // FlipTapeOrder reads this same flag when it rebuilds pass items, so a rebuilt tree
            // item starts with the check state its pass already had.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.Visualization.IsChecked ?? false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.IsChecked ?? false;
                case LayupItemType.Pass:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList.Find(p => p.PassNumber == passNum)?.Visualization.IsChecked ?? false;
            }
            return false;
        }
        /// <summary>
        /// Get the checked/unchecked state of the item
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>The state</returns>
        public static bool GetShowPassNumber(LayupItem layupItem)
        {
            // Pass numbers are a ply-level display option read from Visualization.ShowPassNumbers.
            // Laminates and passes answer false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.ShowPassNumbers ?? false;
                case LayupItemType.Pass:
                    return false;
            }
            return false;
        }
        /// <summary>
        /// This method return tool tips for the collapsable log. On mouse hover.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static string GetToolTip(LayupItem item)
        {
            // Maps the item's level to the word shown to the user. For example, a Layer item gives
            // "Right click for more ply options". An unknown type leaves the word empty, which
            // gives "Right click for more  options" with two spaces.
            string itemType = "";
            switch (item.ItemType)
            {
                case LayupItemType.Layup:
                    itemType = "laminate";
                    break;
                case LayupItemType.Layer:
                    itemType = "ply";
                    break;
                case LayupItemType.Pass:
                    itemType = "pass";
                    break;
                default:
                    break;
            }
            return "Right click for more " + itemType + " options";
        }
        /// <summary>
        /// Click handler for the "Edit Ply" entry of the ply context menu. As a static readonly
        /// delegate, the same instance is subscribed by every menu GetSingleContextMenu builds. The
        /// LayupItem arrives through the MenuItem's Tag, which is set when the menu is built.
        /// </summary>
        private static readonly RoutedEventHandler ShowPlyMoreOptions =
        (sender, e) =>
        {
            LayupItem selectedItem = (sender as MenuItem).Tag as LayupItem;
            int layupNum = selectedItem.LayupNumber;
            int layerNum = selectedItem.LayerNumber;

            // The ply is resolved from the laminate and ply numbers held by the item. If either no
            // longer exists, the handler ends without opening anything.
            Layer selectedLayer = AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum)?.LayerList.Find(l => l.LayerNumber == layerNum);

            if (selectedLayer == null)
                return;
            // No parent window is passed and the tab index is 0. OpenMorePlyOptions therefore
            // copies no startup location and hands tab 0 to the panel.
            OpenMorePlyOptions(selectedLayer, null, 0);
        };
        /// <summary>
        /// Click handler for "Edit Pass". It finds the Pass by laminate, ply and pass number,
        /// brings an already open window for that pass to the front, or creates a new one.
        /// </summary>
        private static readonly RoutedEventHandler ShowPassMoreOptions =
        (sender, e) =>
        {
            LayupItem selectedItem = (sender as MenuItem).Tag as LayupItem;
            int layupNum = selectedItem.LayupNumber;
            int layerNum = selectedItem.LayerNumber;
            int passNum = selectedItem.PassNumber;

            // The pass is found through the same three-step lookup as the getters. A pass that no
            // longer exists opens nothing.
            Pass selectedPass = AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum)?.LayerList.Find(l => l.LayerNumber == layerNum)?.PassList.Find(l => l.PassNumber == passNum);

            if (selectedPass == null)
                return;

            // Open windows are matched by their title, which shows 0-based numbers as 1-based. For
            // example, laminate name "L" with ply number 1 and pass number 2 gives "L, Ply 2, Tape
            // 3". A match is restored from minimized and activated, and no second window is
            // created.
            foreach (Window w in AddPath.Instance.OpenWindows)
            {
                if (w.Title == string.Format("{0}, Ply {1}, Tape {2}", selectedPass.ParentLayer.ParentLayup.LayupName, layerNum + 1, passNum + 1))
                {
                    w.WindowState = WindowState.Normal;
                    w.Activate();
                    return;
                }
            }

            // The window's Tag {layup, layer, pass} records which item it edits.
            // OpenEditLayupWindow reads Tag from every open window, and a laminate editor uses -1
            // in the last two slots, so a pass window, whose pass slot holds its pass number, is
            // not taken for one.
            var panel = new MorePassOptions(selectedPass);
            var morePassOptionsWindow = new Window
            {
                Content = panel,
                Title = string.Format("{0}, Ply {1}, Tape {2}", selectedPass.ParentLayer.ParentLayup.LayupName, layerNum + 1, passNum + 1),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                ShowActivated = true,
                Topmost = true,
                Tag = new int[] { layupNum, layerNum, passNum },
            };
            // The panel's own Window_Closing handler is subscribed to the window's Closing event,
            // so the panel runs its closing logic when the window shuts.
            morePassOptionsWindow.Closing += new System.ComponentModel.CancelEventHandler(panel.Window_Closing);

            // Animation is switched off before the window opens; RobotTreeViewSelectionChanged
            // returns early while AnimationOn is true. Adding the window to OpenWindows is what
            // lets the title check above find it on the next click.
            AddPath.Instance.AddPathViewModel.AnimationOn = false;
            AddPath.Instance.OpenWindows.Add(morePassOptionsWindow);
            morePassOptionsWindow.Show();
        };
        /// <summary>
        /// Shared handler attached to Checked and Unchecked of every entry in the single-item
        /// menus. Toggling any bound option therefore ends in a redraw of the Rhino views.
        /// </summary>
        private static readonly RoutedEventHandler Redraw =
        (sender, e) =>
        {
            AddPath.RedrawViews();
        };
        /// <summary>
        /// This method returns a ContextMenu to the caller. The content of the ContextMenu is based on
        /// the item currently selected in the TreeView in the Layers tab of the GUI.
        /// The menu is shown when the user does a right-click in the GUI
        /// </summary>
        /// <returns>A ContextMenu containing options for the item selected.</returns>
        public static ContextMenu GetContextMenu()
        {
            //get a list of checked layups so as to provide common options for all selected layups.
            RhinoList<LayupItem> checkedLayups = new RhinoList<LayupItem>();
            // Checked items are collected per level, so the choice between the single and the
            // common menu can depend on how many items of each kind are checked.
            RhinoList<LayupItem> checkedLayers = new RhinoList<LayupItem>();
            RhinoList<LayupItem> checkedPasses = new RhinoList<LayupItem>();
            // Holds the first selected item found in the walk below. The walk visits a laminate,
            // then its plies, each followed by its passes, before the next laminate. That order
            // decides which item wins if more than one reports IsSelected.
            LayupItem selectedItem = null;

            foreach (LayupItem item in AddPath.Instance.AddPathViewModel.Items)
            {
                if (item.IsChecked)
                    checkedLayups.Add(item);

                if (selectedItem == null)
                    if (item.IsSelected)
                        selectedItem = item;

                // A Children list may be null for an item without sub-items, so each inner loop is
                // guarded.
                if (item.Children != null)
                    foreach (LayupItem child in item.Children)
                    {
                        if (child.IsChecked)
                            checkedLayers.Add(child);
                        if (selectedItem == null)
                            if (child.IsSelected)
                                selectedItem = child;

                        if (child.Children != null)
                            foreach (LayupItem passItem in child.Children)
                            {
                                if (passItem.IsChecked)
                                    checkedPasses.Add(passItem);
                                if (selectedItem == null)
                                    if (passItem.IsSelected)
                                        selectedItem = passItem;
                            }
                    }
            }

            // A single-item menu is built when exactly one item of any level is checked, or when
            // nothing is checked at all. That menu describes the selected item, not the checked
            // one. Any other mix, such as two plies, or one laminate plus one pass, gets the
            // common menu. With nothing checked and nothing selected, GetSingleContextMenu returns
            // null, and so does this method.
            if ((checkedLayups.Count == 1 && checkedLayers.Count == 0 && checkedPasses.Count == 0)
                || (checkedLayups.Count == 0 && checkedLayers.Count == 1 && checkedPasses.Count == 0)
                || (checkedLayups.Count == 0 && checkedLayers.Count == 0 && checkedPasses.Count == 1)
                || (checkedLayups.Count == 0 && checkedLayers.Count == 0 && checkedPasses.Count == 0)
                )
            {
                return GetSingleContextMenu(selectedItem);
            }
            else
            {
                return GetCommonContextMenu(checkedLayups, checkedLayers, checkedPasses);
            }
        }
        /// <summary>
        /// This method returns a single selection context menu
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns>Context Menu</returns>
        public static ContextMenu GetSingleContextMenu(LayupItem layupItem)
        {
            // A null item means there is nothing to describe, so the caller gets no menu at all
            // rather than an empty one.
            if (layupItem == null)
                return null;

            LayupItemType type = layupItem.ItemType;
            ContextMenu menu = new ContextMenu();

            // These header strings are also the keys that the switch and the if chains below
            // compare against. A label edited here must also be edited in its branch, or the entry
            // loses its binding or handler.
            string[] layerContextMenuBoolOptions = new string[] { "Show Ply", "Supress Ply", "Show Motion Path", "Show Frames", "Show Tape Geometries", "Show Tape Edges", "Flip Direction", "Show Pass Numbers", "Flip Tape Order", "Edit Ply" };
            string[] passContextMenuBoolOptions = new string[] { "Show Tape", "Supress Tape", "Show Motion Path", "Show Frames", "Flip Direction", "Edit Pass" };
            string[] layupContextMenuBoolOptions = new string[] { "Show Laminate", "Supress Laminate", "Show Mold", "Show Layup Area", "Show Boundary Area", "Flip Direction", "Edit Laminate" };

            // A disabled bold italic entry used as a title line naming the item. Being disabled,
            // it cannot be clicked.
            MenuItem itemName = new MenuItem
            {
                FontWeight = FontWeights.Bold,
                IsEnabled = false,
                FontStyle = FontStyles.Italic
            };

            switch (type)
            {
                case LayupItemType.Layup:
                    {
                        // The displayed number is 1-based: LayupNumber 0 becomes "Laminate 1".
                        itemName.Header = string.Format("Laminate {0}", layupItem.LayupNumber + 1);
                        menu.Items.Add(itemName);
                        foreach (string str in layupContextMenuBoolOptions)
                        {
                            // Every entry starts as checkable. Action entries such as Flip
                            // Direction and Edit Laminate then switch IsCheckable off so that they
                            // behave as plain buttons.
                            MenuItem item = new MenuItem { Header = str, IsCheckable = true };

                            switch (str)
                            {
                                case "Show Laminate":
                                    // TwoWay with UpdateSourceTrigger.PropertyChanged pushes the
                                    // menu's check mark straight into the LayupItem property named
                                    // by the path. A change to that property made elsewhere moves
                                    // the check mark in return.
                                    Binding b1 = new Binding
                                    {
                                        Mode = BindingMode.TwoWay,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    };
                                    b1.Source = layupItem;
                                    b1.Path = new PropertyPath("Show");
                                    item.SetBinding(MenuItem.IsCheckedProperty, b1);
                                    break;
                                case "Supress Laminate":
                                    Binding b2 = new Binding
                                    {
                                        Mode = BindingMode.TwoWay,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    };
                                    b2.Source = layupItem;
                                    b2.Path = new PropertyPath("Supress");
                                    item.SetBinding(MenuItem.IsCheckedProperty, b2);
                                    break;
                                // Edit Laminate opens the laminate editor through
                                // OpenEditLaminateWindow, which reads the item back from Tag.
                                case "Edit Laminate":
                                    item.Click += OpenEditLaminateWindow;
                                    item.Tag = layupItem;
                                    item.IsCheckable = false;
                                    break;
                                case "Show Layup Area":
                                    Binding b5 = new Binding
                                    {
                                        Mode = BindingMode.TwoWay,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                    };
                                    b5.Source = layupItem;
                                    b5.Path = new PropertyPath("ShowLayupArea");
                                    item.SetBinding(MenuItem.IsCheckedProperty, b5);
                                    break;
                                case "Show Boundary Area":
                                    Binding b3 = new Binding
                                    {
                                        Mode = BindingMode.TwoWay,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                    };
                                    b3.Source = layupItem;
                                    b3.Path = new PropertyPath("ShowBoundaryArea");
                                    item.SetBinding(MenuItem.IsCheckedProperty, b3);
                                    break;
                                case "Show Mold":
                                    Binding b4 = new Binding
                                    {
                                        Mode = BindingMode.TwoWay,
                                        UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                    };
                                    b4.Source = layupItem;
                                    b4.Path = new PropertyPath("ShowMold");
                                    item.SetBinding(MenuItem.IsCheckedProperty, b4);
                                    break;
                                // Flip Direction is not bound. Each click toggles the item's
                                // FlipDirection once, so repeated clicks alternate the direction.
                                case "Flip Direction":
                                    item.IsCheckable = false;
                                    item.Click += FlipDirection;
                                    item.Tag = layupItem;
                                    break;
                                // A header in the array with no case here is skipped by continue
                                // and never reaches the menu. In the ply and pass branches, an
                                // unmatched string is still added as an unbound checkable entry.
                                default:
                                    continue;
                            }
                            // Redraw is subscribed to every entry that is added. Entries made
                            // non-checkable are not toggled by a click, so for them it does not
                            // fire.
                            item.Checked += Redraw;
                            item.Unchecked += Redraw;
                            menu.Items.Add(item);
                        }
                    }
                    break;
                case LayupItemType.Layer:
                    {
                        // Ply titles show both numbers 1-based; laminate 0, ply 2 gives "Laminate
                        // 1, Ply 3".
                        itemName.Header = string.Format("Laminate {0}, Ply {1}", layupItem.LayupNumber + 1, layupItem.LayerNumber + 1);
                        menu.Items.Add(itemName);
                        foreach (string str in layerContextMenuBoolOptions)
                        {
                            MenuItem item = new MenuItem { Header = str, IsCheckable = true };
                            if (str == "Show Ply")
                            {
                                Binding b1 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("Show")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b1);
                            }
                            else if (str == "Supress Ply")
                            {
                                item.Tag = layupItem;
                                Binding b2 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("Supress")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b2);
                            }
                            else if (str == "Flip Direction")
                            {
                                item.IsCheckable = false;
                                item.Click += FlipDirection;
                                item.Tag = layupItem;
                            }
                            else if (str == "Flip Tape Order")
                            {
                                // Flip Tape Order reverses the order of this ply's passes through
                                // FlipTapeOrder, which may also rebuild this item's pass children
                                // in the tree.
                                item.IsCheckable = false;
                                item.Click += FlipTapeOrder;
                                item.Tag = layupItem;
                            }
                            else if (str == "Show Motion Path")
                            {
                                Binding b3 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowMotionPath")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b3);
                            }
                            else if (str == "Show Frames")
                            {
                                Binding b4 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowFrames")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b4);
                            }
                            else if (str == "Show Tape Geometries")
                            {
                                Binding b5 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowTapes")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b5);
                            }
                            else if (str == "Show Tape Edges")
                            {
                                Binding b6 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowTapeEdges")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b6);
                            }
                            else if (str == "Show Pass Numbers")
                            {
                                Binding b7 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowPassNumbers")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b7);
                            }
                            else if (str == "Edit Ply")
                            {
                                // Edit Ply goes through ShowPlyMoreOptions, which reuses an
                                // already open ply window that has the same title.
                                item.IsCheckable = false;
                                item.Click += ShowPlyMoreOptions;
                                item.Tag = layupItem;
                            }
                            item.Checked += Redraw;
                            item.Unchecked += Redraw;
                            menu.Items.Add(item);
                        }
                    }
                    break;
                case LayupItemType.Pass:
                    {
                        // Pass titles add the tape number; laminate 0, ply 1, pass 4 gives
                        // "Laminate 1, Ply 2, Tape 5".
                        itemName.Header = string.Format("Laminate {0}, Ply {1}, Tape {2}", layupItem.LayupNumber + 1, layupItem.LayerNumber + 1, layupItem.PassNumber + 1);
                        menu.Items.Add(itemName);
                        foreach (string str in passContextMenuBoolOptions)
                        {
                            var item = new MenuItem
                            {
                                Header = str,
                                IsCheckable = true
                            };

                            if (str == "Show Tape")
                            {
                                Binding b1 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("Show")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b1);
                            }
                            else if (str == "Supress Tape")
                            {
                                Binding b2 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("Supress")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b2);
                            }
                            else if (str == "Show Motion Path")
                            {
                                Binding b3 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowMotionPath")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b3);
                            }
                            else if (str == "Show Frames")
                            {
                                Binding b4 = new Binding
                                {
                                    Mode = BindingMode.TwoWay,
                                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                    Source = layupItem,
                                    Path = new PropertyPath("ShowFrames")
                                };
                                item.SetBinding(MenuItem.IsCheckedProperty, b4);
                            }
                            else if (str == "Edit Pass")
                            {
                                // Edit Pass opens the pass window through ShowPassMoreOptions, or
                                // brings an existing one back into view.
                                item.IsCheckable = false;
                                item.Click += ShowPassMoreOptions;
                                item.Tag = layupItem;
                            }
                            else if (str == "Flip Direction")
                            {
                                item.IsCheckable = false;
                                item.Click += FlipDirection;
                                item.Tag = layupItem;
                            }

                            item.Checked += Redraw;
                            item.Unchecked += Redraw;
                            menu.Items.Add(item);
                        }
                    }
                    break;
            }

            // For an item type outside the three cases, neither the title nor any option is added,
            // so an empty menu is returned.
            return menu;
        }
        /// <summary>
        /// This base menu does not depend on a single item selection. It depends on a checked item selection.
        /// Therefore, this function is only called from GetContextMenu().
        /// </summary>
        /// <param name="checkedLayups">Currently checked layups</param>
        /// <param name="checkedLayers">Currently checked layers</param>
        /// <param name="checkedPasses">Currently checked passes</param>
        /// <returns></returns>
        private static ContextMenu GetCommonContextMenu(RhinoList<LayupItem> checkedLayups, RhinoList<LayupItem> checkedLayers, RhinoList<LayupItem> checkedPasses)
        {
            // The menu is created first, so that when nothing is checked the caller receives an
            // empty menu rather than null.
            ContextMenu menu = new ContextMenu();

            if (checkedLayups.Count == 0
                && checkedLayers.Count == 0
                && checkedPasses.Count == 0)
                return menu;

            // A disabled heading line, styled like the title entry of the single-item menu.
            MenuItem itemName = new MenuItem();
            itemName.Header = "Common Actions";
            itemName.FontWeight = FontWeights.Bold;
            itemName.FontStyle = FontStyles.Italic;
            itemName.IsEnabled = false;
            menu.Items.Add(itemName);
            // These four actions apply at every level and are always offered. Level-specific
            // entries are added only when every checked item is on one level. With a mix, such as
            // a laminate and a ply, only these four remain.
            RhinoList<string> options = new RhinoList<string>() { "Show", "Hide", "Supress", "Unsupress" };

            // Only plies are checked: 12 more entries are added, 16 in all, covering each ply
            // display toggle plus both flips.
            if (checkedLayups.Count == 0 && checkedLayers.Count > 0 && checkedPasses.Count == 0)
            {
                options.Add("Show Motion Path");
                options.Add("Hide Motion Path");
                options.Add("Show Frames");
                options.Add("Hide Frames");
                options.Add("Show Pass Numbers");
                options.Add("Hide Pass Numbers");
                options.Add("Show Tape Geometries");
                options.Add("Hide Tape Geometries");
                options.Add("Show Tape Edges");
                options.Add("Hide Tape Edges");
                options.Add("Flip Direction");
                options.Add("Flip Tape Order");
            }
            else if (checkedLayups.Count == 0 && checkedLayers.Count == 0 && checkedPasses.Count > 0)
            {
                // Only passes are checked: motion path, frames and direction are added, 9 entries
                // in all.
                options.Add("Show Motion Path");
                options.Add("Hide Motion Path");
                options.Add("Show Frames");
                options.Add("Hide Frames");
                options.Add("Flip Direction");
            }
            else if (checkedLayups.Count > 0 && checkedLayers.Count == 0 && checkedPasses.Count == 0)
            {
                // Only laminates are checked: the direction flip is the single extra entry, 5 in
                // all.
                options.Add("Flip Direction");
            }

            foreach (string str in options)
            {
                MenuItem item = new MenuItem { Header = str };
                item.Click += CommonContextMenuItem_Click;

                // The enum value stored in Tag is what the click handler dispatches on; the header
                // text is matched only here. An unmatched header falls back to Show.
                item.Tag =
                str switch
                {
                    "Show" => ContextMenuCommonActions.Show,
                    "Hide" => ContextMenuCommonActions.Hide,
                    "Supress" => ContextMenuCommonActions.Supress,
                    "Unsupress" => ContextMenuCommonActions.Unsupress,
                    "Show Motion Path" => ContextMenuCommonActions.ShowMotionPath,
                    "Hide Motion Path" => ContextMenuCommonActions.HideMotionPath,
                    "Show Pass Numbers" => ContextMenuCommonActions.ShowPassNumber,
                    "Hide Pass Numbers" => ContextMenuCommonActions.HidePassNumber,
                    "Show Frames" => ContextMenuCommonActions.ShowFrames,
                    "Hide Frames" => ContextMenuCommonActions.HideFrames,
                    "Flip Direction" => ContextMenuCommonActions.FlipDirection,
                    "Flip Tape Order" => ContextMenuCommonActions.FlipTapeOrder,
                    "Show Tape Geometries" => ContextMenuCommonActions.ShowTapeGeometries,
                    "Hide Tape Geometries" => ContextMenuCommonActions.HideTapeGeometries,
                    "Show Tape Edges" => ContextMenuCommonActions.ShowTapeEdges,
                    "Hide Tape Edges" => ContextMenuCommonActions.HideTapeEdges,
                    _ => ContextMenuCommonActions.Show,
                };

                menu.Items.Add(item);
            }

            return menu;
        }
        /// <summary>
        /// Fires when one of the items in the common context menu is selected.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void CommonContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // e.Source must be the clicked MenuItem, and its Tag must hold a
            // ContextMenuCommonActions value. Anything else ends the handler with no action.
            MenuItem item = e.Source as MenuItem;
            if (item == null)
                return;

            ContextMenuCommonActions action;

            if (item.Tag is ContextMenuCommonActions tag)
                action = tag;
            else
                return;

            // The action runs on the global view model, not on a list captured when the menu was
            // built. It affects whichever tree items are checked when the click happens.
            ViewModelStaticMethods.DoContextMenuCommonAction(AddPath.Instance.AddPathViewModel, action);
        }
        /// <summary>
        /// This method is called to flip the print direction of an item.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void FlipDirection(object sender, RoutedEventArgs e)
        {
            // Only the tree item's flag is toggled here, from its current value, and then all
            // views are redrawn.
            LayupItem selectedItem = (sender as MenuItem).Tag as LayupItem;
            selectedItem.FlipDirection = !selectedItem.FlipDirection;
            AddPath.RedrawViews();
            return;
        }
        /// <summary>
        /// Reverses the pass order of one ply. It accepts either a MenuItem whose Tag is the
        /// LayupItem, as the ply context menu sends, or the LayupItem itself passed as sender, as
        /// DoContextMenuCommonAction sends. Laminate and pass items pass the lookups but change
        /// nothing in the switch.
        /// </summary>
        private static void FlipTapeOrder(object sender, RoutedEventArgs e)
        {
            MenuItem menuItemClicked = sender as MenuItem;
            LayupItem selectedItem;
            if (menuItemClicked != null)
                selectedItem = menuItemClicked.Tag as LayupItem;
            else if (sender is LayupItem item)
                selectedItem = item;
            else
                return;

            if (selectedItem == null)
                return;

            int layupNum = selectedItem.LayupNumber;
            int layerNum = selectedItem.LayerNumber;

            Layup selectedLayup = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum);

            if (selectedLayup == null)
                return;

            Layer selectedLayer = selectedLayup?.LayerList?.Find(l => l.LayerNumber == layerNum);

            if (selectedLayer == null)
                return;

            LayupItemType selLayupItemType = selectedItem.ItemType;
            bool flipped = false;
            switch (selLayupItemType)
            {
                case LayupItemType.Layer:
                    // FlipPassOrder reports whether the order changed. Path curves are regenerated
                    // for every pass of the ply whatever that result.
                    flipped = selectedLayer.FlipPassOrder();
                    selectedLayer.PassList.ForEach(p => p.GeneratePathCurves());
                    break;
                case LayupItemType.Layup:
                    break;
                case LayupItemType.Pass:
                    break;
            }

            // When the order changed, the tree item's pass children are discarded and rebuilt from
            // the model's new PassList order, so the tree lists the passes as they now stand. Each
            // rebuilt item takes its pass number from the model and its check state from
            // subPass.Visualization.IsChecked.
            if (flipped)
            {
                selectedItem.Children.Clear();
                foreach (Pass subPass in selectedLayer.PassList)
                {
                    LayupItem subPassItem = new LayupItem(LayupItemType.Pass, layupNum, layerNum, subPass.PassNumber, false, subPass.Visualization.IsChecked);
                    selectedItem.Children.Add(subPassItem);
                }
            }
        }


        /// <summary>
        /// Called from Layer Context menu to open the More Ply Options window.
        /// </summary>
        /// <param name="selectedLayer">The Ply the More Ply Options window will display parameters for.</param>
        /// <param name="parent"></param>
        /// <param name="tabNo"></param>
        public static void OpenMorePlyOptions(Layer selectedLayer, Window parent, int tabNo)
        {
            // The window is identified by the title "{laminate name}, Ply {n+1}". If such a window
            // is open, it is restored and activated, and no new panel is built, so parent and
            // tabNo have no effect in that case.
            int layupNum = selectedLayer.ParentLayup.LayupNumber;
            int layerNum = selectedLayer.LayerNumber;

            foreach (Window w in AddPath.Instance.OpenWindows)
            {
                if (w.Title == string.Format("{0}, Ply {1}", selectedLayer.ParentLayup.LayupName, layerNum + 1))
                {
                    w.WindowState = WindowState.Normal;
                    w.Activate();
                    return;
                }
            }

            // The panel is created only after no matching window was found; parent and tabNo go to
            // its constructor.
            var morePlyOptionsPanel = new MorePlyOptions(selectedLayer, parent, tabNo);

            // Tag {layup, layer, -1} marks a ply window. Its real layer number in the second slot
            // means OpenEditLayupWindow, which requires -1 there, does not take it for a laminate
            // editor.
            var morePlyOptionsWindow = new Window
            {
                Content = morePlyOptionsPanel,
                Title = string.Format("{0}, Ply {1}", selectedLayer.ParentLayup.LayupName, layerNum + 1),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                ShowActivated = true,
                Topmost = true,
                Tag = new int[] { layupNum, layerNum, -1 },
            };

            // With a parent, the new window copies the parent's WindowStartupLocation setting;
            // without one, the WPF default applies.
            if (parent != null)
                morePlyOptionsWindow.WindowStartupLocation = parent.WindowStartupLocation;

            morePlyOptionsWindow.Closing += new System.ComponentModel.CancelEventHandler(morePlyOptionsPanel.Window_Closing);

            // Same final steps as the pass window: animation off, the window registered in
            // OpenWindows, then shown without blocking the caller.
            AddPath.Instance.AddPathViewModel.AnimationOn = false;
            AddPath.Instance.OpenWindows.Add(morePlyOptionsWindow);
            morePlyOptionsWindow.Show();

        }
        /// <summary>
        /// Called from Simulation Analysis Button.
        /// </summary>
        /// <param name="parentPanel"></param>
        public static void OpenSimulationAnalysisWindow(ref AddPathPanel parentPanel)
        {
            // A new report panel is built on every call, even when the window already exists. An
            // existing "Simulation Analysis" window receives the new panel as its content, so the
            // report is rebuilt while the window itself is kept. parentPanel is handed on by ref
            // to the report panel.
            var simulationAnalysisReportPanel = new SimulationAnalysisReport(ref parentPanel);
            foreach (Window w in AddPath.Instance.OpenWindows)
            {
                if (w.Title == "Simulation Analysis")
                {
                    w.Content = simulationAnalysisReportPanel;
                    w.WindowState = WindowState.Normal;
                    w.Activate();
                    return;
                }
            }

            // This window gets no Tag, so the Tag check in OpenEditLayupWindow passes over it.
            var simulationAnalysisReportWindow = new Window
            {
                Content = simulationAnalysisReportPanel,
                Title = "Simulation Analysis",
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                ShowActivated = true,
                Topmost = true,
            };
            simulationAnalysisReportWindow.Closing += new System.ComponentModel.CancelEventHandler(simulationAnalysisReportPanel.Window_Closing);

            AddPath.Instance.AddPathViewModel.AnimationOn = false;
            AddPath.Instance.OpenWindows.Add(simulationAnalysisReportWindow);
            simulationAnalysisReportWindow.Show();
        }


        /// <summary>
        /// Click handler for "Edit Laminate": it reads the LayupItem from the MenuItem's Tag and
        /// opens the editor for that laminate with no parent control.
        /// </summary>
        private static void OpenEditLaminateWindow(object sender, RoutedEventArgs e)
        {
            // The laminate is looked up again by number at click time, so the editor opens on the
            // current model object.
            var eh = sender as MenuItem;
            var selectedItem = eh.Tag as LayupItem;
            int layupNum = selectedItem.LayupNumber;

            OpenEditLayupWindow(AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum), null);
        }
        /// <summary>
        /// Opens the edit window for the given laminate, or activates it if it is already open.
        /// </summary>
        /// <param name="layup"></param>
        /// <param name="parent"></param>
        public static void OpenEditLayupWindow(Layup layup, UserControl parent)
        {
            // Editor windows are found by Tag rather than by title; a laminate editor carries
            // {layupNum, -1, -1}. For laminate 2, a ply window tagged {2, 0, -1} does not match
            // because its second slot is 0, while {2, -1, -1} does.
            var openWindows = AddPath.Instance.OpenWindows;
            int layupNum = layup.LayupNumber;

            foreach (Window w in openWindows)
            {
                // Windows without a Tag, such as the simulation analysis window, are skipped.
                if (w.Tag != null)
                {
                    var tag = w.Tag as int[];
                    if (tag.Length >= 3 && layupNum == tag[0] && -1 == tag[1] && tag[2] == -1)
                    {
                        w.WindowState = WindowState.Normal;
                        w.Activate();
                        return;
                    }
                }
            }

            // The editor receives the laminate and the optional parent control. The title below
            // uses the panel's ActiveLayup name, for example "Edit L".
            var panel = new AddEditLayup(layup, parent);
            if (panel == null)
                return;

            // Unlike the ply and pass windows, the laminate editor always opens centered on the
            // screen.
            var addEdigLayupWindow = new Window
            {
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.CanMinimize,
                Title = "Edit " + panel.ActiveLayup.LayupName,
                ShowActivated = true,
                Topmost = true,
                Tag = new int[] { layup.LayupNumber, -1, -1 },
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };
            addEdigLayupWindow.Closing += new System.ComponentModel.CancelEventHandler(panel.Window_Closing);

            // Animation is switched off and the window is registered, so a later call for the same
            // laminate finds it by its Tag.
            AddPath.Instance.AddPathViewModel.AnimationOn = false;
            AddPath.Instance.OpenWindows.Add(addEdigLayupWindow);
            addEdigLayupWindow.Show();

        }
        /// <summary>
        /// Returns the isExpanded state of the item in the tree view. Used in the Binding on
        /// the UI.
        /// </summary>
        /// <param name="layupItem"></param>
        /// <returns></returns>
        public static bool GetIsExpanded(LayupItem layupItem)
        {
            // Expansion is stored in the model's Visualization.IsExpanded for laminates and plies.
            // Pass items have no sub-items in this tree and always read false.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.Visualization.IsExpanded ?? false;
                case LayupItemType.Layer:
                    return AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.Visualization.IsExpanded ?? false;
                case LayupItemType.Pass:
                    return false;
            }
            return false;
        }

        /*********************************************************************
         * Common Context Menu commands for a layers tab Binding 
         */
        /// <summary>
        /// This method is called from the Layers tab as well as the context menu.
        /// This is the actual method that does the needed operations to update the collection.
        /// Only Show, Hide
        /// Supress, Unsupress
        /// Show/Hide motion plan
        /// Show/hide frames
        /// Show/hide pass numbers
        /// Show/hide tape geometries
        /// Show/hide tape edges
        /// Flip direction
        /// Flip tape order
        /// </summary>
        /// <param name="viewModel"></param>
        /// <param name="action"></param>
        public static void DoContextMenuCommonAction(AddPathViewModel viewModel, ContextMenuCommonActions action)
        {
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            // view model items
            foreach (var layup in viewModel.Items.Where(c => c != null))
            {
                // Every level is visited whether or not its parent is checked. Checking a ply
                // inside an unchecked laminate still applies the action to that ply, and checking
                // a laminate does not apply it to its unchecked plies.
                if (layup.IsChecked)
                {
                    // At laminate level only Show, Hide, Supress, Unsupress and FlipDirection have
                    // an effect; every other action falls to default.
                    switch (action)
                    {
                        case ContextMenuCommonActions.Show:
                            layup.Show = true;
                            break;
                        case ContextMenuCommonActions.Hide:
                            layup.Show = false;
                            break;
                        case ContextMenuCommonActions.Supress:
                            layup.Supress = true;
                            break;
                        case ContextMenuCommonActions.Unsupress:
                            layup.Supress = false;
                            break;
                        case ContextMenuCommonActions.FlipDirection:
                            layup.FlipDirection = !layup.FlipDirection;
                            break;
                        default:
                            break;
                    }
                }
                // layup children are layers
                foreach (var layer in layup?.Children?.Where(c => c != null))
                {
                    // Plies accept the widest set of actions, including the ply-only display
                    // toggles and FlipTapeOrder.
                    if (layer.IsChecked)
                        switch (action)
                        {
                            case ContextMenuCommonActions.Show:
                                layer.Show = true;
                                break;
                            case ContextMenuCommonActions.Hide:
                                layer.Show = false;
                                break;
                            case ContextMenuCommonActions.Supress:
                                layer.Supress = true;
                                break;
                            case ContextMenuCommonActions.Unsupress:
                                layer.Supress = false;
                                break;
                            case ContextMenuCommonActions.FlipDirection:
                                layer.FlipDirection = !layer.FlipDirection;
                                break;
                            case ContextMenuCommonActions.FlipTapeOrder:
                                // The LayupItem itself is passed as sender, which takes
                                // FlipTapeOrder's non-MenuItem branch. If the order changed, the
                                // pass loop below then walks the rebuilt pass children.
                                FlipTapeOrder(layer, null);
                                break;
                            case ContextMenuCommonActions.ShowFrames:
                                layer.ShowFrames = true;
                                break;
                            case ContextMenuCommonActions.HideFrames:
                                layer.ShowFrames = false;
                                break;
                            case ContextMenuCommonActions.ShowMotionPath:
                                layer.ShowMotionPath = true;
                                break;
                            case ContextMenuCommonActions.HideMotionPath:
                                layer.ShowMotionPath = false;
                                break;
                            case ContextMenuCommonActions.ShowPassNumber:
                                layer.ShowPassNumbers = true;
                                break;
                            case ContextMenuCommonActions.HidePassNumber:
                                layer.ShowPassNumbers = false;
                                break;
                            case ContextMenuCommonActions.ShowTapeGeometries:
                                layer.ShowTapes = true;
                                break;
                            case ContextMenuCommonActions.HideTapeGeometries:
                                layer.ShowTapes = false;
                                break;
                            case ContextMenuCommonActions.ShowTapeEdges:
                                layer.ShowTapeEdges = true;
                                break;
                            case ContextMenuCommonActions.HideTapeEdges:
                                layer.ShowTapeEdges = false;
                                break;
                            default:
                                break;
                        }
                    // layer children are passes
                    foreach (var pass in layer?.Children?.Where(c => c != null))
                    {
                        // Passes ignore the pass-number, tape-geometry, tape-edge and tape-order
                        // actions.
                        if (pass.IsChecked)
                            switch (action)
                            {
                                case ContextMenuCommonActions.Show:
                                    pass.Show = true;
                                    break;
                                case ContextMenuCommonActions.Hide:
                                    pass.Show = false;
                                    break;
                                case ContextMenuCommonActions.Supress:
                                    pass.Supress = true;
                                    break;
                                case ContextMenuCommonActions.Unsupress:
                                    pass.Supress = false;
                                    break;
                                case ContextMenuCommonActions.FlipDirection:
                                    pass.FlipDirection = !pass.FlipDirection;
                                    break;
                                case ContextMenuCommonActions.ShowFrames:
                                    pass.ShowFrames = true;
                                    break;
                                case ContextMenuCommonActions.HideFrames:
                                    pass.ShowFrames = false;
                                    break;
                                case ContextMenuCommonActions.ShowMotionPath:
                                    pass.ShowMotionPath = true;
                                    break;
                                case ContextMenuCommonActions.HideMotionPath:
                                    pass.ShowMotionPath = false;
                                    break;
                                default:
                                    break;
                            }
                    }
                }
            }
            // Redraw is switched back on before the single RedrawViews call, which shows every
            // change made in the loops at once.
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }

        /// <summary>
        /// Clears suppression on every checked laminate, ply and pass, the same effect as the
        /// Unsupress common action. A checked item inside an unchecked parent is still changed.
        /// </summary>
        public static void DoUnSupressMultiple(AddPathViewModel viewModel)
        {
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            // Null entries in Items and in each Children list are filtered out by Where before any
            // flag is set.
            foreach (var layup in viewModel.Items.Where(c => c != null))
            {
                if (layup.IsChecked)
                {
                    layup.Supress = false;
                }
                foreach (var layer in layup?.Children?.Where(c => c != null))
                {
                    if (layer.IsChecked)
                        layer.Supress = false;

                    foreach (var pass in layer?.Children?.Where(c => c != null))
                    {
                        if (pass.IsChecked)
                            pass.Supress = false;
                    }
                }
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// Sets suppression on every checked laminate, ply and pass. Parents and children are
        /// changed independently, each according to its own check mark.
        /// </summary>
        public static void DoSupressMultiple(AddPathViewModel viewModel)
        {
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            foreach (var layup in viewModel.Items.Where(c => c != null))
            {
                if (layup.IsChecked)
                {
                    layup.Supress = true;
                }
                foreach (var layer in layup?.Children?.Where(c => c != null))
                {
                    if (layer.IsChecked)
                        layer.Supress = true;

                    foreach (var pass in layer?.Children?.Where(c => c != null))
                    {
                        if (pass.IsChecked)
                            pass.Supress = true;
                    }
                }
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// Hides each checked item by setting Show to false at its own level. Unchecked items,
        /// including the children of a checked laminate, keep their own Show value.
        /// </summary>
        public static void DoHideMultiple(AddPathViewModel viewModel)
        {
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            foreach (var layup in viewModel.Items.Where(c => c != null))
            {
                if (layup.IsChecked)
                {
                    layup.Show = false;
                }
                foreach (var layer in layup?.Children?.Where(c => c != null))
                {
                    if (layer.IsChecked)
                        layer.Show = false;

                    foreach (var pass in layer?.Children?.Where(c => c != null))
                    {
                        if (pass.IsChecked)
                            pass.Show = false;
                    }
                }
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// Counterpart of DoHideMultiple: it sets Show to true on each checked item and ends with
        /// one redraw.
        /// </summary>
        public static void DoShowMultiple(AddPathViewModel viewModel)
        {
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            foreach (var layup in viewModel.Items.Where(c => c != null))
            {
                if (layup.IsChecked)
                {
                    layup.Show = true;
                }
                foreach (var layer in layup?.Children?.Where(c => c != null))
                {
                    if (layer.IsChecked)
                        layer.Show = true;

                    foreach (var pass in layer?.Children?.Where(c => c != null))
                    {
                        if (pass.IsChecked)
                            pass.Show = true;
                    }
                }
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// This method calls an operation on all items at the same level as the item clicked
        /// on in the layers tab. This method is also called from the layers tab of the gui.
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <param name="model"></param>
        public static void DoSelectAllSimilar(LayupItem selectedItem, AddPathViewModel model)
        {
            // Checks every sibling of the item at its own level: all laminates, all plies of the
            // item's laminate, or all passes of its ply. Items at other levels keep their state.
            // The parent item is found by number with First.
            var selectedItemtype = selectedItem.ItemType;
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            switch (selectedItemtype)
            {
                case LayupItemType.Layup:
                    foreach (var item in model.Items)
                    {
                        item.IsChecked = true;
                    }
                    break;
                case LayupItemType.Layer:
                    // The siblings of a ply are the children of the laminate item with the same
                    // LayupNumber.
                    var parentLayup = model.Items.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayup == null) return;
                    foreach (var item in parentLayup.Children)
                    {
                        item.IsChecked = true;
                    }
                    break;
                case LayupItemType.Pass:
                    var parentLayupItem = model.Items?.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayupItem == null) return;
                    // For a pass, the parent ply is found among that laminate's children by
                    // LayerNumber, and its children are the passes to check.
                    var layerChildren = parentLayupItem.Children?.First(i => i.LayerNumber == selectedItem.LayerNumber);
                    if (layerChildren == null) return;
                    foreach (var item in layerChildren?.Children)
                    {
                        item.IsChecked = true;
                    }
                    break;
                default:
                    break;
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// This method calls an operation on all items at the same level as the item clicked
        /// on in the layers tab. This method is also called from the layers tab of the gui.
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <param name="model"></param>
        public static void DoUnSelectAllSimilar(LayupItem selectedItem, AddPathViewModel model)
        {
            // Mirror of DoSelectAllSimilar: it unchecks the same set of siblings and leaves other
            // levels untouched.
            var selectedItemtype = selectedItem.ItemType;
            // Change redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            switch (selectedItemtype)
            {
                case LayupItemType.Layup:
                    foreach (var item in model.Items)
                    {
                        item.IsChecked = false;
                    }
                    break;
                case LayupItemType.Layer:
                    var parentLayup = model.Items.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayup == null) return;
                    foreach (var item in parentLayup.Children)
                    {
                        item.IsChecked = false;
                    }
                    break;
                case LayupItemType.Pass:
                    var parentLayupItem = model.Items?.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayupItem == null) return;
                    var layerChildren = parentLayupItem.Children?.First(i => i.LayerNumber == selectedItem.LayerNumber);
                    if (layerChildren == null) return;
                    foreach (var item in layerChildren?.Children)
                    {
                        item.IsChecked = false;
                    }
                    break;
                default:
                    break;
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// This method sets the checked state of all items to unchecked. 
        /// This method is also called from the layers tab of the gui.
        /// </summary>
        /// <param name="model"></param>
        public static void DoClearSelection(AddPathViewModel model)
        {
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);

            // Unlike the sibling operations, this walks every level of every laminate and unchecks
            // everything.
            foreach (var layup in model.Items)
            {
                layup.IsChecked = false;

                foreach (var layer in layup.Children)
                {
                    layer.IsChecked = false;

                    foreach (var pass in layer.Children)
                    {
                        pass.IsChecked = false;
                    }
                }

            }

            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /// <summary>
        /// This method expand the tree view at the same level as the current selected item.
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <param name="model"></param>
        public static void ExpandAllSimilar(LayupItem selectedItem, AddPathViewModel model)
        {
            // Sets IsExpanded on the same sibling set that DoSelectAllSimilar uses. There is no
            // redraw toggle and no RedrawViews call here; only the tree's expansion changes.
            var selectedItemtype = selectedItem.ItemType;
            switch (selectedItemtype)
            {
                case LayupItemType.Layup:
                    foreach (var item in model.Items)
                    {
                        item.IsExpanded = true;
                    }
                    break;
                case LayupItemType.Layer:
                    var parentLayup = model.Items.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayup == null) return;
                    foreach (var item in parentLayup.Children)
                    {
                        item.IsExpanded = true;
                    }
                    break;
                case LayupItemType.Pass:
                    var parentLayupItem = model.Items?.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayupItem == null) return;
                    var layerChildren = parentLayupItem.Children?.First(i => i.LayerNumber == selectedItem.LayerNumber);
                    if (layerChildren == null) return;
                    foreach (var item in layerChildren?.Children)
                    {
                        item.IsExpanded = true;
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// This method collapses the tree view at the same level as the current selected item.
        /// </summary>
        /// <param name="selectedItem"></param>
        /// <param name="model"></param>
        public static void CollapseAllSimilar(LayupItem selectedItem, AddPathViewModel model)
        {
            // Collapses the same sibling set that ExpandAllSimilar expands, again without any
            // redraw.
            var selectedItemtype = selectedItem.ItemType;
            switch (selectedItemtype)
            {
                case LayupItemType.Layup:
                    foreach (var item in model.Items)
                    {
                        item.IsExpanded = false;
                    }
                    break;
                case LayupItemType.Layer:
                    var parentLayup = model.Items.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayup == null) return;
                    foreach (var item in parentLayup.Children)
                    {
                        item.IsExpanded = false;
                    }
                    break;
                case LayupItemType.Pass:
                    var parentLayupItem = model.Items?.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayupItem == null) return;
                    var layerChildren = parentLayupItem.Children?.First(i => i.LayerNumber == selectedItem.LayerNumber);
                    if (layerChildren == null) return;
                    foreach (var item in layerChildren?.Children)
                    {
                        item.IsExpanded = false;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Flips the check state of each sibling at the item's level. For example, three plies
        /// checked, unchecked, checked become unchecked, checked, unchecked.
        /// </summary>
        public static void DoInvertSelect(LayupItem selectedItem, AddPathViewModel model)
        {
            var selectedItemtype = selectedItem.ItemType;
            // Change Redraw is used to prevent unneeded calls to OnPropertyChanged and
            // thus to conserve the state of the Tree view through user operations.
            AddPath.ChangeRedrawToggle(false);
            switch (selectedItemtype)
            {
                case LayupItemType.Layup:
                    foreach (var item in model.Items)
                    {
                        if (item.IsChecked)
                            item.IsChecked = false;
                        else item.IsChecked = true;
                    }
                    break;
                case LayupItemType.Layer:
                    var parentLayup = model.Items.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayup == null) return;
                    foreach (var item in parentLayup.Children)
                    {
                        if (item.IsChecked)
                            item.IsChecked = false;
                        else item.IsChecked = true;
                    }
                    break;
                case LayupItemType.Pass:
                    var parentLayupItem = model.Items?.First(i => i.LayupNumber == selectedItem.LayupNumber);
                    if (parentLayupItem == null) return;
                    var layerChildren = parentLayupItem.Children?.First(i => i.LayerNumber == selectedItem.LayerNumber);
                    if (layerChildren == null) return;
                    foreach (var item in layerChildren?.Children)
                    {
                        if (item.IsChecked)
                            item.IsChecked = false;
                        else item.IsChecked = true;
                    }
                    break;
                default:
                    break;
            }
            AddPath.ChangeRedrawToggle(true);
            AddPath.RedrawViews();
        }
        /*********************************************************************
         * Common Setters for a layers tab Binding 
         */

        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetVisibleStatus(LayupItem layupItem, bool setValue)
        {
            // Each case first checks that the list is non-empty and that the target exists, then
            // runs the same Find chain again to assign, so an unknown number is ignored without
            // error. Laminates write Visualization.ShowLayup, plies Visualization.ShowLayer,
            // passes ShowPass on the Pass.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.ShowLayup = setValue;
                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.ShowLayer = setValue;
                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList.Find(p => p.PassNumber == passNum).ShowPass = setValue;
                        }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetLayupAreaVisibility(LayupItem layupItem, bool setValue)
        {
            // Takes effect only for a laminate item whose laminate exists; every other case is
            // ignored.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            if (layupItem.ItemType == LayupItemType.Layup)
                if (AddPath.Instance.LayupList?.Count > 0)
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.ShowLayupArea = setValue;
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetMoldVisibility(LayupItem layupItem, bool setValue)
        {
            // Writes LayupMold.ShowMold, the field GetMoldVisibility reads, for an existing
            // laminate only.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            if (layupItem.ItemType == LayupItemType.Layup)
                if (AddPath.Instance.LayupList?.Count > 0)
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                    {
                        AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayupMold.ShowMold = setValue;
                    }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetBoundaryAreaVisibility(LayupItem layupItem, bool setValue)
        {
            // Boundary-area visibility is written for existing laminates only, to
            // Visualization.ShowBoundaryArea.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            if (layupItem.ItemType == LayupItemType.Layup)
                if (AddPath.Instance.LayupList?.Count > 0)
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.ShowBoundaryArea = setValue;
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetSupressStatus(LayupItem layupItem, bool setValue)
        {
            // Writes the suppression flag at the item's level. A ply returns right after writing.
            // A pass also triggers CalculateTravelPath on every pass of its ply, not just on the
            // one that changed.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).SupressLayup = setValue;
                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).SupressLayer = setValue;
                            return;
                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList.Find(p => p.PassNumber == passNum).SupressPass = setValue;
                            // Every pass in the ply is recalculated, from index 0 to the last,
                            // after the flag is written, so each calculation sees the new
                            // suppression state.
                            for (int i = 0; i < AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList.Count; i++)
                            {
                                AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList[i].CalculateTravelPath();
                            }
                            break;
                        }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetShowFrames(LayupItem layupItem, bool setValue)
        {
            // Laminates have no frame flag. A ply writes Visualization.ShowFrames. A pass writes
            // ShowFrames on the Pass and also requires passNum > -1, so an item with pass number
            // -1 is ignored.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.ShowFrames = setValue;
                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Count > 0 && passNum > -1)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList.Find(p => p.PassNumber == passNum).ShowFrames = setValue;
                        }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetFlipDirection(LayupItem layupItem, bool setValue)
        {
            // The model laminate, ply and pass are resolved by number, each step propagating null,
            // and then the matching tree items' index positions. The model flip runs first. After
            // it, the tree items' Name and RoboSimName are refreshed from the model, so labels
            // such as the "[F] " prefix follow the new state.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            var selectedLayup = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum);
            var selectedLayer = selectedLayup?.LayerList?.Find(l => l.LayerNumber == layerNum);
            var selectedPass = selectedLayer?.PassList?.Find(p => p.PassNumber == passNum);
            // now find view model collection item. always at top level.
            int viewModelLayupIndex = 0;
            int viewModelLayerIndex = 0;
            int viewModelPassIndex = 0;
            // find view model collection item.
            var viewModelLayup = AddPath.Instance.AddPathViewModel.Items.First(o => o.LayupNumber == layupNum);
            // The index is kept so that later writes go through Items[index]. First requires a
            // tree item with this LayupNumber to exist.
            viewModelLayupIndex = AddPath.Instance.AddPathViewModel.Items.IndexOf(viewModelLayup);
            // if layer or pass, 
            if (layupItem.ItemType != LayupItemType.Layup)
            {
                // find layer
                var viewModelLayer = AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children.First(o => o.LayerNumber == layerNum);
                // For ply and pass items, the ply's index among that laminate's children is found
                // the same way.
                viewModelLayerIndex = AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children.IndexOf(viewModelLayer);
                // if pass
                if (layupItem.ItemType == LayupItemType.Pass)
                {
                    // find pass
                    var viewModelPass = AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children.First(o => o.PassNumber == passNum);
                    viewModelPassIndex = AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children.IndexOf(viewModelPass);
                }
            }

            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    // The laminate flip runs only for a valid laminate; the tree renaming below
                    // runs in either case.
                    if (selectedLayup != null)
                        if (selectedLayup.IsValid)
                            selectedLayup.FlipLayupDirection(setValue);
                    AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Name = selectedLayup.ToString();
                    AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].RoboSimName = GetRoboSimItemName(layupItem);
                    // Children are paired by position: tree child i with LayerList[i], and
                    // grandchild j with PassList[j]. The tree order must therefore match the order
                    // and length of the model lists. Each child and grandchild also gets
                    // FlipDirection = setValue, the same value as the laminate.
                    for (int i = 0; i < AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children.Count; i++)
                    {
                        AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].Name = selectedLayup.LayerList[i].ToString();
                        AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].RoboSimName = GetRoboSimItemName(AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i]);
                        AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].FlipDirection = setValue;
                        for (int j = 0; j < AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].Children.Count; j++)
                        {
                            AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].Children[j].Name = selectedLayup.LayerList[i].PassList[j].ToString();
                            AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].Children[j].RoboSimName = GetRoboSimItemName(AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].Children[j]);
                            AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[i].Children[j].FlipDirection = setValue;
                        }
                    }
                    break;
                case LayupItemType.Layer:
                    // The ply flip requires the laminate, a non-empty ply list and the ply itself.
                    if (selectedLayup != null) if (selectedLayup.LayerList?.Count > 0) if (selectedLayer != null) selectedLayer.FlipLayerDirection(setValue);
                    AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Name = selectedLayer.ToString();
                    AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].RoboSimName = GetRoboSimItemName(layupItem);
                    // This ply's pass children are renamed and set to the ply's direction by
                    // position, as in the laminate case.
                    for (int i = 0; i < AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children.Count; i++)
                    {
                        AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children[i].Name = selectedLayer.PassList[i].ToString();
                        AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children[i].RoboSimName = GetRoboSimItemName(AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children[i]);
                        AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children[i].FlipDirection = setValue;
                    }
                    break;
                case LayupItemType.Pass:
                    // When FlipPassDirection returns false, the break skips the renaming and the
                    // tree keeps its old label.
                    if (selectedLayer != null) if (selectedLayer.PassList?.Count > 0 && selectedPass != null) if (!selectedPass.FlipPassDirection(setValue)) break;
                    AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children[viewModelPassIndex].Name = selectedPass.ToString();
                    AddPath.Instance.AddPathViewModel.Items[viewModelLayupIndex].Children[viewModelLayerIndex].Children[viewModelPassIndex].RoboSimName = GetRoboSimItemName(layupItem);
                    break;
            }
            // clear planning curves, they will be recalculated as needed.
            AddPath.Instance.AddPathDisplayConduit.PlanningCurves = new RhinoList<Curve>();
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetShowTapes(LayupItem layupItem, bool setValue)
        {
            // Only plies store tape-geometry visibility; laminate and pass items are ignored.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.ShowTapes = setValue;
                        }
                    break;
                case LayupItemType.Pass:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetShowTapeEdges(LayupItem layupItem, bool setValue)
        {
            // Tape-edge visibility is written only for plies; the other levels store no such flag.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.ShowTapeEdges = setValue;
                        }
                    break;
                case LayupItemType.Pass:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetShowPath(LayupItem layupItem, bool setValue)
        {
            // Plies and passes both store ShowMotionPath in their Visualization. The pass case
            // binds the ply with a type pattern and checks the pass before assigning.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.ShowMotionPath = setValue;
                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) is Layer layer)
                            if (layer.PassList?.Find(p => p.PassNumber == passNum) != null)
                            {
                                AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList.Find(p => p.PassNumber == passNum).Visualization.ShowMotionPath = setValue;
                            }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetShowPassNumber(LayupItem layupItem, bool setValue)
        {
            // Pass-number labels are a ply setting; laminate and pass items are ignored.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.ShowPassNumbers = setValue;
                        }
                    break;
                case LayupItemType.Pass:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the isExpanded state of the item in the tree view. Used in the Binding on
        /// the UI.
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="setValue"></param>
        public static void SetIsExpanded(LayupItem layupItem, bool setValue)
        {
            // Routes to Expand or UnExpand, which add their own guards; for example, Expand does
            // nothing for a ply with no passes.
            if (setValue)
                Expand(layupItem);
            else
                UnExpand(layupItem);

        }
        /// <summary>
        /// Sets the checked/unchecked state of the item. 
        /// </summary>
        /// <param name="layupItem"></param>
        /// <param name="value"></param>
        public static void SetIsChecked(LayupItem layupItem, bool value)
        {
            // Routes to Checked or UnChecked, which for passes also recolor the tape and redraw.
            if (value)
                Checked(layupItem);
            else
                UnChecked(layupItem);
        }
        /// <summary>
        /// Entry point for the selection binding; it routes to Select or UnSelect.
        /// </summary>
        public static void SetIsSelected(LayupItem layupItem, bool value)
        {
            if (value)
                Select(layupItem);
            else
                UnSelect(layupItem);
        }
        /// <summary>
        /// Clears the model's IsSelected. For a pass, the tape's look then falls back by priority:
        /// if the tree item is still checked, Checked reapplies the checked colors; otherwise the
        /// default fill, border color and border thickness return. Laminates and plies only change
        /// the flag and do not redraw.
        /// </summary>
        private static void UnSelect(LayupItem layupItem)
        {
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.IsSelected = false;

                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.IsSelected = false;

                        }
                    break;
                case LayupItemType.Pass:
                    var selectedPass = AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).PassList.Find(p => p.PassNumber == passNum);
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum) != null)
                        {
                            selectedPass.Visualization.IsSelected = false;
                            if (layupItem.IsChecked)
                            {
                                Checked(layupItem);
                            }
                            else
                            {
                                // Fill, border color and border thickness are restored together,
                                // so no part of the selected look remains.
                                selectedPass.Visualization.DisplayProperties.TapeColor = selectedPass.Visualization.DisplayProperties.DefaultTapeColor;
                                selectedPass.Visualization.DisplayProperties.TapeBorderColor = selectedPass.Visualization.DisplayProperties.DefaultTapeBorderColor;
                                selectedPass.Visualization.DisplayProperties.TapeBorderThickness = selectedPass.Visualization.DisplayProperties.DefaultTapeBorderThickness;
                            }
                            AddPath.RedrawViews();

                        }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Sets the model's IsSelected. For a pass with passNum &gt; -1, it also gives the tape the
        /// selected color for both fill and border, plus the selected border thickness, then
        /// redraws. GetSelectedStatus detects this state by comparing TapeColor with
        /// TapeSelectedColor.
        /// </summary>
        private static void Select(LayupItem layupItem)
        {
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.IsSelected = true;

                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.IsSelected = true;
                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0 && passNum > -1)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Find(p => p.PassNumber == passNum) is Pass selectedPass)
                        {
                            selectedPass.Visualization.IsSelected = true;
                            selectedPass.Visualization.DisplayProperties.TapeColor = selectedPass.Visualization.DisplayProperties.TapeSelectedColor;
                            selectedPass.Visualization.DisplayProperties.TapeBorderThickness = selectedPass.Visualization.DisplayProperties.TapeBorderThicknessSelected;
                            selectedPass.Visualization.DisplayProperties.TapeBorderColor = selectedPass.Visualization.DisplayProperties.TapeSelectedColor;

                            AddPath.RedrawViews();

                        }
                    break;
                default:
                    break;
            }
        }
        /*********************************************************************************************************************
         * Private Setters for the Binding - used in all the above methods 
         */
        /// <summary>
        /// Called from the Binding setter. This method "centralizes" the values.
        /// </summary>
        /// <param name="layupItem"></param>
        private static void Checked(LayupItem layupItem)
        {
            // Sets the model's IsChecked. For a pass, the colors follow the priority selected over
            // checked over default: a selected item keeps its selected look through Select;
            // otherwise the tape takes the checked look.
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.IsChecked = true;

                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.IsChecked = true;
                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) is Layer layer)
                            if (layer.PassList?.Find(p => p.PassNumber == passNum) is Pass selectedPass)
                            {
                                selectedPass.Visualization.IsChecked = true;
                                // Calling Select here means checking a pass never hides its
                                // selection highlight.
                                if (layupItem.IsSelected)
                                {
                                    Select(layupItem);
                                }
                                else
                                {
                                    // The checked look uses TapeCheckedColor for both fill and
                                    // border but the selected border thickness, so checked and
                                    // selected tapes share the same border width.
                                    selectedPass.Visualization.DisplayProperties.TapeColor = selectedPass.Visualization.DisplayProperties.TapeCheckedColor;
                                    selectedPass.Visualization.DisplayProperties.TapeBorderColor = selectedPass.Visualization.DisplayProperties.TapeCheckedColor;
                                    selectedPass.Visualization.DisplayProperties.TapeBorderThickness = selectedPass.Visualization.DisplayProperties.TapeBorderThicknessSelected;
                                }
                                AddPath.RedrawViews();

                            }

                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Clears IsChecked. A pass that is still selected keeps its selected look through Select;
        /// otherwise the default colors and thickness return. As in Checked, only the pass branch
        /// redraws.
        /// </summary>
        private static void UnChecked(LayupItem layupItem)
        {
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.IsChecked = false;

                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.IsChecked = false;

                        }
                    break;
                case LayupItemType.Pass:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) is Layer layer)
                            if (layer.PassList?.Find(p => p.PassNumber == passNum) is Pass selectedPass)
                            {
                                selectedPass.Visualization.IsChecked = false;
                                if (layupItem.IsSelected)
                                {
                                    Select(layupItem);
                                }
                                else
                                {
                                    selectedPass.Visualization.DisplayProperties.TapeColor = selectedPass.Visualization.DisplayProperties.DefaultTapeColor;
                                    selectedPass.Visualization.DisplayProperties.TapeBorderColor = selectedPass.Visualization.DisplayProperties.DefaultTapeBorderColor;
                                    selectedPass.Visualization.DisplayProperties.TapeBorderThickness = selectedPass.Visualization.DisplayProperties.DefaultTapeBorderThickness;
                                }
                                AddPath.RedrawViews();
                            }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A laminate is marked expanded only if it has at least one ply, and a ply only if it has
        /// at least one pass, so a childless item never stores IsExpanded = true. Passes have no
        /// expanded state.
        /// </summary>
        private static void Expand(LayupItem layupItem)
        {
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;
            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.IsExpanded = true;

                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                            if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum)?.PassList?.Count > 0)
                            {
                                AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.IsExpanded = true;
                            }
                    break;
                case LayupItemType.Pass:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Collapsing only needs the item to exist; unlike Expand, there is no child-count
        /// condition.
        /// </summary>
        private static void UnExpand(LayupItem layupItem)
        {
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;

            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    if (AddPath.Instance.LayupList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).Visualization.IsExpanded = false;

                        }
                    break;
                case LayupItemType.Layer:
                    if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Count > 0)
                        if (AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum) != null)
                        {
                            AddPath.Instance.LayupList.Find(l => l.LayupNumber == layupNum).LayerList.Find(l => l.LayerNumber == layerNum).Visualization.IsExpanded = false;

                        }
                    break;
                case LayupItemType.Pass:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the label used in the robot simulation tree from the current model state. A
        /// laminate with an empty name gives "Laminate {n+1}", so number 0 gives "Laminate 1". A
        /// named laminate gives its name followed by ", Total Plies: k". Either form gets a "[F] "
        /// prefix when the laminate IsFlipped.
        /// </summary>
        public static string GetRoboSimItemName(LayupItem layupItem)
        {
            int layupNum = layupItem.LayupNumber;
            int layerNum = layupItem.LayerNumber;
            int passNum = layupItem.PassNumber;

            switch (layupItem.ItemType)
            {
                case LayupItemType.Layup:
                    var lp = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum);
                    // k counts plies that are not suppressed and are valid; 4 plies with one
                    // suppressed give 3. The count falls back to 0 when the laminate or its ply
                    // list is missing.
                    int totalPlies = lp?.LayerList?.Count(l => l.SupressLayer == false && l.IsValid) ?? 0;
                    string name = lp.LayupName == string.Empty ? string.Format("{0}Laminate {1}", lp.IsFlipped ? "[F] " : "", layupNum + 1) : (lp.IsFlipped ? "[F] " : "") + lp.LayupName + string.Format(", Total Plies: {0}", totalPlies);

                    return name;
                case LayupItemType.Layer:
                    // Ply labels carry the stored orientation value; layer 1 at 45 gives "Ply 2,
                    // Orientation: 45", with "[F] " first when the ply is flipped.
                    var lp2 = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum);
                    var ply = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum);
                    double ang = ply?.LayerOrientation ?? 0;
                    return (ply.IsFlipped ? "[F] " : "") + "Ply " + (layerNum + 1) + ", Orientation: " + ang;
                case LayupItemType.Pass:
                    // Pass labels are "Tape {n+1}". The "[F] " prefix needs IsFlipped to be true,
                    // so a missing pass gives the plain label.
                    var lp3 = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum);
                    var pl3 = AddPath.Instance.LayupList?.Find(l => l.LayupNumber == layupNum)?.LayerList?.Find(l => l.LayerNumber == layerNum);
                    var tape = pl3?.PassList.Find(p => p.PassNumber == passNum);
                    return (tape?.IsFlipped == true ? "[F] " : "") + "Tape " + (passNum + 1);
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Turns a tree choice into the robot's target pose list. A null item means the whole
        /// program; a laminate, ply or pass item means only its frames, with home frames added at
        /// the points where the whole program would have them. Nothing happens while animation
        /// runs. The new list replaces Robot.TargetPositions and playback restarts at pose 0.
        /// </summary>
        public static void RobotTreeViewSelectionChanged(LayupItem layupItem, AddPathViewModel model)
        {
            if (model.AnimationOn)
                return;
            // Any exception while the list is built is caught and shown to the user, so it does
            // not reach the caller.
            try
            {
                RhinoList<RobotPose> targetPoints = new RhinoList<RobotPose>();

                // Active laminates are those that are valid and not suppressed. The first and last
                // anchors below are taken from this list in its order.
                var layupCount = AddPath.Instance.LayupList?.Where(lp => lp.SupressLayup == false && lp.IsValid)?.ToList();

                // With no active laminate there is nothing to simulate, and the robot keeps its
                // current target list.
                if (layupCount.Count() == 0)
                    return;

                var firstLayup = layupCount.First();
                // The first active ply is the first non-suppressed ply of the first active
                // laminate that has at least one non-suppressed pass; its first such pass is the
                // program's first pass. The last ply and last pass are found the same way from the
                // end. These anchors decide where the opening and closing home frames go.
                var firstLayer = firstLayup.LayerList?.Where(l => l.SupressLayer == false && l.PassList?.Any(p => p.SupressPass == false) == true)?.First();
                var firstPass = firstLayer.PassList?.Where(p => p.SupressPass == false)?.First();

                var lastLayup = layupCount.Last();
                var lastLayer = lastLayup.LayerList?.Where(l => l.SupressLayer == false && l.PassList?.Any(p => p.SupressPass == false) == true)?.Last();
                var lastPass = lastLayer.PassList?.Where(p => p.SupressPass == false)?.Last();

                // The workspace home plane, the external-axis permission and axes 7 and 8 are read
                // once and used for every frame below.
                Plane homePos = AddPath.Instance.WorkSpace.HomePosition;
                bool useExAxis = AddPath.Instance.CanUseExternalAxis;
                var exAxis7 = AddPath.Instance.WorkSpace.Axis7;
                var exAxis8 = AddPath.Instance.WorkSpace.Axis8;

                if (layupItem == null)
                {
                    //prior to generating all frames, reset ex axis to home
                    if (useExAxis)
                    {
                        // For the whole program, the external axes are sent to their starting
                        // positions once, before any frame is gathered.
                        if (exAxis7.IsValid)
                            AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(7, exAxis7.StartingPosition);
                        if (exAxis8.IsValid)
                            AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(8, exAxis8.StartingPosition);
                    }

                    // Whole program: each valid, non-suppressed laminate in list order, then its
                    // plies that have at least one active pass, then each active pass's
                    // RobotFramesList in stored order.
                    foreach (var layup in AddPath.Instance.LayupList.Where(lp => lp.IsValid))
                    {
                        if (layup.SupressLayup == false)
                        {
                            foreach (var layer in layup.LayerList)
                            {
                                if (layer.SupressLayer == false)
                                {
                                    if (layer.PassList.Count(p => p.SupressPass == false) != 0)
                                    {
                                        // && binds tighter than ||, so a home frame is inserted
                                        // when the laminate goes home after each ply, or the ply
                                        // has a custom home, or this is the program's first ply.
                                        // The second ply of the first laminate, with neither
                                        // option set, gets no home frame.
                                        if (layup.GoHomeAfterEachPly || layer.UseCustomHomePosition || (layer.LayerNumber == firstLayer.LayerNumber) && (layup.LayupNumber == firstLayup.LayupNumber))
                                        {

                                            //go home before each ply, first pt within a ply, when it has custom home pos or from first pt to first pt.
                                            homePos = AddPath.Instance.WorkSpace.HomePosition;
                                            // A ply's custom home replaces the workspace home for
                                            // this frame only; homePos is reset to the workspace
                                            // home before each insertion.
                                            if (layer.UseCustomHomePosition)
                                                homePos = layer.HomePosition;
                                            // Home frames are point-to-point moves typed
                                            // HomeProgStart. In the whole-program and laminate
                                            // paths, their ParentPass is the program's first pass.
                                            Frame homeFrame = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgStart, ParentPass = firstPass };

                                            homeFrame.CPlane.Plane = homePos;

                                            // Only a plane that is set and valid becomes a pose.
                                            // Otherwise no home frame is added and the pass frames
                                            // follow directly.
                                            if (homePos != Plane.Unset && homePos.IsValid && homePos.IsValid)
                                                targetPoints.Add(new RobotPose { CartesianPlane = homeFrame });

                                        }
                                        // start pts, travel pts, cut pts , end pts and external axis pts. 
                                        foreach (var pass in layer.PassList.Where(p => p.SupressPass == false))
                                        {
                                            // All robot frames of each active pass become poses in
                                            // stored order; suppressed passes contribute nothing.
                                            foreach (var framePt in pass.RobotFramesList)
                                                targetPoints.Add(new RobotPose { CartesianPlane = framePt });

                                        }
                                    }
                                }
                            }
                            // After the last active laminate's plies, a HomeProgEnd frame closes
                            // the program, using the last ply's custom home when it has one.
                            if (layup.LayupNumber == lastLayup.LayupNumber)
                            {

                                //home program end
                                homePos = AddPath.Instance.WorkSpace.HomePosition;
                                if (lastLayer.UseCustomHomePosition)
                                    homePos = lastLayer.HomePosition;
                                Frame homeprogramEnd = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgEnd, ParentPass = lastPass };
                                homeprogramEnd.CPlane.Plane = homePos;

                                if (homePos != Plane.Unset && homePos.IsValid)
                                    targetPoints.Add(new RobotPose { CartesianPlane = homeprogramEnd });
                            }
                        }
                    }

                }
                else
                {
                    // For a chosen item, its laminate is searched for only among the active
                    // laminates collected above.
                    int layupNum = layupItem.LayupNumber;
                    int layerNum = layupItem.LayerNumber;
                    int passNum = layupItem.PassNumber;
                    LayupItemType type = layupItem.ItemType;
                    var layupcounts = layupCount.ToList().Find(o => o.LayupNumber == layupNum);
                    switch (type)
                    {
                        case LayupItemType.Layup:
                            // Laminate: the same gathering as the whole program, but for this
                            // laminate only. Here the external axes return to their starting
                            // positions each time a home frame is inserted. The closing home frame
                            // is added only when this is the last active laminate.
                            if (layupcounts.SupressLayup == false)
                            {
                                foreach (var layer in layupcounts.LayerList)
                                {
                                    if (layer.SupressLayer == false)
                                    {
                                        if (layer.PassList.Count(p => p.SupressPass == false) != 0)
                                        {
                                            if (layupcounts.GoHomeAfterEachPly || layer.UseCustomHomePosition || (layer.LayerNumber == firstLayer.LayerNumber) && (layupcounts.LayupNumber == firstLayup.LayupNumber))
                                            {

                                                //go home before each ply, first pt within a ply, when it has custom home pos or from first pt to first pt.
                                                homePos = AddPath.Instance.WorkSpace.HomePosition;
                                                if (layer.UseCustomHomePosition)
                                                    homePos = layer.HomePosition;
                                                Frame homeFrame = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgStart, ParentPass = firstPass };

                                                homeFrame.CPlane.Plane = homePos;


                                                if (homePos != Plane.Unset && homePos.IsValid)
                                                    targetPoints.Add(new RobotPose { CartesianPlane = homeFrame });

                                                //send ex axis home
                                                if (useExAxis)
                                                {
                                                    if (exAxis7.IsValid)
                                                        AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(7, exAxis7.StartingPosition);
                                                    if (exAxis8.IsValid)
                                                        AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(8, exAxis8.StartingPosition);
                                                }
                                            }
                                            // start pts, travel pts, cut pts , end pts and external axis pts. 
                                            foreach (var pass in layer.PassList.Where(p => p.SupressPass == false))
                                            {
                                                foreach (var framePt in pass.RobotFramesList)
                                                    targetPoints.Add(new RobotPose { CartesianPlane = framePt });

                                            }
                                        }
                                    }
                                }
                                if (layupcounts.LayupNumber == lastLayup.LayupNumber)
                                {
                                    //home program end
                                    homePos = AddPath.Instance.WorkSpace.HomePosition;
                                    if (lastLayer.UseCustomHomePosition)
                                        homePos = lastLayer.HomePosition;

                                    Frame homeprogramEnd = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgEnd, ParentPass = lastPass };

                                    homeprogramEnd.CPlane.Plane = homePos;

                                    if (homePos != Plane.Unset && homePos.IsValid)
                                        targetPoints.Add(new RobotPose { CartesianPlane = homeprogramEnd });
                                }
                            }
                            break;
                        case LayupItemType.Layer:
                            {
                                // Ply: only this ply's frames. Its opening home frame's ParentPass
                                // is this ply's first active pass, and a closing frame is added
                                // only for the program's last ply.
                                var layer = layupcounts.LayerList.Find(l => l.LayerNumber == layerNum);
                                if (layer.SupressLayer == false)
                                {
                                    if (layer.PassList.Count(p => p.SupressPass == false) != 0)
                                    {
                                        // The opening home frame follows the same rule as in the
                                        // laminate path: a custom home, or going home after each
                                        // ply, or being the program's first ply.
                                        if ((layer.UseCustomHomePosition || layupcounts.GoHomeAfterEachPly) || (layupcounts.LayupNumber == firstLayup.LayupNumber) && (layer.LayerNumber == firstLayer.LayerNumber))
                                        {
                                            homePos = AddPath.Instance.WorkSpace.HomePosition;
                                            if (layer.UseCustomHomePosition)
                                                homePos = layer.HomePosition;
                                            Frame homeFrame = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgStart, ParentPass = layer.PassList.Where(p => p.SupressPass == false).First() };

                                            homeFrame.CPlane.Plane = homePos;

                                            if (homePos != Plane.Unset && homePos.IsValid)
                                                targetPoints.Add(new RobotPose { CartesianPlane = homeFrame });

                                            //send ex axis home
                                            if (useExAxis)
                                            {
                                                if (exAxis7.IsValid)
                                                    AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(7, exAxis7.StartingPosition);
                                                if (exAxis8.IsValid)
                                                    AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(8, exAxis8.StartingPosition);
                                            }

                                        }
                                        // start pts, travel pts, cut pts , end pts and external axis pts. 
                                        foreach (var pass in layer.PassList.Where(p => p.SupressPass == false))
                                        {
                                            foreach (var framePt in pass.RobotFramesList)
                                                targetPoints.Add(new RobotPose { CartesianPlane = framePt });
                                        }
                                        if (layupcounts.LayupNumber == lastLayup.LayupNumber && layer.LayerNumber == lastLayer.LayerNumber)
                                        {
                                            //home program end
                                            homePos = AddPath.Instance.WorkSpace.HomePosition;
                                            if (lastLayer.UseCustomHomePosition)
                                                homePos = lastLayer.HomePosition;
                                            Frame homeprogramEnd = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgEnd, ParentPass = lastPass };

                                            homeprogramEnd.CPlane.Plane = homePos;

                                            if (homePos != Plane.Unset && homePos.IsValid)
                                                targetPoints.Add(new RobotPose { CartesianPlane = homeprogramEnd });
                                        }
                                    }
                                }
                                break;
                            }
                        case LayupItemType.Pass:
                            {
                                // Pass: the pass's own frames, preceded by a home frame and
                                // followed by a closing frame only at the positions where the
                                // whole program has them.
                                var layer = layupcounts.LayerList.Find(l => l.LayerNumber == layerNum);
                                var pass = layer.PassList.Find(p => p.PassNumber == passNum);
                                if (pass.SupressPass == false)
                                {
                                    // True only for the program's very first pass, which always
                                    // starts from home.
                                    var isSelected = (layupcounts.LayupNumber == firstLayup.LayupNumber) && layer.LayerNumber == firstLayer.LayerNumber && pass.PassNumber == firstPass.PassNumber;

                                    // A home frame goes before the ply's first active pass when
                                    // the ply has a custom home or the laminate goes home after
                                    // each ply, and always before the program's first pass. The
                                    // second pass of a ply gets none.
                                    if ((layer.PassList.Where(p => p.SupressPass == false).Count() > 0 && layer.PassList.Where(p => p.SupressPass == false).First().PassNumber == pass.PassNumber &&
                                        (layer.UseCustomHomePosition || layupcounts.GoHomeAfterEachPly)) || isSelected)
                                    {
                                        // go home before each ply, first pt within a ply, when it has custom home pos or from first pt to first pt.
                                        homePos = AddPath.Instance.WorkSpace.HomePosition;
                                        if (layer.UseCustomHomePosition)
                                            homePos = layer.HomePosition;

                                        Frame homeFrame = new Frame { MotionType = MotionType.PTP, ParentPass = pass, FrameType = RobotFrameType.HomeProgStart };
                                        homeFrame.CPlane.Plane = homePos;

                                        if (homePos != Plane.Unset && homePos.IsValid)
                                            targetPoints.Add(new RobotPose { CartesianPlane = homeFrame });

                                        //send ex axis home
                                        if (useExAxis)
                                        {
                                            if (exAxis7.IsValid)
                                                AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(7, exAxis7.StartingPosition);
                                            if (exAxis8.IsValid)
                                                AddPath.Instance.AddPathViewModel.DoForwardKinameticsExternalAxis(8, exAxis8.StartingPosition);
                                        }
                                    }
                                    // start pts, travel pts, cut pts , end pts and external axis pts. 
                                    foreach (var framePt in pass.RobotFramesList)
                                        targetPoints.Add(new RobotPose { CartesianPlane = framePt });

                                    // Only the program's last pass gets the HomeProgEnd frame, and
                                    // its ParentPass is this pass.
                                    if (layupcounts.LayupNumber == lastLayup.LayupNumber && layer.LayerNumber == lastLayer.LayerNumber && pass.PassNumber == lastPass.PassNumber)
                                    {
                                        //home program end
                                        homePos = AddPath.Instance.WorkSpace.HomePosition;
                                        if (lastLayer.UseCustomHomePosition)
                                            homePos = lastLayer.HomePosition;

                                        Frame homeprogramEnd = new Frame { MotionType = MotionType.PTP, FrameType = RobotFrameType.HomeProgEnd, ParentPass = pass };

                                        homeprogramEnd.CPlane.Plane = homePos;

                                        if (homePos != Plane.Unset && homePos.IsValid)
                                            targetPoints.Add(new RobotPose { CartesianPlane = homeprogramEnd });
                                    }
                                }
                                break;
                            }
                    }
                }

                // An empty result leaves the robot's previous targets and the current pose
                // unchanged.
                if (targetPoints.Count > 0)
                {
                    // The new list replaces the robot's targets. RoboMaxFrames below is then set
                    // to the last valid pose index, so 12 poses give 11.
                    AddPath.Instance.WorkSpace.Robot.TargetPositions = targetPoints;

                    // restricts frame length
                    model.RoboMaxFrames = targetPoints.Count - 1;


                    // Either branch ends at pose 0: the property is assigned when the pose differs
                    // from 0, and SetCurrentPose(0) is called when it is already 0.
                    if (model.CurrentPose != 0)
                    {
                        model.CurrentPose = 0;
                    }
                    else
                    {
                        model.SetCurrentPose(0);
                    }
                }
            }
            catch (Exception ex)
            {
                // ex.ToString() puts the exception type, message and stack trace into the text the
                // user sees.
                AddPath.ShowMessage(ex.ToString(), "Runtime Error Occured");
            }
        }
    }
}
