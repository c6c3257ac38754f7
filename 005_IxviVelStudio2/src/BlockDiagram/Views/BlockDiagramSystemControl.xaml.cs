/*
 * Shows each diagram of a diagram system as its own tab and keeps the tabs in step with the
 * diagram views. Setting DiagramSystem rebuilds every tab through CreateTabs and subscribes to the
 * system's list and selection events. diagramTabMap links each diagram view to its tab, and header
 * colour updates, renames and selection all look tabs up through it. Selection flows both ways:
 * picking a tab writes SelectedDiagram, and the system's SelectionChanged selects the matching
 * tab. CreateTabs detaches the tab handler while it rebuilds, so clearing and refilling the tabs
 * never writes a selection back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Views;

namespace IxviVelStudio2.BlockDiagram.Views {
    public partial class BlockDiagramSystemControl {
        /// <summary>
        /// Every change of this property goes through DiagramSystemChangedCallback to
        /// UpdateDiagramSystem, which receives both the old and the new value.
        /// </summary>
        public static readonly DependencyProperty DiagramSystemProperty =
            DependencyProperty.Register(nameof(DiagramSystem), typeof(BlockDiagramSystemView),
                typeof(BlockDiagramSystemControl),
                new PropertyMetadata(DiagramSystemChangedCallback));

        /// <summary>
        /// A single blur effect with radius 10 is shared by every header rectangle this control
        /// creates.
        /// </summary>
        private readonly BlurEffect blurEffect;
        private BlockDiagramSystemView? diagramSystem;
        /// <summary>
        /// Maps each diagram view to the tab built for it; it is cleared and refilled together with
        /// the tab items.
        /// </summary>
        private readonly Dictionary<BlockDiagramView, TabItem> diagramTabMap = [];

        public BlockDiagramSystemControl() {
            this.InitializeComponent();
            this.blurEffect = new BlurEffect { Radius = 10 };
            this.mainTabControl.SelectionChanged += this.OnTabSelectionChanged;
        }

        private static void DiagramSystemChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            if (d is BlockDiagramSystemControl control) {
                control.UpdateDiagramSystem(e.OldValue as BlockDiagramSystemView, e.NewValue as BlockDiagramSystemView);
            }
        }

        private void UpdateDiagramSystem(BlockDiagramSystemView? oldValue, BlockDiagramSystemView? newValue) {
            // Assigning the same instance again does nothing, so the tabs are not rebuilt.
            if (!ReferenceEquals(newValue, oldValue)) {
                if (newValue is null) {
                    this.mainTabControl.Items.Clear();
                    this.diagramTabMap.Clear();
                    this.diagramSystem = null;
                }
                else {
                    // The previous system's handlers are removed first, so its list and selection
                    // events no longer reach this control.
                    if (oldValue is not null) {
                        oldValue.DiagramListChanged -= this.OnDiagramListChanged;
                        oldValue.SelectionChanged -= this.OnSelectedDiagramChanged;
                    }

                    this.diagramSystem = newValue;
                    // The tabs are built before the handlers are attached, so the first build runs
                    // without events arriving mid-way.
                    this.CreateTabs();
                    this.diagramSystem.DiagramListChanged += this.OnDiagramListChanged;
                    this.diagramSystem.SelectionChanged += this.OnSelectedDiagramChanged;
                }
            }
        }

        public BlockDiagramSystemView DiagramSystem {
            get => (BlockDiagramSystemView)this.GetValue(DiagramSystemProperty);
            set => this.SetValue(DiagramSystemProperty, value);
        }

        private void CreateTabs() {
            // The handler is detached here because clearing and refilling the items raises
            // SelectionChanged, which would otherwise overwrite SelectedDiagram.
            this.mainTabControl.SelectionChanged -= this.OnTabSelectionChanged;
            this.mainTabControl.Items.Clear();
            this.diagramTabMap.Clear();
            if (this.diagramSystem is not null) {
                foreach (BlockDiagramView diagramView in this.diagramSystem.Diagrams) {
                    var diagram =
                        new BlockDiagramGraphic(this.DiagramSystem.ImagePath) { DiagramView = diagramView };
                    // The header Grid always has the status rectangle as child 0 and the name
                    // TextBlock as child 1, layered in one cell; UpdateTabHeader and OnNameChanged
                    // depend on these indices.
                    var headerPanel = new Grid();
                    // An error takes priority over found blocks, so a view with both gets a red
                    // header.
                    if (diagramView.IsShowingError) {
                        var errorRectangle = new Rectangle { Fill = System.Windows.Media.Brushes.Red };
                        errorRectangle.Opacity = 0.7;
                        errorRectangle.Effect = this.blurEffect;
                        headerPanel.Children.Add(errorRectangle);
                    }
                    else if (diagramView.ContainsFoundBlocks) {
                        var foundRectangle = new Rectangle { Fill = System.Windows.Media.Brushes.CornflowerBlue };
                        foundRectangle.Opacity = 0.7;
                        foundRectangle.Effect = this.blurEffect;
                        headerPanel.Children.Add(foundRectangle);
                    }
                    else {
                        // A transparent rectangle is still added so the child order stays the same
                        // whatever the status.
                        var transparentRectangle = new Rectangle() { Fill = System.Windows.Media.Brushes.Transparent };
                        transparentRectangle.Effect = this.blurEffect;
                        transparentRectangle.Opacity = 0.7;
                        headerPanel.Children.Add(transparentRectangle);
                    }

                    var headerTextBlock = new TextBlock { Text = diagramView.Name };
                    headerPanel.Children.Add(headerTextBlock);
                    // Tag holds the view so OnTabSelectionChanged can map the selected tab back to
                    // its diagram.
                    TabItem tabItem = new() { Header = headerPanel, Content = diagram, Tag = diagramView };
                    this.mainTabControl.Items.Add(tabItem);
                    diagramView.NameChanged += this.OnNameChanged;
                    diagramView.FoundBlockStatusChanged += this.OnFoundBlockStatusChanged;
                    diagramView.ErrorStatusChanged += this.OnErrorStatusChanged;
                    this.diagramTabMap.Add(diagramView, tabItem);
                }

                // SelectedDiagram must be one of the listed diagrams, because the indexer throws
                // KeyNotFoundException for a view with no tab.
                this.mainTabControl.SelectedItem = this.diagramTabMap[this.diagramSystem.SelectedDiagram];
            }

            this.mainTabControl.SelectionChanged += this.OnTabSelectionChanged;
        }

        private void UpdateTabHeader(BlockDiagramView diagramView) {
            if (this.diagramTabMap.TryGetValue(diagramView, out TabItem? tabitem)) {
                if (tabitem.Header is Grid headerContainer) {
                    // Only the Fill of the existing rectangle changes; the exception is thrown if
                    // child 0 is not a Rectangle.
                    Rectangle headerRectangle = headerContainer.Children[0] as Rectangle
                                                ?? throw new ArgumentNullException(nameof(headerRectangle));
                    // The colours follow the same priority as CreateTabs: red for an error,
                    // CornflowerBlue for found blocks, otherwise transparent.
                    if (diagramView.IsShowingError) {
                        headerRectangle.Fill = System.Windows.Media.Brushes.Red;
                    }
                    else if (diagramView.ContainsFoundBlocks) {
                        headerRectangle.Fill = System.Windows.Media.Brushes.CornflowerBlue;
                    }
                    else {
                        headerRectangle.Fill = System.Windows.Media.Brushes.Transparent;
                    }
                }
            }
        }

        private void OnFoundBlockStatusChanged(object? sender, FoundStateChangedEventArgs e) {
            if (sender is BlockDiagramView diagramView) {
                this.UpdateTabHeader(diagramView);
            }
        }

        private void OnErrorStatusChanged(object? sender, ErrorStateChangedEventArgs e) {
            if (sender is BlockDiagramView diagramView) {
                this.UpdateTabHeader(diagramView);
            }
        }

        private void OnSelectedDiagramChanged(object? sender, EventArgs e) {
            if (sender is BlockDiagramView diagramView) {
                // The indexer requires the sending view to have a tab in the map.
                this.mainTabControl.SelectedItem = this.diagramTabMap[diagramView];
            }
        }

        private void OnDiagramListChanged(object? sender, EventArgs e) {
            // Any change to the diagram list rebuilds all tabs from scratch.
            this.CreateTabs();
        }

        private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs eventArguments) {
            // SelectedItem can be null, or the system can be unset, and in those cases nothing is
            // written back.
            if (this.mainTabControl.SelectedItem is TabItem tabItem &&
                tabItem.Tag is BlockDiagramView diagramView &&
                this.diagramSystem is not null) {
                this.diagramSystem.SelectedDiagram = diagramView;
            }
        }

        private void OnNameChanged(BlockDiagramView diagramView, string name) {
            // An empty map means no tabs exist yet, so the rename is ignored; a rename for a
            // diagram without a tab is ignored as well.
            if (this.diagramTabMap.Count > 0) {
                if (this.diagramTabMap.TryGetValue(diagramView, out TabItem? tabItem) &&
                    tabItem.Header is Grid headerPanel) {
                    // Index 1 is the name TextBlock placed there by CreateTabs.
                    if (headerPanel.Children[1] is TextBlock textBlock) {
                        textBlock.Text = name;
                    }
                }
            }
        }
    }
}
