/*
 * Builds an editor form for one block view, filling blockPropertiesStackPanel from top to bottom
 * with an optional sequence-number box, one combo box per multi-point connector, and controls for
 * each property of a supported type. Changes are written back to the view objects when a text box
 * loses focus or the combo box selection changes; there is no separate Apply step. Input that does
 * not parse or fails validation is dropped, so the view keeps its previous value.
 */
using BelsaBex.Ots.BlockDiagram.Views;
using BelsaBex.Ots.Parameters;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.BlockDiagram.Views;

public partial class BlockPropertiesEditorWindow : Wpf.Ui.Controls.FluentWindow
{
	
	/// <summary>
	/// Lower bound for the sequence position; the upper bound comes from
	/// _blockView.MaxSequenceNumber each time it is checked.
	/// </summary>
	private const int MinSequenceNumber = 1;

	private readonly IBlockView _blockView;

	public BlockPropertiesEditorWindow(IBlockView blockView)
	{
		// Assigned before DrawUi runs, because DrawUi and every Add method read it;
		// InitializeComponent must run first as well, because it creates the stack panel.
		_blockView = blockView;
		InitializeComponent();
		DrawUi();
	}

	private void DrawUi()
	{
		// Clearing first means a later call rebuilds the form instead of appending a second copy
		// of every control.
		blockPropertiesStackPanel.Children.Clear();

		// The controls appear in the panel in this order: sequence number, then connectors, then
		// properties.
		if (_blockView.HasSequenceNumber)
		{
			AddSequenceNumberEditor();
		}

		foreach (var connectorView in _blockView.MultiPointConnectorViews)
		{
			AddConnector(connectorView);
		}

		foreach (var property in _blockView.Properties)
		{
			AddProperty(property);
		}
	}

	private void AddProperty(IPropertyView property)
	{
		// Chooses controls by the property's runtime type; any other IPropertyView type falls
		// through to default and gets no controls at all.
		switch (property)
		{
			case DecimalPropertyView decimalProperty:
				{
					var descriptionTextBlock = new TextBlock
					{
						VerticalAlignment = VerticalAlignment.Center,
						Margin = new Thickness(5),
						Text = property.Name,
					};

					blockPropertiesStackPanel.Children.Add(descriptionTextBlock);

					var textBox = new Wpf.Ui.Controls.TextBox { Text = decimalProperty.Value.ToString() };
					textBox.SelectAll();
					textBox.Focus();
					textBox.LostFocus += (_, _) =>
					{
						// decimal.TryParse uses the current culture, as ToString did above, so the
						// text shown round-trips. Text that does not parse leaves the property
						// unchanged, and the box keeps the rejected text.
						if (decimal.TryParse(textBox.Text, out var newValue))
						{
							decimalProperty.Value = newValue;
						}
					};

					blockPropertiesStackPanel.Children.Add(textBox);

					break;
				}

			case ParameterIdPropertyView parameterPropertyView:
				{
					var descriptionTextBlock = new TextBlock
					{
						VerticalAlignment = VerticalAlignment.Center,
						Margin = new Thickness(5),
						Text = "Type the ID of the parameter you want",
					};

					blockPropertiesStackPanel.Children.Add(descriptionTextBlock);

					// If no parameter is set yet, the box starts with the fixed text "P0-0".
					var textBox = new Wpf.Ui.Controls.TextBox { Text = parameterPropertyView.Parameter?.ParameterId ?? "P0-0" };
					textBox.SelectAll();
					textBox.Focus();
					textBox.LostFocus += (_, _) =>
					{
						var id = Parameter.GetObjectIdFrom(textBox.Text);

						// A null result means the text was not accepted as an ID, so Id keeps its
						// previous value.
						if (id != null)
						{
							parameterPropertyView.Id = id;
						}
					};

					blockPropertiesStackPanel.Children.Add(textBox);

					break;
				}

			case LuaPropertyView luaPropertyView:
				{
					var descriptionTextBlock = new TextBlock
					{
						VerticalAlignment = VerticalAlignment.Center,
						Margin = new Thickness(5),
						Text = "Write the lua code here",
					};

					blockPropertiesStackPanel.Children.Add(descriptionTextBlock);

					var luaTextBox = new Wpf.Ui.Controls.TextBox { Text = luaPropertyView.LuaCode };
					luaTextBox.SelectAll();
					luaTextBox.Focus();
					luaTextBox.LostFocus += (_, _) =>
					{
						// The Lua code is stored exactly as typed, with no checking.
						luaPropertyView.LuaCode = luaTextBox.Text;
					};

					blockPropertiesStackPanel.Children.Add(luaTextBox);

					var luaDescriptionTextBlock = new TextBlock
					{
						VerticalAlignment = VerticalAlignment.Center,
						Margin = new Thickness(5),
						Text = "Add lua parameters here",
					};

					blockPropertiesStackPanel.Children.Add(luaDescriptionTextBlock);

					var dataGrid = new DataGrid();
					// The grid is bound straight to the Parameters collection and relies on the
					// DataGrid's automatically generated columns.
					dataGrid.ItemsSource = luaPropertyView.Parameters;
					blockPropertiesStackPanel.Children.Add(dataGrid);

					break;
				}

			default:
				return;
		}
	}

	private void AddSequenceNumberEditor()
	{
		var descriptionTextBlock = new TextBlock
		{
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(5),
			Text = $"New position in sequence ({MinSequenceNumber} to {_blockView.MaxSequenceNumber})",
		};

		blockPropertiesStackPanel.Children.Add(descriptionTextBlock);

		var textBox = new Wpf.Ui.Controls.TextBox { Text = _blockView.SequenceNumber.ToString() };
		textBox.SelectAll();
		textBox.Focus();
		textBox.LostFocus += SequenceTextBox_LostFocus;

		blockPropertiesStackPanel.Children.Add(textBox);
	}

	private void SequenceTextBox_LostFocus(
		object sender,
		RoutedEventArgs e)
	{
		if (sender is not TextBox textBox)
		{
			return;
		}

		// Example: with MaxSequenceNumber 5, "3" is accepted, while "7", "0" or "abc" are
		// rejected.
		if (int.TryParse(textBox.Text, out var sequenceNumber) &&
			sequenceNumber >= MinSequenceNumber && sequenceNumber <= _blockView.MaxSequenceNumber)
		{
			_blockView.SequenceNumber = sequenceNumber;
		}

		// The text is always reset from the view, so a rejected entry snaps back to the current
		// number and an accepted one shows its normalised form.
		textBox.Text = _blockView.SequenceNumber.ToString();
	}

	private void AddConnector(IConnectorView connector)
	{
		var descriptionTextBlock = new TextBlock
		{
			VerticalAlignment = VerticalAlignment.Center,
			Margin = new Thickness(5),
			Text = "Change number of " + connector.Direction + "s",
		};

		blockPropertiesStackPanel.Children.Add(descriptionTextBlock);

		var comboBox = new ComboBox();

		// Lists every allowed count inclusively; for example, Min 1 and Max 4 give the items 1, 2,
		// 3 and 4.
		for (var index = connector.MinConnectionPoints;
			 index <= connector.MaxConnectionPoints;
			 ++index)
		{
			comboBox.Items.Add(index);
		}

		// The items are boxed ints, so this selects the matching item; a current count outside
		// Min..Max leaves nothing selected.
		comboBox.SelectedValue = connector.ConnectionPointCount;

		comboBox.SelectionChanged += (_, _) =>
		{
			connector.ConnectionPointCount = (int)comboBox.SelectedValue;
		};

		blockPropertiesStackPanel.Children.Add(comboBox);
	}
}
