/*
 * TextBox that shows an IParameter's DisplayValue, with its Units appended while unfocused and
 * left off while focused, and writes edits back to DisplayValue. It listens to the parameter's
 * PropertyChanged when the parameter is an ObservableObject. It re-subscribes when the property
 * changes or the control loads, and drops the handler on unload. Gaining focus swaps the
 * background and strips the units; losing focus or pressing Enter commits the text. Text is always
 * set through the dispatcher, and _valueText holds the raw value, without units, between SetText
 * and PerformTextSet.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;
using IxviVelStudio2.Extensions;

namespace IxviVelStudio2.UserControls;

public class RangeParameterEditor : TextBox
{
    public static readonly DependencyProperty RangeParameterProperty =
        DependencyProperty.Register(
            nameof(RangeParameter),
            typeof(IParameter),
            typeof(RangeParameterEditor),
            new PropertyMetadata(RangeParameterPropertyChangedCallback)
        );

    public static readonly DependencyProperty IsComparingToUserDefaultsProperty =
        DependencyProperty.Register(
            nameof(IsComparingToUserDefaults),
            typeof(bool),
            typeof(RangeParameterEditor),
            new PropertyMetadata(false)
        );

    public bool IsComparingToUserDefaults
    {
        get => (bool)GetValue(IsComparingToUserDefaultsProperty);
        set => SetValue(IsComparingToUserDefaultsProperty, value);
    }
    
    /// <summary>
    /// Value shown in textbox.
    /// </summary>
    private string _valueText = string.Empty;
    
    public RangeParameterEditor()
    {
        InitializeEventHandlers();
        VerticalAlignment = VerticalAlignment.Stretch;
    }
    
    public IParameter RangeParameter
    {
        get
        {
            // Read through the dispatcher so callers on other threads can read it. Invoke runs the
            // lambda at once when already on the UI thread.
            return
                Dispatcher.Invoke(() =>
                {
                    return (IParameter)GetValue(RangeParameterProperty);
                });
        }
        set => SetValue(RangeParameterProperty, value);
    }
    
    #region Event Handlers

    
    private void InitializeEventHandlers()
    {
        KeyDown += RangeParameterEditor_KeyDown;
        GotFocus += RangeParameterEditor_GotFocus;
        LostFocus += RangeParameterEditor_LostFocus;
        PreviewTextInput += RangeParameterEditor_PreviewTextInput;
        Loaded += RangeParameterEditor_Loaded;
        Unloaded += RangeParameterEditor_Unloaded;
    }

    private void RangeParameterEditor_Loaded(object sender, RoutedEventArgs e)
    {
        // Removing first keeps a reload from attaching the handler twice; removing a handler that
        // isn't attached does nothing.
        UnsubscribeFromOldRangeParameter(RangeParameter);
        SubscribeToNewRangeParameter(RangeParameter);
    }

    private void RangeParameterEditor_Unloaded(object sender, RoutedEventArgs e)
    {
        // Detaches so the parameter's event no longer references an unloaded editor; Loaded
        // attaches it again.
        UnsubscribeFromOldRangeParameter(RangeParameter);
    }

    private static void RangeParameterPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not RangeParameterEditor control) return;
        
        control.UnsubscribeFromOldRangeParameter(e.OldValue as IParameter);
        control.SubscribeToNewRangeParameter(e.NewValue as IParameter);
    }

    private void UnsubscribeFromOldRangeParameter(IParameter? oldParameter)
    {
        if (oldParameter is ObservableObject parameter)
        {
            parameter.PropertyChanged -= ObservableParameter_PropertyChanged;
        }
    }

    private void SubscribeToNewRangeParameter(IParameter? newParameter)
    {
        if (newParameter is ObservableObject parameter)
        {
            // Only ObservableObject parameters get their value shown here; other IParameter types
            // get no initial text.
            SetText(newParameter.DisplayValue);
            parameter.PropertyChanged += ObservableParameter_PropertyChanged;
        }
    }

    private void ObservableParameter_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(IParameter.DisplayValue):
            case nameof(IParameter.Units):
                // A change of units reformats too, since the unfocused text carries the units
                // suffix.
                SetText(RangeParameter.DisplayValue);
                break;
        }
    }

    private void RangeParameterEditor_LostFocus(object sender, RoutedEventArgs e)
    {
        _textBoxHasFocus = false;
        // Restores the brush saved in GotFocus, or uses transparent if none was saved.
        Background = _background ?? Brushes.Transparent;
        UpdateDisplayValueIfChanged();
    }

    private void UpdateDisplayValueIfChanged()
    {
        var parameterChanged = false;
        
        // Text that still ends in the units is the suffixed display rather than edited text, so
        // nothing is committed.
        if (!string.IsNullOrWhiteSpace(RangeParameter.Units) && Text.EndsWith(RangeParameter.Units))
            return;
        
        // commit the edit visually
        if (!RangeParameter.DisplayValue.Equals(Text))
        {
            RangeParameter.DisplayValue = Text;
            parameterChanged = true;
        }

        // the parameter wont change if it has the same persisted -> visual attached.
        // therefore past conversions made to decimal will not update.
        // this is mainly to update the display when numbers are manipulated by a linear value converter.
        if (!parameterChanged)
            SetText(_valueText);
    }
    
    private void RangeParameterEditor_GotFocus(object sender, RoutedEventArgs e)
    {
        _textBoxHasFocus = true;
        _background = Background;
        // Saves the current brush before swapping in the ApplicationBackgroundBrush resource. It
        // also shows the raw value so the user edits it without units.
        Background = Application.Current.GetResource<Brush>("ApplicationBackgroundBrush");
        SetText(_valueText);
    }

    private void RangeParameterEditor_KeyDown(object sender, KeyEventArgs e)
    {
        if
        (
            e.Key != Key.Enter && 
            e.Key != Key.Enter
        ) return;

        // The focus flag is cleared before committing so the re-set text gets its units suffix;
        // focus then moves to the previous element.
        _textBoxHasFocus = false;
        UpdateDisplayValueIfChanged();

        var request = new TraversalRequest(FocusNavigationDirection.Previous);
        MoveFocus(request);
    }

    /// <summary>
    /// Limits text that will create an invalid numeric when entered.
    /// </summary>
    private void RangeParameterEditor_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        // Integer32 parameters and display formats other than decimal get no filtering here.
        if (RangeParameter.DataType == DataType.Integer32)
            return;

        if (RangeParameter.DisplayFormat == ParameterDisplayFormat.Decimal)
        {
            string preText;
            string postText;

            if (SelectionLength > 0)
            {
                preText = Text.Substring(0, SelectionStart);
                postText = Text.Substring(SelectionStart + SelectionLength);
            }
            else
            {
                preText = Text.Substring(0, CaretIndex);
                postText = Text.Substring(CaretIndex);
            }

            // This is the text as it would read after the input, with any selection replaced.
            // Example: with Text "1.5" and the caret at the end, typing "x" gives "1.5x", which
            // fails decimal.TryParse and is blocked. Typing "-" into an empty box gives "-", which
            // is allowed so a negative number can be started.
            var newText = preText + e.Text + postText;

            if (!newText.Equals("-") && !decimal.TryParse(newText, out _))
                e.Handled = true;
        }
    }
    
    #endregion

    #region Properties

    /// <summary>
    /// Background in effect before focus, restored on LostFocus.
    /// </summary>
    private Brush? _background;

    /// <summary>
    /// Indicates whether the text box currently owns focus.
    /// </summary>
    private bool _textBoxHasFocus;

    #endregion
    
    #region Methods

    /// <summary>
    /// Sets the <see cref="Text"/> property. Regardless of which thread calls this, the <see cref="Text"/> property
    /// will be set from the user interface thread.
    /// </summary>
    /// <param name="textValue">
    /// <see cref="Parameter.DisplayValue"/>.
    /// </param>
    private void SetText(string textValue)
    {
        _valueText = textValue;
        // Invoke blocks until PerformTextSet has run on the UI thread.
        Dispatcher.Invoke(PerformTextSet);
    }

    private void PerformTextSet()
    {
        // Example: value "5" with units "mm" shows "5" while focused and "5 mm" otherwise. Empty
        // or null units add nothing.
        if (_textBoxHasFocus)
            Text = _valueText;
        else
            Text = string.IsNullOrEmpty(RangeParameter.Units) ? _valueText : _valueText + " " + RangeParameter.Units;
    }
    #endregion
}
