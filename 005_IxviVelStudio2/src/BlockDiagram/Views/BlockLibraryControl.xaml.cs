/*
 * Presents a block library as a tree of groups with a panel of block previews for the selected
 * group, and starts a drag carrying the library entry of a pressed preview. Both dependency
 * properties share one callback, which does nothing until LuaService is set. After that, a
 * non-null Library enables the control, builds the tree and selects the first group. Tree items
 * map to groups and preview BlockViews map to entries. Selecting a tree item reloads the preview
 * panel, and pressing a preview starts drag-and-drop with its entry and press position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.BlockDiagram.Views {
    public partial class BlockLibraryControl {
        /// <summary>
        /// Library and LuaService share PropertyChangedCallback, so setting either one re-runs the
        /// setup.
        /// </summary>
        public static readonly DependencyProperty LibraryProperty =
            DependencyProperty.Register(nameof(Library), typeof(BlockLibrary), typeof(BlockLibraryControl),
                new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty LuaServiceProperty =
            DependencyProperty.Register(nameof(LuaService), typeof(ILuaService), typeof(BlockLibraryControl),
                new PropertyMetadata(PropertyChangedCallback));

        /// <summary>
        /// Filled by CreateSimpleBlockGraphic so that OnBlockMouseLeftButtonPressed can find the
        /// entry behind the pressed preview.
        /// </summary>
        private readonly Dictionary<BlockView, BlockLibraryEntry> blockViewEntryMap = [];
        private readonly Dictionary<InternalConnectorView, BlockLibraryEntry> connectorViewEntryMap = [];
        /// <summary>
        /// Filled by CreateSelectionTree and read whenever a tree item is selected.
        /// </summary>
        private readonly Dictionary<TreeViewItem, BlockLibraryGroup> treeItemGroupMap = [];
        private BlockLibraryGroup? selectedGroup;

        public BlockLibraryControl() {
            this.InitializeComponent();
            // The control stays disabled until the callback sees a non-null Library.
            this.IsEnabled = false;
        }

        public string ImageSourcePath { get; set; }

        public BlockLibrary? Library {
            get => (BlockLibrary?)this.GetValue(LibraryProperty);
            set => this.SetValue(LibraryProperty, value);
        }

        public ILuaService LuaService {
            get => (ILuaService)this.GetValue(LuaServiceProperty);
            set => this.SetValue(LuaServiceProperty, value);
        }

        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is BlockLibraryControl control) {
                // Previews need the Lua service to build their BlockInstantiation, so if Library
                // is set first, setup waits until LuaService is also set.
                if (control.LuaService is null) {
                    return;
                }

                if (control.Library is null) {
                    control.IsEnabled = false;
                    control.blockGroupsTreeViewItem.Items.Clear();
                }
                else {
                    control.IsEnabled = true;
                    control.CreateSelectionTree();
                    control.SetInitialGroup();
                }
            }
        }

        private void SetInitialGroup() {
            // The first group is selected by default; a library with no groups leaves the
            // selection and the panel unchanged.
            if (this.blockGroupsTreeViewItem.Items.Count > 0) {
                if (this.blockGroupsTreeViewItem.Items[0] is TreeViewItem item) {
                    this.selectedGroup = this.treeItemGroupMap[item];
                    // selectedGroup is set before SelectItem, and LoadSelectedGroup is then called
                    // directly instead of relying on the Selected event.
                    this.SelectItem(item);
                    this.LoadSelectedGroup();
                }
            }
        }

        private void CreateSelectionTree() {
            this.blockGroupsTreeViewItem.Items.Clear();
            if (this.Library is null) {
                return;
            }

            foreach (BlockLibraryGroup libraryGroup in this.Library.LibraryGroups) {
                var namePanel = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Margin = new Thickness(-20, 0, -20, 0),
                    Width = 140,
                };
                // An icon is shown only when the image bytes are present and non-empty.
                if (libraryGroup.ImageBytes is not null &&
                    libraryGroup.ImageBytes.Length > 0) {
                    var mem = new MemoryStream(libraryGroup.ImageBytes);
                    BitmapImage bmp = new();
                    bmp.BeginInit();
                    // OnLoad makes the bitmap read the whole stream during EndInit, so the image
                    // no longer depends on the stream afterwards.
                    bmp.CacheOption = BitmapCacheOption.OnLoad;
                    bmp.StreamSource = mem;
                    bmp.EndInit();
                    System.Windows.Controls.Image image = new() { Source = bmp };
                    namePanel.Children.Add(image);
                }

                var label = new Label {
                    Content = libraryGroup.Name,
                    VerticalContentAlignment = VerticalAlignment.Center
                };
                namePanel.Children.Add(label);
                TreeViewItem item = new() { Header = namePanel };
                item.Selected += this.OnGroupSelected;
                this.blockGroupsTreeViewItem.Items.Add(item);
                this.treeItemGroupMap.Add(item, libraryGroup);
            }
        }

        private void OnGroupSelected(object sender, RoutedEventArgs arguments) {
            if (sender is TreeViewItem selectedItem) {
                this.selectedGroup = this.treeItemGroupMap[selectedItem];
                this.LoadSelectedGroup();
            }
        }

        private void LoadSelectedGroup() {
            // The panel is cleared before the null check, so a missing group leaves it empty.
            this.blockSelectionStackPanel.Children.Clear();
            if (this.selectedGroup is null) {
                return;
            }

            foreach (BlockLibraryEntry entry in this.selectedGroup.Entries) {
                // Only simple entries get a preview; composite, internal-connector and any other
                // entries are skipped.
                switch (entry) {
                    case SimpleBlockLibraryEntry simpleBlockLibraryEntry: {
                        var blockGraphic = this.CreateSimpleBlockGraphic(simpleBlockLibraryEntry);
                        this.blockSelectionStackPanel.Children.Add(blockGraphic);
                        break;
                    }
                    case CompositeBlockLibraryEntry:
                        break;
                    case InternalConnectorLibraryEntry:
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Each call creates a BlockView at a default Position, registers it in blockViewEntryMap,
        /// subscribes to its press event, and chooses the graphic class from the block type; every
        /// graphic gets false as its second argument.
        /// </summary>
        private UserControl CreateSimpleBlockGraphic(SimpleBlockLibraryEntry entry) {
            BlockView graphicData = new BlockView(new BlockInstantiation(
                entry.Block,
                new Position(),
                LuaService));
            this.blockViewEntryMap.Add(graphicData, entry);
            graphicData.MouseLeftButtonPressed += this.OnBlockMouseLeftButtonPressed;
            switch (graphicData.Type) {
                case BlockType.Led:
                    return new LedBlock(graphicData, false);
                case BlockType.Function:
                    // Function blocks that are switches get the switch graphic; all other function
                    // blocks get the plain function graphic.
                    if (graphicData.Block.IsSwitch) {
                        return new SwitchBlockGraphic(graphicData, false);
                    }
                    return new FunctionBlockGraphic(graphicData, false);
                case BlockType.Input:
                case BlockType.Parameter:
                case BlockType.Output:
                    // Input, parameter and output blocks are told apart by their first property;
                    // First throws if the block has no properties.
                    if (graphicData.Properties.First() is ParameterIdPropertyView) {
                        return new ParameterInputOutput(graphicData, false);
                    }
                    return new InputOutputGraphic(graphicData, false);
                case BlockType.DataToLinkConnector:
                case BlockType.LinkToDataConnector:
                    return new LinkBlockGraphic(graphicData, false);
                default:
                    // Block types without a preview graphic throw here.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnBlockMouseLeftButtonPressed(object? sender, PointEventArgs e) {
            BlockLibraryEntry? blockLibraryEntry = null;
            if (sender is BlockView blockGraphicData) {
                // The indexer requires the sender to be a BlockView created by
                // CreateSimpleBlockGraphic.
                blockLibraryEntry = this.blockViewEntryMap[blockGraphicData];
            }

            if (blockLibraryEntry != null) {
                // The press position inside the block is carried with the entry in BlockDragData
                // as the correction value.
                HighPrecisionPoint correction = e.Position;
                BlockDragData data = new(blockLibraryEntry, correction);
                // Drop targets must request the data under the format key "BelsaBex.OTS.Block";
                // DoDragDrop returns only once the drag has ended.
                DataObject dragData = new("BelsaBex.OTS.Block", data);
                DragDrop.DoDragDrop(this, dragData, DragDropEffects.Move);
            }
        }

        private void SelectItem(TreeViewItem item) {
            try {
                // Calls TreeViewItem's non-public Select method with true through reflection; if
                // the method is not found or throws, the item simply stays unselected.
                MethodInfo? mi = typeof(TreeViewItem).GetMethod(
                    "Select",
                    BindingFlags.NonPublic | BindingFlags.Instance);
                mi?.Invoke(item, [true]);
            }
            catch {
            }
        }
    }
}
