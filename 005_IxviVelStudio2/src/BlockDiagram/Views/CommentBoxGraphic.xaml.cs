/*
 * Draws one comment box from an ICommentBoxView on a parent Canvas and keeps the two in step in
 * both directions. Mouse presses, moves and releases on the box and its eight resize handles are
 * passed to the view as positions, and the view decides what they mean. The view's Moved,
 * SizeChanged, TextChanged, SelectionStateChanged and BorderVisibilityChanged events redraw the
 * geometry, text or selection state from the view's current values. Text edits are pushed to the
 * view only when the text box loses focus. The control must be a direct child of a Canvas, because
 * it casts Parent to Canvas and positions itself with Canvas.Left and Canvas.Top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.BlockDiagram.Events;
using IxviVelStudio2.Extensions;

namespace IxviVelStudio2.BlockDiagram.Views;

public partial class CommentBoxGraphic : UserControl
{
	/// <summary>
	/// Opacity of the selection overlay while the box is selected; it is 0 when the box is not
	/// selected.
	/// </summary>
	private const double SelectionOpacity = 0.2;

	private readonly ICommentBoxView commentBoxView;

	public CommentBoxGraphic(
		ICommentBoxView commentBoxView)
	{
		this.commentBoxView = commentBoxView;

		// Runs before DefineGeometry and UpdateState because both use named elements from the
		// XAML.
		InitializeComponent();
		DefineGeometry();
		UpdateState();

		textBox.Text = commentBoxView.Text;

		// main

		mainGrid.MouseLeftButtonDown += OnMouseLeftButtonDown;
		mainGrid.MouseLeftButtonUp += OnMouseLeftButtonUp;
		mainGrid.MouseMove += OnMouseMove;

		// handles

		handleNRectangle.MouseLeftButtonDown += OnHandleNMouseRightButtonDown;
		handleSRectangle.MouseLeftButtonDown += OnHandleSMouseRightButtonDown;
		handleERectangle.MouseLeftButtonDown += OnHandleEMouseRightButtonDown;
		handleWRectangle.MouseLeftButtonDown += OnHandleWMouseRightButtonDown;
		handleNwRectangle.MouseLeftButtonDown += OnHandleNwMouseRightButtonDown;
		handleNeRectangle.MouseLeftButtonDown += OnHandleNeMouseRightButtonDown;
		handleSwRectangle.MouseLeftButtonDown += OnHandleSwMouseRightButtonDown;
		handleSeRectangle.MouseLeftButtonDown += OnHandleSeMouseRightButtonDown;

		// context menu

		showBorderMenuItem.Click += OnShowBorderMenuItemClick;
		// The menu item is refreshed on every opening so it reflects the view's state at that
		// moment.
		mainGrid.ContextMenuOpening += OnContextMenuOpening;

		// text box

		textBox.LostFocus += OnTextBoxLostFocus;
		textBox.GotFocus += OnTextBoxGotFocus;

		// Changes made through the view are drawn from here; the handlers below read the view's
		// current values rather than the event arguments.
		commentBoxView.TextChanged += OnTextChanged;
		commentBoxView.SizeChanged += OnSizeChanged;
		commentBoxView.Moved += OnMoved;
		commentBoxView.SelectionStateChanged += OnSelectionStateChanged;
		commentBoxView.BorderVisibilityChanged += OnBorderVisibilityChanged;
	}

	private void DefineGeometry()
	{
		// Size and position are copied from the view; Canvas.Left and Canvas.Top take effect only
		// because the parent is a Canvas.
		Width = commentBoxView.Width;
		Height = commentBoxView.Height;
		SetValue(Canvas.LeftProperty, commentBoxView.Position.X);
		SetValue(Canvas.TopProperty, commentBoxView.Position.Y);
	}

	private void UpdateState()
	{
		// A visible border is drawn by the text box itself. Without it, the temporary rectangle
		// outlines the box only while it is selected, so a borderless box is still visible when
		// selected.
		if (commentBoxView.IsBorderVisible)
		{
			textBox.BorderThickness = new Thickness(2);
			temporaryBorderRectangle.Visibility = Visibility.Hidden;
		}
		else
		{
			textBox.BorderThickness = new Thickness(0);
			temporaryBorderRectangle.Visibility = commentBoxView.IsSelected
				? Visibility.Visible
				: Visibility.Hidden;
		}

		if (commentBoxView.IsSelected)
		{
			ShowSelectionRectangle();
		}
		else
		{
			HideSelectionRectangle();
		}
	}

	private void ShowSelectionRectangle()
	{
		// Selection dims the box with the overlay and shows all eight resize handles together.
		selectionRectangle.Opacity = SelectionOpacity;

		handleNwRectangle.Visibility = Visibility.Visible;
		handleNeRectangle.Visibility = Visibility.Visible;
		handleSwRectangle.Visibility = Visibility.Visible;
		handleSeRectangle.Visibility = Visibility.Visible;
		handleNRectangle.Visibility = Visibility.Visible;
		handleSRectangle.Visibility = Visibility.Visible;
		handleERectangle.Visibility = Visibility.Visible;
		handleWRectangle.Visibility = Visibility.Visible;
	}

	private void HideSelectionRectangle()
	{
		selectionRectangle.Opacity = 0;

		handleNwRectangle.Visibility = Visibility.Hidden;
		handleNeRectangle.Visibility = Visibility.Hidden;
		handleSwRectangle.Visibility = Visibility.Hidden;
		handleSeRectangle.Visibility = Visibility.Hidden;
		handleNRectangle.Visibility = Visibility.Hidden;
		handleSRectangle.Visibility = Visibility.Hidden;
		handleERectangle.Visibility = Visibility.Hidden;
		handleWRectangle.Visibility = Visibility.Hidden;
	}

	private void OnMouseMove(
		object sender,
		MouseEventArgs eventArguments)
	{
		// Move positions are taken relative to the parent Canvas, unlike presses and releases,
		// which are relative to mainGrid. GetPosition converts the WPF point for the view.
		commentBoxView.NotifyMouseMoved(eventArguments.GetPosition((Canvas)Parent).GetPosition());
	}

	private void OnMouseLeftButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		// The press position is local to the box, that is, an offset inside mainGrid.
		commentBoxView.NotifyLeftMouseButtonPressed(eventArguments.GetPosition(mainGrid).GetPosition());
	}

	private void OnMouseLeftButtonUp(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		commentBoxView.NotifyLeftMouseButtonReleased(eventArguments.GetPosition(mainGrid).GetPosition());
		// Releases any capture taken by a handle press, so mainGrid stops receiving mouse moves
		// that happen outside the box.
		Mouse.Capture(null);
	}

	private void OnHandleNMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.N);
	}

	private void OnHandleSMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.S);
	}

	private void OnHandleEMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.E);
	}

	private void OnHandleWMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.W);
	}

	private void OnHandleNwMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.Nw);
	}

	private void OnHandleNeMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.Ne);
	}

	private void OnHandleSwMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.Sw);
	}

	private void OnHandleSeMouseRightButtonDown(
		object sender,
		MouseButtonEventArgs eventArguments)
	{
		NotifySelectionHandleSelected(eventArguments, CommentBoxView.Handles.Se);
	}

	private void NotifySelectionHandleSelected(
		MouseButtonEventArgs eventArguments,
		CommentBoxView.Handles handle)
	{
		// The handle position is given in Canvas coordinates, matching the positions later sent by
		// OnMouseMove during a resize drag.
		commentBoxView.NotifyHandleLeftMouseButtonPressed(handle, eventArguments
		  .GetPosition((Canvas)Parent)
		  .GetPosition());

		// Capturing the mouse on mainGrid keeps OnMouseMove and OnMouseLeftButtonUp firing while
		// the pointer is dragged outside the box.
		Mouse.Capture(mainGrid);
		// Marking the event handled stops the press from bubbling on to ancestors'
		// MouseLeftButtonDown handlers, which would report it as a second, body press.
		eventArguments.Handled = true;
	}

	private void OnMoved(
		object? sender,
		PointEventArgs e)
	{
		if (!textBox.IsFocused)
		{
			// in case we have focus then the user is editing the text and we don't want to change the position as the
			// background will be different from the text-box
			DefineGeometry();
		}
	}

	private void OnSizeChanged(
		object? sender,
		BelsaBex.Ots.BlockDiagram.Events.SizeChangedEventArgs e)
	{
		// A move skipped in OnMoved during text editing is not replayed later; the position
		// catches up on the next Moved or SizeChanged event.
		DefineGeometry();
	}

	private void OnTextChanged(
		object? sender,
		BelsaBex.Ots.BlockDiagram.Events.TextChangedEventArgs e)
	{
		// Replaces whatever is in the text box with the view's text.
		textBox.Text = commentBoxView.Text;
	}

	private void OnSelectionStateChanged(
		object? sender,
		EventArgs e)
	{
		UpdateState();
	}

	private void OnBorderVisibilityChanged(
		object? sender,
		EventArgs e)
	{
		UpdateState();
	}

	private void OnShowBorderMenuItemClick(
		object sender,
		RoutedEventArgs eventArguments)
	{
		// Toggles the border flag; the view raises BorderVisibilityChanged, and UpdateState
		// redraws in response.
		commentBoxView.IsBorderVisible = !commentBoxView.IsBorderVisible;
		showBorderMenuItem.IsChecked = !commentBoxView.IsBorderVisible;
	}

	private void OnContextMenuOpening(
		object sender,
		ContextMenuEventArgs eventArguments)
	{
		// The item is disabled when the view does not allow the border to be hidden, and its check
		// mark mirrors the current border state.
		showBorderMenuItem.IsEnabled = commentBoxView.CanHideBorder;
		showBorderMenuItem.IsChecked = commentBoxView.IsBorderVisible;
	}

	private void OnTextBoxGotFocus(
		object sender,
		RoutedEventArgs eventArguments)
	{
		// Marks an edit as in progress for as long as the text box holds focus.
		commentBoxView.IsTextEditInProgress = true;
	}

	private void OnTextBoxLostFocus(
		object sender,
		RoutedEventArgs eventArguments)
	{
		// The text is pushed to the view while the edit flag is still true, and only then is the
		// flag cleared.
		commentBoxView.Text = textBox.Text;
		commentBoxView.IsTextEditInProgress = false;
	}
}
