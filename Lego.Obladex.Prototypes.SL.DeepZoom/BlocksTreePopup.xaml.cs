/*
 * A Silverlight ChildWindow that edits a tree of BlockElement items shown in TreeViewMain and
 * hands the edited tree back through the SaveBlocksData event. Load stores one copy of the
 * incoming collection in oldblocks for Cancel and binds another copy, through CallAddItemSource,
 * as objectTree and the tree's ItemsSource. The mouse handlers track selectedNode and oldNode.
 * Before the selection moves, SaveEditData offers to write pending edits (isDataEdited) into the
 * previously selected block through SaveSelectedBlock, which reads the detail fields and the
 * hit-area and video rows built by a DynamicStackPanel. Add, delete, copy and paste rebuild or
 * change objectTree, giving each new block an id one above the largest id that the recursive
 * GetMaxID finds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;


namespace Lego.Obladex.Prototypes.SL.DeepZoom
{
    public partial class BlocksTreePopup : ChildWindow
    {
        // Delegate for save blocks data
        public delegate void BlockSaveEvent(ObservableCollection<BlockElement> BlocksData);
        /// <summary>
        /// Raised by SaveAll_button_Click with a copy of the current tree. It is invoked directly,
        /// so a handler must be attached before the user saves a non-empty tree.
        /// </summary>
        public event BlockSaveEvent SaveBlocksData;
        
        /// <summary>
        /// Collection bound as TreeViewMain.ItemsSource. CallAddItemSource replaces it as a whole,
        /// a root-level paste adds to it in place, and the Unloaded handler sets it to null.
        /// </summary>
        private ObservableCollection<BlockElement> objectTree;
        /// <summary>
        /// Copy of objectTree that SaveAll_button_Click passes to SaveBlocksData.
        /// </summary>
        private ObservableCollection<BlockElement> saveBlocks;
        /// <summary>
        /// Snapshot taken in Load and refreshed on Save All; Cancel rebinds the tree from it.
        /// </summary>
        private ObservableCollection<BlockElement> oldblocks;
       
        /// <summary>
        /// Block whose details are in the right-hand pane; null means no selection, which makes Add
        /// and Paste work at root level.
        /// </summary>
        private BlockElement selectedNode;
        /// <summary>
        /// Previously selected block, which SaveEditData writes pending edits into; it starts as an
        /// empty BlockElement so the Id comparison in SaveEditData has an object before the first
        /// click.
        /// </summary>
        private BlockElement oldNode = new BlockElement();
        /// <summary>
        /// Copy taken by CopyButton_Click; pasteNode below is copied from it again on every paste,
        /// so one copy can be pasted many times with fresh ids.
        /// </summary>
        private BlockElement copyNode;
        private BlockElement pasteNode;
        
        /// <summary>
        /// Builds and reads the row panels inside BlockChildStackPanel and VideoChildStackPanel.
        /// </summary>
        private DynamicStackPanel dynamicStackPanel;

        /// <summary>
        /// Scratch values for id assignment; GetMaxID only ever raises maxChild, so each caller
        /// resets it to 0 first.
        /// </summary>
        private int childId;
        private int parentId;
        private int maxChild;

        /// <summary>
        /// Set by key presses, checkbox clicks and row add or delete; cleared after the save
        /// prompt, Save, Save All and Cancel.
        /// </summary>
        private bool isDataEdited;
        /// <summary>
        /// When true, SaveEditData checks for pending edits even if the newly selected block has
        /// the same id as oldNode.
        /// </summary>
        public bool isSelected;
        /// <summary>
        /// While true, both left-button-up handlers skip their selection work; each of them clears
        /// it afterwards.
        /// </summary>
        public bool isImageSelected;

        /// <summary>
        /// ProgramGuide hides the highlight, video, image upload and offset fields, while any other
        /// plugin type hides the highlight id field. The button handlers are attached in Loaded,
        /// not here.
        /// </summary>
        public BlocksTreePopup(PluginType pType)
        {
            InitializeComponent();

            objectTree = new ObservableCollection<BlockElement>();
            dynamicStackPanel = new DynamicStackPanel();

            // Loaded attaches four button handlers and Unloaded detaches the same four, so showing
            // the window again does not add duplicate subscriptions. Removing with a new delegate
            // instance works because delegates compare by target and method.
            Unloaded += new RoutedEventHandler(BlocksTreePopup_Unloaded);
            Loaded += new RoutedEventHandler(BlocksTreePopup_Loaded);

            if (pType == PluginType.ProgramGuide)
            {
                HighlightData.Visibility = Visibility.Collapsed;
                VideoData.Visibility = Visibility.Collapsed; 
                UploadImageData.Visibility = Visibility.Collapsed;
                offset_txt.Visibility = Visibility.Collapsed;
                offset_label.Visibility = Visibility.Collapsed;
            }
            else
            {
                highlighterid_txt.Visibility = Visibility.Collapsed;
                highlightid_label.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Load Control events and initialising the UI
        /// </summary>
        void BlocksTreePopup_Loaded(object sender, RoutedEventArgs e)
        {
            add_button.Click += new RoutedEventHandler(btn_add_Click);
            SaveAll_button.Click += new RoutedEventHandler(SaveAll_button_Click);
            Cancel_button.Click += new RoutedEventHandler(Cancel_button_Click);
            save_button.Click += new RoutedEventHandler(save_button_Click);
        }


        /// <summary>
        /// UnLoad control
        /// </summary>
        void BlocksTreePopup_Unloaded(object sender, RoutedEventArgs e)
        {
            // After unload, objectTree is null, so root-level Add and Paste do nothing until Load
            // binds a tree again.
            objectTree = null;
            copyNode = null;
            pasteNode = null;
            selectedNode = null;

            add_button.Click -= new RoutedEventHandler(btn_add_Click);
            SaveAll_button.Click -= new RoutedEventHandler(SaveAll_button_Click);
            Cancel_button.Click -= new RoutedEventHandler(Cancel_button_Click);
            save_button.Click -= new RoutedEventHandler(save_button_Click);
            // The copy was dropped above, so Paste is hidden as well, because AddPasteNode copies
            // copyNode.
            PasteButton.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// load callouts while launching the designer
        /// </summary>
        /// <param name="blocksCollection"></param>
        public void Load(ObservableCollection<BlockElement> blocksCollection)
        {
            // Counters reset for the new session; all later id assignment recomputes maxChild
            // through GetMaxID.
            maxChild = 0;
            childId = 0;
            oldblocks = new ObservableCollection<BlockElement>();
            // Cancel_button_Click restores the tree from this snapshot.
            oldblocks = CreateDeepCopy.DeepCopy(blocksCollection);

            // A null or empty input still binds an empty collection, so blocks can be built from
            // scratch with Add.
            if (blocksCollection != null && blocksCollection.Count > 0)
            {
                CallAddItemSource(blocksCollection);
            }
            else
            {
                CallAddItemSource(new ObservableCollection<BlockElement>());
            }
            childId = maxChild;

            //Collapse the blocks info
            BlocksInfo.Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Get maximum value of ID based on children collection
        /// </summary>
        /// <param name="nodes"></param>
        private void GetMaxID(ObservableCollection<BlockElement> nodes)
        {
            // Depth-first walk over every level that raises maxChild to the largest Id it finds.
            // Example: roots with ids 1 and 4, where root 1 has a child with id 7, give maxChild
            // 7, so the next new block gets 8. An empty collection leaves maxChild at 0.
            foreach (var child in nodes)
            {
                if (child.Id > maxChild)
                {
                    maxChild = child.Id;
                }
                // Only non-empty Children lists are descended into; Children is expected to be
                // non-null.
                if (child.Children.Count > 0)
                {
                    GetMaxID(child.Children);
                }
            }
        }


        /// <summary>
        /// update callout treeview items
        /// </summary>
        /// <param name="elements"></param>
        private void CallAddItemSource(ObservableCollection<BlockElement> elements)
        {
            // A null collection leaves the current binding and objectTree as they were.
            if (elements == null)
            {
                return;
            }
            // The tree is bound to the copy returned by CreateDeepCopy.DeepCopy, and objectTree
            // points at that same copy, so edits made through the tree and through objectTree stay
            // in step, while the passed collection is not bound.
            objectTree = new ObservableCollection<BlockElement>();
            objectTree = CreateDeepCopy.DeepCopy(elements);
            TreeViewMain.ItemsSource = objectTree;
        }

        /// <summary>
        /// A right-click on an item header selects that block, offering to save the edits of the
        /// block selected before. A right-click elsewhere keeps the current selection or clears an
        /// empty one. Either way, the context menu opens at the click point.
        /// </summary>
        private void TreeViewMain_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // Reverts the header of the block selected before the click to the read-only template;
            // this must happen before selectedNode changes.
            DisableEditForSelectedItem();

            if (sender is TextBlock)
            {
                selectedNode = (BlockElement)(sender as TextBlock).DataContext;
                // Runs after selectedNode points at the clicked block but before oldNode is
                // updated, so SaveEditData compares the two ids and writes into the old block.
                SaveEditData();
                oldNode = selectedNode;
                SetTreeviewItem(selectedNode);
                DisplayBlockInfo(selectedNode);

                CopyButton.Visibility = Visibility.Visible;
            }
            else
            {
                // Click outside any header: with a selection, pending edits are offered for saving
                // and Copy stays available.
                if (selectedNode != null)
                {
                    isSelected = true;
                    SaveEditData();

                    CopyButton.Visibility = Visibility.Visible;
                }
                else
                {
                    TreeViewMain.ClearSelection();
                    selectedNode = null;

                    // Copy is hidden because CopyButton_Click only copies selectedNode.
                    CopyButton.Visibility = Visibility.Collapsed;
                }
            }
            ShowContextMenu(e);
        }

        /// <summary>
        /// Left-click on an item header follows the same select sequence as the right-click
        /// handler, but it hides the context menu instead of opening it.
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;

            if (!isImageSelected)
            {
                DisableEditForSelectedItem();
                selectedNode = (BlockElement)(sender as TextBlock).DataContext;
                isSelected = true;
                SaveEditData();
                oldNode = selectedNode;
                SetTreeviewItem(selectedNode);
                HideContextMenu();
                DisplayBlockInfo(selectedNode);
            }
            isImageSelected = false;
        }

        /// <summary>
        /// Deselect path: pending edits to the current block are offered for saving, then the
        /// selection, the context menu and the detail pane are cleared.
        /// </summary>
        private void TreeViewMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!isImageSelected)
            {
                isImageSelected = false;
                DisableEditForSelectedItem();
                isSelected = true;
                // With isSelected true, SaveEditData prompts even though selectedNode has not
                // changed; it writes into oldNode, which is the block selected at this point.
                SaveEditData();
                selectedNode = null;
                TreeViewMain.ClearSelection();
                HideContextMenu();

                BlocksInfo.Visibility = Visibility.Collapsed;
            }
            isImageSelected = false;
        }

        /// <summary>
        /// Update selected block data if data has been changed
        /// </summary>
        private void SaveEditData()
        {
            // Prompts only when a block is selected, its id differs from oldNode or isSelected is
            // set, and edits are pending. Example: editing block 3 and then clicking block 5
            // leaves selectedNode 5 and oldNode 3. On OK, the detail fields, which still show
            // block 3, are saved into block 3, and selectedNode goes back to 5.
            if (selectedNode != null && (oldNode.Id != selectedNode.Id || isSelected))
            {
                if (isDataEdited)
                {
                    MessageBoxResult result = MessageBox.Show("Do you want to save changes?", "Blocks Save", MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        //save the current selected item
                        BlockElement tmp = selectedNode;
                        selectedNode = oldNode;

                        //update the data for old selected item and display the messages
                        SaveSelectedBlock();

                        //assigns the current selection
                        selectedNode = tmp;
                    }
                    // Cleared on OK and on Cancel, so edits refused here are dropped and the next
                    // selection change does not prompt again.
                    isDataEdited = false;
                }
            }
        }

        /// <summary>
        /// Moves the tree's visual selection to the item's container; a null item passes null,
        /// which clears it.
        /// </summary>
        private void SetTreeviewItem(BlockElement item)
        {
            TreeViewItem current = null;
            if (item != null)
            {
                current = TreeViewMain.GetContainerFromItem(item);
            }
            TreeViewMain.SetSelectedContainer(current);
        }

        /// <summary>
        /// Add child node to the selected node
        /// </summary>
        void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // With a selection, a blank child is added under selectedNode. Without one, a blank
            // root block is appended to a copy of ItemsSource and the copy is rebound.
            ObservableCollection<BlockElement> blocksCollectionparent = null;
            if (selectedNode != null)
            {
                if (objectTree != null && objectTree.Count > 0)
                {
                    maxChild = 0;
                    GetMaxID(objectTree);
                    childId = maxChild + 1;
                    // The new child's Parent_Id is the selected block's Id.
                    BlockElement blankBlock = new BlockElement("Block", childId, selectedNode.Id, 0, 0, 0, 0, 0, 0, 0, 0, "", "", "", 0,false,-1, -1);
                    selectedNode.Add(blankBlock);
                }
            }
            else
            {
                if (objectTree != null)
                {
                    blocksCollectionparent = new ObservableCollection<BlockElement>();
                    if (TreeViewMain.ItemsSource != null)
                    {
                        // Working on a copy and rebinding through CallAddItemSource replaces
                        // objectTree with the extended tree.
                        blocksCollectionparent = CreateDeepCopy.DeepCopy((ObservableCollection<BlockElement>)TreeViewMain.ItemsSource);
                    }

                    maxChild = 0;
                    GetMaxID(blocksCollectionparent);
                    childId = maxChild + 1;
                    // Root blocks use their own id as Parent_Id, as AddNode and AddPasteNode also
                    // do. Example: with ids up to 6, the new root gets id 7 and parent 7.
                    parentId = childId;
                    BlockElement blankBlock = new BlockElement("Block", childId, parentId, 0, 0, 0, 0, 0, 0, 0, 0, "", "", "", 0, false, -1, -1);
                    blocksCollectionparent.Add(blankBlock);
                    CallAddItemSource(blocksCollectionparent);
                }
            }
            // Selection is cleared afterwards, so the next Add goes to root level unless a block
            // is selected again.
            selectedNode = null;
            BlocksInfo.Visibility = Visibility.Collapsed;
            HideContextMenu();
        }

        /// <summary>
        /// Delete callouts from selected node
        /// </summary>
        void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // A child block is removed through its parent's Delete. A root block is removed from a
            // copy of ItemsSource by index, and the copy is rebound.
            ObservableCollection<BlockElement> blocksCollectionparent = null;
            if (selectedNode != null)
            {
                MessageBoxResult result = MessageBox.Show("Are you sure to delete " + selectedNode.Text + "?", "Alert!!!", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    TreeViewItem selectedItem = TreeViewMain.GetContainerFromItem(selectedNode);
                    if (selectedItem != null)
                    {
                        // The parent container is found from the visual tree; null means the
                        // selected block sits at root level.
                        TreeViewItem parent = selectedItem.GetParentTreeViewItem();

                        if (parent != null)
                        {
                            BlockElement parentItem = (BlockElement)parent.DataContext;
                            parentItem.Delete(selectedNode);
                        }
                        else
                        {
                            if (TreeViewMain.ItemsSource != null)
                            {
                                // The index is found by matching Id in ItemsSource and then
                                // applied to the copy, which holds the same items in the same
                                // order.
                                int i = 0;
                                int j = 0;
                                blocksCollectionparent = new ObservableCollection<BlockElement>();
                                blocksCollectionparent = CreateDeepCopy.DeepCopy((ObservableCollection<BlockElement>)TreeViewMain.ItemsSource);
                                foreach (BlockElement item in (IList<BlockElement>)TreeViewMain.ItemsSource)
                                {
                                    if (item.Id == selectedNode.Id)
                                    {
                                        i = j;
                                    }
                                    j++;
                                }
                                blocksCollectionparent.RemoveAt(i);
                                CallAddItemSource(blocksCollectionparent);
                            }
                        }

                    }
                    //Collapse the data from right side pane
                    BlocksInfo.Visibility = Visibility.Collapsed;
                }
                // Selection is cleared whether the user confirmed or cancelled.
                selectedNode = null;
            }
            else
            {
                // The message tells an empty tree apart from a missing selection.
                if (objectTree == null || objectTree.Count == 0)
                {
                    MessageBox.Show("No Items To Delete...");
                }
                else
                {
                    MessageBox.Show("Please Select The Block To Delete...");
                }
            }
            HideContextMenu();
        }

        /// <summary>
        /// Display ContexMenu based on where use clicked
        /// </summary>
        private void ShowContextMenu(MouseButtonEventArgs e)
        {
            // The menu is placed by Canvas.Left and Canvas.Top relative to TreeViewMain, so it
            // must sit in a Canvas for these values to apply. Clicks at X of 105 or more shift
            // left by 4 and others shift right by 45, so X 200 gives 196 and X 50 gives 95; the
            // top is always Y plus 40.
            e.Handled = true;

            Point mousePosition = e.GetPosition(TreeViewMain);
            ContextMenu.Visibility = Visibility.Visible;
            ContextMenu.IsOpen = true;
            double x;
            if (mousePosition.X >= 105)
            {
                x = mousePosition.X - 4;
            }
            else
            {
                x = mousePosition.X + 45;
            }
            ContextMenu.SetValue(Canvas.LeftProperty, x);
            ContextMenu.SetValue(Canvas.TopProperty, mousePosition.Y + 40);
        }

        /// <summary>
        /// Hide the context menu 
        /// </summary>
        private void HideContextMenu()
        {
            // Resets both Visibility and IsOpen, mirroring what ShowContextMenu sets.
            ContextMenu.Visibility = Visibility.Collapsed;
            ContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Crate number of blocks
        /// </summary>
        private void AddNode()
        {
            // Appends the number of root blocks typed in text_blocks, with consecutive ids after
            // the current maximum. Example: a largest id of 4 and input 3 give blocks 5, 6 and 7,
            // each its own parent.
            if (text_blocks.Text == "")
            {
                MessageBox.Show("Please enter the No of blocks");
                return;
            }

            try
            {
                int intNoOfBlocks = Convert.ToInt32(text_blocks.Text);

                if (intNoOfBlocks <= 0)
                {
                    MessageBox.Show("Please enter positive integer for adding blocks");
                    return;
                }

                ObservableCollection<BlockElement> blocksCollectionparent = new ObservableCollection<BlockElement>();

                if (TreeViewMain.ItemsSource != null)
                {
                    blocksCollectionparent = CreateDeepCopy.DeepCopy((ObservableCollection<BlockElement>)TreeViewMain.ItemsSource);
                }

                maxChild = 0;
                GetMaxID(blocksCollectionparent);
                // An empty tree starts at id 1; GetMaxID leaves 0 there, so both branches give the
                // same value.
                childId = blocksCollectionparent.Count > 0 ? maxChild + 1 : 1;

                for (int i = 0; i < intNoOfBlocks; i++)
                {
                    parentId = childId;
                    blocksCollectionparent.Add(new BlockElement("Block", childId, parentId, 0, 0, 0, 0, 0, 0, 0, 0, "", "","",0,false,-1, -1));
                    childId = childId + 1;
                }
                
                CallAddItemSource(blocksCollectionparent);
                BlocksInfo.Visibility = Visibility.Collapsed;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show("Please enter a valid integer for the number of blocks");
                return;
            }
        }
        /// <summary>
        /// Wired to add_button in Loaded: adds the typed number of root blocks, then closes the
        /// menu.
        /// </summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            AddNode();
            HideContextMenu();
        }

        /// <summary>
        /// Displays selected item's data in the right side
        /// </summary>
        private void DisplayBlockInfo(BlockElement block)
        {
            // A null block leaves the pane unchanged. Old rows are cleared before new ones are
            // built, so rows of the previously shown block do not remain.
            if (block != null)
            {
                BlockChildStackPanel.Children.Clear();
                VideoChildStackPanel.Children.Clear();
                BlocksInfo.Visibility = Visibility.Visible;
                DisplayBlockHitArea(block);
                DisplayBlockVideoPosition(block);
                blockname_txt.Text = block.Text;
                childid_txt.Text = block.Id.ToString();
                parentid_txt.Text = block.Parent_Id.ToString();
                highlight_x_txt.Text = block.Highlight_X.ToString();
                highlight_y_txt.Text = block.Highlight_Y.ToString();
                highlight_width_txt.Text = block.Highlight_Width.ToString();
                highlight_height_txt.Text = block.Highlight_Height.ToString();
                tooltip_txt.Text = block.TooltipText;
                highlighterid_txt.Text = block.HighlightId;
                highlightimage_txt.Text = block.HighlightImage;
                offset_txt.Text = block.Offset.ToString();
                ishighlight_checkbox.IsChecked = block.IsHighlight;

                // Row handlers can only be attached once the rows exist, so this follows the two
                // Display calls.
                CreateEvent(StackArea.BlockHitArea);
                CreateEvent(StackArea.BlockVideo);
            }

        }


        /// <summary>
        /// Three cases: a null list builds one row from StartVideoPos and EndVideoPos, an empty
        /// list builds one blank row, and otherwise one row per entry is built. The pane therefore
        /// always holds at least one row, which delbutton_Click relies on when it refuses to delete
        /// the last row.
        /// </summary>
        void DisplayBlockVideoPosition(BlockElement block)
        {
            if (block.videoPosition != null)
            {
                if (block.videoPosition.Count == 0)
                {
                    dynamicStackPanel.AddStackPanel(StackArea.BlockVideo, VideoChildStackPanel, null,null);
                }
                else
                {
                    for (int i = 1; i <= block.videoPosition.Count; i++)
                    {
                        dynamicStackPanel.AddStackPanel(StackArea.BlockVideo, VideoChildStackPanel, null, block.videoPosition[i - 1]);
                    }
                }
            }
            else
            {
                BlockVideoPosition video = new BlockVideoPosition(block.StartVideoPos, block.EndVideoPos);
                dynamicStackPanel.AddStackPanel(StackArea.BlockVideo, VideoChildStackPanel, null,video);
               }
        }
        /// <summary>
        /// Same three cases as the video rows, with the single fallback row taken from Blocks_X,
        /// Blocks_Y, Blocks_Width and Blocks_Height.
        /// </summary>
        void DisplayBlockHitArea(BlockElement block)
        {
            if (block.blockHitArea != null)
            {
                if (block.blockHitArea.Count == 0)
                {
                    dynamicStackPanel.AddStackPanel(StackArea.BlockHitArea, BlockChildStackPanel, null, null);
                }
                else
                {
                    for (int i = 1; i <= block.blockHitArea.Count; i++)
                    {
                        dynamicStackPanel.AddStackPanel(StackArea.BlockHitArea, BlockChildStackPanel, block.blockHitArea[i - 1], null);
                    }
                }
            }
            else
            {
                BlockHitArea hitArea = new BlockHitArea(block.Blocks_X, block.Blocks_Y, block.Blocks_Width, block.Blocks_Height);
                dynamicStackPanel.AddStackPanel(StackArea.BlockHitArea, BlockChildStackPanel,hitArea ,null);
            }
        }
        /// <summary>
        /// Save selected iten data
        /// </summary>
        private void save_button_Click(object sender, RoutedEventArgs e)
        {
            // The pending flag is cleared even when SaveSelectedBlock rejected the input.
            DisableEditForSelectedItem();
            SaveSelectedBlock();
            isDataEdited = false;
        }

        /// <summary>
        /// Writes the detail fields and rows into selectedNode; SaveEditData temporarily points
        /// selectedNode at oldNode to reuse it. Empty or non-numeric text throws a FormatException
        /// that is caught below. Highlight_X, Highlight_Y and Offset are converted during
        /// assignment, so an invalid value there is reported after the fields before it have
        /// already been written.
        /// </summary>
        private void SaveSelectedBlock()
        {
            try
            {
                if (selectedNode != null)
                {
                    List<BlockHitArea> blockHits = dynamicStackPanel.SaveBlockStackPanel(BlockChildStackPanel);
                    int hlWidth = Convert.ToInt32(highlight_width_txt.Text);
                    int hlHeight = Convert.ToInt32(highlight_height_txt.Text);

                    // A null list from SaveBlockStackPanel gets the same warning as a negative
                    // highlight size, and nothing is written.
                    if (blockHits == null || hlWidth < 0 || hlHeight < 0)
                    {
                        MessageBox.Show("Negative values not allow for width and height", "Warning!!!", MessageBoxButton.OK);
                    }
                    else
                    {
                        selectedNode.blockHitArea = blockHits;
                        selectedNode.Highlight_Width = hlWidth;
                        selectedNode.Highlight_Height = hlHeight;
                        selectedNode.Highlight_X = Convert.ToInt32(highlight_x_txt.Text);
                        selectedNode.Highlight_Y = Convert.ToInt32(highlight_y_txt.Text);
                        selectedNode.videoPosition = dynamicStackPanel.SaveVideoStackPanel(VideoChildStackPanel);
                        selectedNode.TooltipText = tooltip_txt.Text;
                        selectedNode.HighlightId = highlighterid_txt.Text;
                        selectedNode.HighlightImage = highlightimage_txt.Text;
                        selectedNode.Offset = Convert.ToInt32(offset_txt.Text);

                        // IsChecked is a nullable bool; only true counts, and an indeterminate
                        // null is stored as false.
                        bool isHighlight = false;
                        if (ishighlight_checkbox.IsChecked == true && ishighlight_checkbox.IsChecked != null)
                        {
                            isHighlight = true;
                        }
                        else
                        {
                            isHighlight = false;
                        }
                        selectedNode.IsHighlight = isHighlight;

                        MessageBox.Show("Data Saved For: " + selectedNode.Text.ToString());
                        DisableEditForSelectedItem();

                    }
                }
                else
                {
                    MessageBox.Show("Please select the node... ");
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                MessageBox.Show("Please Enter Valid Integer");
                return;
            }
        }

        /// <summary>
        /// Save all blocks and update the UI
        /// </summary>
        private void SaveAll_button_Click(object sender, RoutedEventArgs e)
        {
            // Save All sends a copy of objectTree and refreshes oldblocks, so a later Cancel
            // returns to this saved state.
            saveBlocks = new ObservableCollection<BlockElement>();
            if (TreeViewMain.ItemsSource != null)
            {
                saveBlocks = CreateDeepCopy.DeepCopy(objectTree);
                oldblocks = CreateDeepCopy.DeepCopy(objectTree);
            }

            if (saveBlocks != null && saveBlocks.Count > 0)
            {
                // An empty tree shows a message instead, and the window stays open.
                SaveBlocksData(saveBlocks);
                Close();
                BlocksInfo.Visibility = Visibility.Collapsed;
                text_blocks.Text = "";
            }
            else
            {
                MessageBox.Show("Please Populate the blocks");
            }
            HideContextMenu();
            isDataEdited = false;

        }

        /// <summary>
        /// Exit the window and re update with old data
        /// </summary>
        private void Cancel_button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel rebinds the tree from oldblocks without closing the window. Because
            // CallAddItemSource binds a copy, oldblocks stays intact for repeated cancels.
            if (oldblocks == null)
            {
                oldblocks = new ObservableCollection<BlockElement>();
            }
            
            CallAddItemSource(oldblocks);
            text_blocks.Text = "";
            BlocksInfo.Visibility = Visibility.Collapsed;
            isDataEdited = false;
            selectedNode = null;
            HideContextMenu();
        }

        #region BLOCK EVENTS
        /// <summary>
        /// Add Child stack panel with text boxes 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addrows_button_Click(object sender, RoutedEventArgs e)
        {
            // Adds a blank row; CreateEvent then detaches and reattaches handlers on every row, so
            // each row keeps exactly one subscription.
            dynamicStackPanel.AddStackPanel(StackArea.BlockHitArea, BlockChildStackPanel, null, null);
            CreateEvent(StackArea.BlockHitArea);
            isDataEdited = true;
        }

        /// <summary>
        /// Add  stack panel with video positions
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addvideorows_button_Click(object sender, RoutedEventArgs e)
        {
            // Same as addrows_button_Click, for a video row.
            dynamicStackPanel.AddStackPanel(StackArea.BlockVideo, VideoChildStackPanel,null,null);
            CreateEvent(StackArea.BlockVideo);
            isDataEdited = true;
        }

        /// <summary>
        /// Delete child stack panel
        /// </summary>
        private void delbutton_Click(object sender, RoutedEventArgs e)
        {
            // The row type comes from whether the button's Name contains "Video".
            HyperlinkButton hpbutton = (HyperlinkButton)sender;
            StackPanel stackPanel = hpbutton.Name.Contains("Video") ? VideoChildStackPanel : BlockChildStackPanel;
            StackArea stackArea = hpbutton.Name.Contains("Video") ? StackArea.BlockVideo : StackArea.BlockHitArea;

            // The last row of a list cannot be removed, matching the at-least-one-row rule of the
            // Display methods.
            if (stackPanel.Children.Count == 1)
            {
                MessageBox.Show("This is a only item in list.You can not delete this item");
                return;
            }

            MessageBoxResult result = MessageBox.Show("Are you sure to delete?", "Alert!!", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                // The row is only removed when a block is selected.
                if (selectedNode != null)
                {
                    dynamicStackPanel.DeleteChildStackPanel(stackArea, hpbutton, stackPanel);

                    isDataEdited = true;
                }
            }

        }
      
        /// <summary>
        /// Check any has been changed and marking it that to update once item is deselecting
        /// </summary>
        private void text_keyUp(object sender, KeyEventArgs e)
        {
            // Tab is ignored, so moving focus between fields does not count as an edit.
            if (e.Key == Key.Tab) return;
            isDataEdited = true;
            // Any other key marks edits as pending and returns the selected header to the
            // read-only template.
            DisableEditForSelectedItem();
        }
        #endregion BLOCK EVENTS
        #region EDIT/COPY/PASTE

        /// <summary>
        /// Toggling the highlight checkbox counts as an edit, so it triggers the save prompt on the
        /// next selection change.
        /// </summary>
        private void ishighlight_checkbox_Click(object sender, RoutedEventArgs e)
        {
            isDataEdited = true;
            DisableEditForSelectedItem();
        }

        /// <summary>
        /// Swaps the selected item's header to the edit template.
        /// </summary>
        void EditButton_Click(object sender, RoutedEventArgs e)
        {
            EnableEditForSelectedItem();
            HideContextMenu();
        }
        /// <summary>
        /// Register the events of Stack panel and button 
        /// </summary>
        /// <param name="_stackArea"></param>
        void CreateEvent(StackArea _stackArea)
        {
            // Detaches and then attaches each handler, so calling this after every row addition
            // does not stack duplicate subscriptions. The foreach casts every child to
            // BlockStackPanel or VideoStackPanel, so any other child type would throw.
            StackPanel stackPanel;
            if (_stackArea == StackArea.BlockHitArea)
            {
                stackPanel = BlockChildStackPanel;
                foreach (BlockStackPanel child in stackPanel.Children)
                {
                    child.blockX_text.KeyUp -= new KeyEventHandler(text_keyUp);
                    child.blockY_text.KeyUp -= new KeyEventHandler(text_keyUp);
                    child.blockWidth_text.KeyUp -= new KeyEventHandler(text_keyUp);
                    child.blockHeight_text.KeyUp -= new KeyEventHandler(text_keyUp);
                    child.delete_button.Click -= new RoutedEventHandler(delbutton_Click);

                    child.blockX_text.KeyUp += new KeyEventHandler(text_keyUp);
                    child.blockY_text.KeyUp += new KeyEventHandler(text_keyUp);
                    child.blockWidth_text.KeyUp += new KeyEventHandler(text_keyUp);
                    child.blockHeight_text.KeyUp += new KeyEventHandler(text_keyUp);
                    child.delete_button.Click += new RoutedEventHandler(delbutton_Click);
                }
            }
            else
            {
                stackPanel = VideoChildStackPanel;
                foreach (VideoStackPanel child in stackPanel.Children)
                {
                    child.videoEnd_text.KeyUp -= new KeyEventHandler(text_keyUp);
                    child.videoStart_text.KeyUp -= new KeyEventHandler(text_keyUp);
                    child.VideoButton_delete.Click -= new RoutedEventHandler(delbutton_Click);

                    child.videoEnd_text.KeyUp += new KeyEventHandler(text_keyUp);
                    child.videoStart_text.KeyUp += new KeyEventHandler(text_keyUp);
                    child.VideoButton_delete.Click += new RoutedEventHandler(delbutton_Click);
                }
            }
        }

        /// <summary>
        /// Enable the edit mode for index item which is selected
        /// </summary>
        private void EnableEditForSelectedItem()
        {
            // Without a selection, the message tells an empty tree apart from a missing selection.
            if (selectedNode != null)
            {
                SetTemplateForSelectedItem("TreeViewMainEditTemplate");
            }
            else
            {
                if (objectTree == null || objectTree.Count == 0)
                {
                    MessageBox.Show("No Items To Edit...");
                }
                else
                {
                    MessageBox.Show("Please Select The Block To Edit...");
                }
            }
        }

        /// <summary>
        /// Disable editmode for selected item
        /// </summary>
        private void DisableEditForSelectedItem()
        {
            // Does nothing when no block is selected.
            if (selectedNode != null)
            {
                SetTemplateForSelectedItem("TreeViewMainReadTemplate");
            }
        }

        /// <summary>
        /// Set treeviewitem to treeview for displaying the data (either for edit or readonly)
        /// </summary>
        private void SetTemplateForSelectedItem(string templateName)
        {
            // The template is taken from the window's Resources by key; only a container that
            // GetContainerFromItem finds has its header template changed.
            HierarchicalDataTemplate itemDataTemplate = (HierarchicalDataTemplate)Resources[templateName];
            TreeViewItem selectedItem = TreeViewMain.GetContainerFromItem(selectedNode);

            if (selectedItem != null)
            {
                selectedItem.HeaderTemplate = itemDataTemplate;
            }
        }

        private void CopyButton_Click(object sender, RoutedEventArgs e)
        {
            // Paste becomes available only after a block has been copied, which guarantees
            // copyNode is set when AddPasteNode runs.
            if (selectedNode != null)
            {
                copyNode = null;
                copyNode = CreateDeepCopy.DeepCopy(selectedNode);
                PasteButton.Visibility = Visibility.Visible;
            }
            HideContextMenu();
        }
        void PasteButton_Click(object sender, RoutedEventArgs e)
        {
            if (objectTree != null)
            {
                AddPasteNode();
            }
            HideContextMenu();
        }

        /// <summary>
        /// Add copied node to the selected node
        /// </summary>
        private void AddPasteNode()
        {
            // Every paste copies copyNode again, so copyNode keeps its ids and can be pasted
            // repeatedly. The pasted block gets the maximum id plus 1, and its descendants
            // continue from there. Its parent is the selected block, or itself at root level.
            pasteNode = null;
            pasteNode = CreateDeepCopy.DeepCopy(copyNode);

            maxChild = 0;
            GetMaxID(objectTree);
            childId = maxChild + 1;
            pasteNode.Id = childId;
            pasteNode.Parent_Id = selectedNode == null ? childId : selectedNode.Id;
            // Renumbers descendants from childId, which now equals the pasted block's id.
            UpdateChildNodes(pasteNode);

            if (selectedNode != null)
            {
                selectedNode.Add(pasteNode); 
            }
            else
            {
                // The block is added straight to objectTree, the bound ObservableCollection, so
                // the tree shows it without a rebind.
                objectTree.Add(pasteNode);
            }
        }

        /// <summary>
        /// Pre-order renumbering: each child takes the next id and its own subtree is numbered
        /// before its next sibling. Example: a pasted id of 11 with children A (which has child A1)
        /// and B gives A 12, A1 13 and B 14.
        /// </summary>
        private void UpdateChildNodes(BlockElement _pastenode)
        {
            foreach (BlockElement child in _pastenode.Children)
            {
                childId += 1;
                child.Id = childId;
                child.Parent_Id = _pastenode.Id;
                if (child.Children.Count > 0)
                {
                    UpdateChildNodes(child);
                }
            }

        }
        #endregion EDIT/COPY/PASTE


        /// <summary>
        /// Delete the highlight image of the selected block
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deletehighlight_button_Click(object sender, RoutedEventArgs e)
        {
            // Checks the text field, not the block. A confirmed delete clears the image and
            // highlight flag on the block and in the form at once, without going through
            // isDataEdited, and only when a block is selected.
            if(string.IsNullOrEmpty(highlightimage_txt.Text))
                {
                    MessageBox.Show("No highlight image to delete...");
                    return;
                }
                MessageBoxResult result = MessageBox.Show("Are you sure to delete this highlight image?", "Delete Image", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    if (selectedNode != null)
                    {
                        selectedNode.HighlightImage = "";
                        highlightimage_txt.Text = "";
                        selectedNode.IsHighlight = false;
                        ishighlight_checkbox.IsChecked = false;
                    }
                }
           
        }

    
    }
}
