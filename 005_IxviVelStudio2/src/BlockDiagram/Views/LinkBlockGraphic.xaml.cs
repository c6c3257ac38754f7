/*
 * Draws a link block: a single outline placed left or right according to the flip state, a name
 * label, selection, error and found overlays, and at most one connection point. In functional mode
 * it adds a context menu, hides the title text and follows the view's selection, move,
 * configuration, error and found events. Otherwise it hides the label, clears the margin and only
 * reports mouse presses. Mouse positions are sent relative to blockCanvas without any offset.
 * Configuration changes rerun both geometry methods, which read the current view state each time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaBex.Ots.BlockDiagram.Events;
using BelsaBex.Ots.BlockDiagram.Structure;
using BelsaBex.Ots.BlockDiagram.Views;
using IxviVelStudio2.Extensions;

namespace IxviVelStudio2.BlockDiagram.Views
{
    /// <summary>
    /// Interaction logic for LinkBlockGraphic.xaml
    /// </summary>
    public partial class LinkBlockGraphic
    {
        private const double SelectionOpacity = 0.2;

        private readonly IBlockView blockView;
        private readonly bool isFunctional;

        /// <summary>
        /// The menu items are kept as fields so OnContextMenuOpening can show or collapse them each
        /// time the menu opens; they are null in non-functional mode.
        /// </summary>
        private MenuItem changeNameMenuItem;
        private ConnectionPointGraphic connectionPointGraphic;
        private MenuItem findBlocksMenuItem;
        private MenuItem flipMenuItem;
        private MenuItem hideFoundBlocksMenuItem;

        public LinkBlockGraphic(IBlockView blockView, bool isFunctional)
        {
            this.blockView = blockView;
            this.isFunctional = isFunctional;
            
            InitializeComponent();
            
            DefineBlockGeometry();
            DefineConnectionGeometry();
            
            SetValue(Canvas.LeftProperty, blockView.Position.X);
            SetValue(Canvas.TopProperty, blockView.Position.Y);
            
            if (isFunctional)
            {
                blockCanvas.Cursor = Cursors.Hand;
                
                CreateContextMenu();

                titleTextBlock.Visibility = Visibility.Hidden;
              
                blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                blockCanvas.MouseLeftButtonUp += OnMouseLeftButtonUp;

                blockView.SelectionStateChanged += OnSelectionStateChanged;
                blockView.Moved += OnMoved;
                blockView.ConfigurationChanged += OnConfigurationChanged;
                blockView.ErrorStateChanged += OnErrorStateChanged;
                blockView.FoundStateChanged += OnFoundStateChanged;
            }
            else
            {
                blockCanvas.MouseLeftButtonDown += OnMouseLeftButtonDown;
                
                // Non-functional blocks show no label, and OnMouseLeftButtonUp is not attached
                // here, so only presses are reported.
                labelTextBlock.Visibility = Visibility.Hidden;

                mainCanvas.Margin = new Thickness();
            }
        }

        private void DefineBlockGeometry()
        {
            // Exactly one of the two outlines is visible; a flipped block shows the left one.
            if (blockView.IsFlipped)
            {
                leftBlockOutline.Visibility = Visibility.Visible;
                rightBlockOutline.Visibility = Visibility.Hidden;
            }
            else
            {
                leftBlockOutline.Visibility = Visibility.Hidden;
                rightBlockOutline.Visibility = Visibility.Visible;
            }

            titleTextBlock.Text = blockView.Name;
            // The name goes to both text blocks. Which of them is visible depends on the mode set
            // in the constructor.
            SetLabelText(blockView.Name);

            selectionRectangle.Opacity = (blockView.IsSelected ? SelectionOpacity : 0.0);
            errorRectangle.Visibility = (blockView.IsShowingError ? Visibility.Visible : Visibility.Hidden);
            foundRectangle.Visibility = (blockView.ShowFound ? Visibility.Visible : Visibility.Hidden);
        }

        private void DefineConnectionGeometry()
        {
            // Any existing graphic is taken off the canvas first, so a rebuild leaves at most one.
            if (connectionPointGraphic is not null)
            {
                blockCanvas.Children.Remove(connectionPointGraphic);
                
                connectionPointGraphic = null;
            }

            // Only the first connection point gets a graphic. When the view has none, the field
            // stays null and nothing is drawn.
            if (blockView.ConnectionPoints.Count > 0)
            {
                connectionPointGraphic = new ConnectionPointGraphic(blockView.ConnectionPoints[0], isFunctional)
                                         {
                                             HideLabel = true
                                         };
            
                blockCanvas.Children.Add(connectionPointGraphic);
            }
        }

        private void CreateContextMenu()
        {
            // The menu is built once. Items are added in the order Change name, Flip, Find, Hide,
            // and their visibility is decided only when the menu opens.
            blockCanvas.ContextMenu = new ContextMenu();
            blockCanvas.ContextMenuOpening += OnContextMenuOpening;
            
            changeNameMenuItem = new MenuItem
                                 {
                                     Header = "Change name"
                                 };

            changeNameMenuItem.Click += OnChangeNameMenuItemClick;
            
            blockCanvas.ContextMenu.Items.Add(changeNameMenuItem);

            flipMenuItem = new MenuItem
                           {
                               Header = "Flip"
                           };

            flipMenuItem.Click += OnFlipMenuItemClick;

            blockCanvas.ContextMenu.Items.Add(flipMenuItem);

            findBlocksMenuItem = new MenuItem
                                 {
                                     Header = "Find"
                                 };

            findBlocksMenuItem.Click += OnFindBlocksMenuItemClick;
            
            blockCanvas.ContextMenu.Items.Add(findBlocksMenuItem);

            hideFoundBlocksMenuItem = new MenuItem
                                      {
                                          Header = "Hide"
                                      };

            hideFoundBlocksMenuItem.Click += OnHideFoundBlocksMenuItemClick;
            
            blockCanvas.ContextMenu.Items.Add(hideFoundBlocksMenuItem);
        }

        private void OnContextMenuOpening(object sender, ContextMenuEventArgs eventArguments)
        {
            // During a simulation renaming and flipping are collapsed, so they take no space in
            // the menu; Find and Hide remain available.
            if (blockView.IsSimulationRunning)
            {
                changeNameMenuItem.Visibility = Visibility.Collapsed;
                
                flipMenuItem.Visibility = Visibility.Collapsed;
            }
            else
            {
                changeNameMenuItem.Visibility = Visibility.Visible;
                
                flipMenuItem.Visibility = Visibility.Visible;
            }

            // Find and Hide are mutually exclusive: while found blocks are shown only Hide
            // appears, otherwise only Find.
            if (blockView.ShowFound)
            {
                findBlocksMenuItem.Visibility = Visibility.Collapsed;
                
                hideFoundBlocksMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                findBlocksMenuItem.Visibility = Visibility.Visible;
                
                hideFoundBlocksMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        private void OnChangeNameMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            OpenChangeLabelDialog();
        }

        private void OnFlipMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            // This only toggles the view's flag; the outline side is read again when
            // DefineBlockGeometry runs.
            blockView.IsFlipped = (blockView.IsFlipped == false);
        }

        private void OnFindBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            blockView.FindBlocks();
        }

        private void OnHideFoundBlocksMenuItemClick(object sender, RoutedEventArgs eventArguments)
        {
            blockView.HideFoundBlocks();
        }
        
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                return;
            }

            // In functional mode a double click opens the label dialog, notifies the view and
            // returns, so the second click is not also reported as a press. In non-functional mode
            // a double click is treated as a press.
            if (isFunctional && (eventArguments.ClickCount == 2))
            {
                OpenChangeLabelDialog();

                blockView.NotifyMouseDoubleClick();

                return;
            }

            Point position = eventArguments.GetPosition(blockCanvas);
            
            blockView.NotifyLeftMouseButtonPressed(position.GetPosition());
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArguments)
        {
            if (blockView.IsSimulationRunning)
            {
                return;
            }

            Point position = eventArguments.GetPosition(blockCanvas);
            
            blockView.NotifyLeftMouseButtonReleased(position.GetPosition());
        }

        private void OnMoved(object sender, PointEventArgs e)
        {
            SetValue(Canvas.LeftProperty, e.Position.X);
            SetValue(Canvas.TopProperty, e.Position.Y);
        }

        private void OnConfigurationChanged(object sender, EventArgs e)
        {
            DefineBlockGeometry();
            DefineConnectionGeometry();
        }

        private void OnSelectionStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            // The overlay is driven by the view's current IsSelected value rather than by the
            // event arguments.
            selectionRectangle.Opacity = (blockView.IsSelected ? SelectionOpacity : 0.0);
        }

        private void OnErrorStateChanged(object sender, ErrorStateChangedEventArgs e)
        {
            errorRectangle.Visibility = (e.IsInErrorState ? Visibility.Visible : Visibility.Hidden);
        }
        
        private void OnFoundStateChanged(object sender, FoundStateChangedEventArgs e)
        {
            foundRectangle.Visibility = (e.IsFound ? Visibility.Visible : Visibility.Hidden);
        }

        private void OpenChangeLabelDialog()
        {
        }

        private void SetLabelText(string text)
        {
            // An empty name is shown as italic "undefined", so the label never appears blank. Any
            // other name is shown upright as given.
            if (text == "")
            {
                labelTextBlock.FontStyle = FontStyles.Italic;

                labelTextBlock.Text = "undefined";
            }
            else
            {
                labelTextBlock.FontStyle = FontStyles.Normal;

                labelTextBlock.Text = text;
            }
        }
    }
}
