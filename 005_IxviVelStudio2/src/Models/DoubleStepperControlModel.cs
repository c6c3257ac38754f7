/*
 * A numeric stepper model that holds a double, clamps it to a range, steps it up or down and
 * converts it to and from text. Every assignment to CurrentValue raises ValueChanged.
 * DoubleStepperControlModel steps by multiples of Increment.
 * NonLinearStepsDoubleStepperControlModel steps through a validated ascending array whose first
 * and last entries become the bounds. ParameterStepperControlModel mirrors a RangeParameter's
 * DisplayValue in both directions and uses an _updating flag so that the two change events do not
 * echo each other. The display format is rebuilt whenever DecimalPlaces or ShowAllDp changes.
 */
using System.Globalization;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;

namespace IxviVelStudio2.Models
{
  public class DoubleStepperControlModel : IStepperControlModel
  {
    private double _currentValue;
    private uint _decimalPlaces;
    /// <summary>
    /// Stays null until the constructor assigns DecimalPlaces; until then GetStringValue falls back
    /// to invariant-culture text.
    /// </summary>
    private string? _numberFormat;
    private bool _showAllDp;

    /// <summary>
    /// defaultValue is written through CurrentValue rather than SetValue, so it is neither clamped
    /// nor filtered by the smallest-step check. The ValueChanged it raises has no subscriber yet.
    /// </summary>
    public DoubleStepperControlModel(double defaultValue, double increment, double minValue = double.MinValue,
      double maxValue = double.MaxValue, uint decimalPlaces = 2)
    {
      CurrentValue = defaultValue;
      Increment = increment;
      MinValue = minValue;
      MaxValue = maxValue;
      DecimalPlaces = decimalPlaces;
    }

    /// <summary>
    /// Writes go through SetValue, so they are clamped and may be ignored; reads return the stored
    /// value unchanged.
    /// </summary>
    public double Value
    {
      get => CurrentValue;
      set => SetValue(value);
    }

    /// <summary>
    /// Raises ValueChanged even when the value does not change. Derived classes assign here
    /// directly to bypass the base SetValue rules.
    /// </summary>
    protected double CurrentValue
    {
      get => _currentValue;
      set
      {
        _currentValue = value;
        ValueChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public double Increment { get; set; }

    public double MinValue { get; set; }

    public double MaxValue { get; set; }

    public uint DecimalPlaces
    {
      get => _decimalPlaces;
      set
      {
        _decimalPlaces = value;
        SetNumberFormat();
      }
    }

    /// <summary>
    /// With DecimalPlaces 2, ShowAllDp true gives "F2", so 1.5 shows as "1.50"; ShowAllDp false
    /// gives "0.##", so 1.5 shows as "1.5" and 1 shows as "1".
    /// </summary>
    private void SetNumberFormat()
    {
      if (ShowAllDp)
      {
        _numberFormat = $"F{DecimalPlaces}";
      }
      else
      {
        _numberFormat = "0.";

        for (uint i = 0; i < _decimalPlaces; i++)
        {
          _numberFormat += "#";
        }
      }
    }

    public bool ShowAllDp
    {
      get => _showAllDp;
      set
      {
        _showAllDp = value;
        SetNumberFormat();
      }
    }

    /// <summary>
    /// A lone "-" passes as valid so that partly typed negative numbers are accepted;
    /// SetStringValue still ignores it, because double.TryParse fails on it.
    /// </summary>
    public bool IsValidStringValue(string stringValue)
    {
      var result = true;

      if (!stringValue.Equals("-"))
      {
        result = double.TryParse(stringValue, out _);
      }

      return result;
    }

    /// <summary>
    /// Parses with the current culture and passes the result through SetValue; unparseable text
    /// leaves the value unchanged.
    /// </summary>
    public virtual void SetStringValue(string stringValue)
    {
      if (IsValidStringValue(stringValue) && double.TryParse(stringValue, out var doubleValue))
      {
        SetValue(doubleValue);
      }
    }

    public virtual string GetStringValue()
    {
      // Zero gets its own branch: it shows as "0" unless ShowAllDp is set, in which case the "F"
      // format gives, for example, "0.00".
      if (Value == 0)
      {
        if (ShowAllDp)
        {
          return 0.ToString(_numberFormat);
        }
        else
        {
          return "0";
        }
      }

      if (_numberFormat != null)
      {
        return Value.ToString(_numberFormat);
      }
      else
      {
        return Value.ToString(CultureInfo.InvariantCulture);
      }
    }

    public virtual void GoToPreviousValue()
    {
      SetValue(IncrementValue(CurrentValue, -1));
    }

    public virtual void GoToNextValue()
    {
      SetValue(IncrementValue(CurrentValue, 1));
    }

    public event EventHandler? ValueChanged;

    /// <summary>
    /// Snaps the value to the Increment grid and moves by step. For example, with Increment 0.5 and
    /// value 1.2, Round gives 2 but 2 × 0.5 = 1.0 is not within tolerance, so Floor gives 2 and a
    /// step of +1 returns 1.5.
    /// </summary>
    protected double IncrementValue(double value, int step)
    {
      // A value within rounding error of a multiple counts as that multiple, so Floor cannot drop a step.
      var quotient = Math.Round(value / Increment);
      // The tolerance scales with Increment, so the test behaves the same for small and large step
      // sizes.
      if (Math.Abs(quotient * Increment - value) > Math.Abs(Increment) * 1e-9)
      {
        quotient = Math.Floor(value / Increment);
      }

      value = (quotient + step) * Increment;
      return value;
    }

    /// <summary>
    /// Equal bounds are treated as "no range" and permanently widened to the short range. Clamped
    /// writes always assign and raise an event. In-range writes smaller than 10^-DecimalPlaces are
    /// dropped: with 2 places and a current value of 1.00, a write of 1.004 is ignored.
    /// </summary>
    protected virtual void SetValue(double value)
    {
      if (MinValue == MaxValue)
      {
        MinValue = short.MinValue;
        MaxValue = short.MaxValue;
      }

      if (value > MaxValue)
      {
        CurrentValue = MaxValue;
      }
      else if (value < MinValue)
      {
        CurrentValue = MinValue;
      }
      else
      {
        var smallestStep = Math.Pow(10, -DecimalPlaces);
        if (Math.Abs(value - CurrentValue) >= smallestStep)
        {
          CurrentValue = value;
        }
      }
    }
  }

  /// <summary>
  /// The base is built with Increment 1 and the full double range. The bounds then come from the
  /// ends of the clamped array.
  /// </summary>
  public class NonLinearStepsDoubleStepperControlModel : DoubleStepperControlModel
  {
    private double[] _clampedValues = [];

    public NonLinearStepsDoubleStepperControlModel(double defaultValue, double[] clampedValues, bool isLimitedToClampedValues) : base(defaultValue,
      1)
    {
      // ClampedValues must be assigned and validated before MinValue and MaxValue index into it;
      // an invalid array throws InvalidClampedValuesException here.
      ClampedValues = clampedValues;
      MinValue = ClampedValues[0];
      MaxValue = ClampedValues[^1];
      IsLimitedToClampedValues = isLimitedToClampedValues;
    }

    private bool IsLimitedToClampedValues { get; }

    private double[] ClampedValues
    {
      get => _clampedValues;
      set => SetClampedValues(value);
    }

    /// <summary>
    /// Rejects a null array, fewer than two entries, a descending pair, or neighbours closer than
    /// 0.0001. For example, [0, 0.5, 0.50005] throws ElementsNotUnique.
    /// </summary>
    private void SetClampedValues(double[] value)
    {
      _clampedValues = value;

      if (_clampedValues == null)
      {
        throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.ArrayNull);
      }

      if (_clampedValues.Length < 2)
      {
        throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.NotEnoughElements);
      }

      // The starting 0.0 is never compared, because isFirst skips the checks for the first
      // element.
      var previousClampedValueCopy = 0.0;
      var isFirst = true;
      foreach (var clampedValue in _clampedValues)
      {
        if (isFirst)
        {
          isFirst = false;
        }
        else
        {
          if (clampedValue < previousClampedValueCopy)
          {
            throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.ElementsNotInAscendingOrder);
          }

          if (Math.Abs(clampedValue - previousClampedValueCopy) < .0001)
          {
            throw new InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason.ElementsNotUnique);
          }
        }

        previousClampedValueCopy = clampedValue;
      }
    }

    /// <summary>
    /// Skips the base class's widening of equal bounds and its smallest-step filter. When the value
    /// is limited, it is rounded to a multiple of Increment, not to an array entry. For example,
    /// with MaxValue 9.5 the value 9.5 rounds to 10, and IncrementValue pulls it back to 9.
    /// </summary>
    protected override void SetValue(double value)
    {
      if (value > MaxValue)
      {
        CurrentValue = MaxValue;
      }
      else if (value < MinValue)
      {
        CurrentValue = MinValue;
      }
      else
      {
        if (IsLimitedToClampedValues)
        {
          value = Math.Round(value / Increment, MidpointRounding.AwayFromZero) * Increment;

          if (value > MaxValue)
          {
            value = IncrementValue(value, -1);
          }

          if (value < MinValue)
          {
            value = IncrementValue(value, 1);
          }
        }

        CurrentValue = value;
      }
    }

    /// <summary>
    /// Reason records which validation rule in SetClampedValues failed.
    /// </summary>
    public class InvalidClampedValuesException(InvalidClampedValuesException.InvalidReason reason) : ApplicationException
    {
      public enum InvalidReason
      {
        ArrayNull,
        NotEnoughElements,
        ElementsNotUnique,
        ElementsNotInAscendingOrder
      }

      public InvalidReason Reason { get; set; } = reason;
    }

    /// <summary>
    /// An in-range value snaps to the nearest array entry when limited, or is stored as typed when
    /// not. For example, with [1, 2, 5, 10], "3.4" becomes 2. Out-of-range text goes to the base
    /// method, which calls the overridden SetValue and clamps it.
    /// </summary>
    public override void SetStringValue(string stringValue)
    {
      if (!IsValidStringValue(stringValue))
      {
        return;
      }

      if (!double.TryParse(stringValue, out var doubleValue))
      {
        return;
      }

      if (doubleValue >= MinValue)
      {
        if (doubleValue <= MaxValue)
        {
          CurrentValue = IsLimitedToClampedValues ? ClampedValues[FindNearestClampedValueIndex(doubleValue)] : doubleValue;
        }
        else
        {
          base.SetStringValue(stringValue);
        }
      }
      else
      {
        base.SetStringValue(stringValue);
      }
    }

    #region Events

    /// <summary>
    /// Inside (MinValue, MaxValue], this takes the nearest entry if it is below the current value,
    /// and otherwise the entry before it. With [1, 2, 5, 10], both 3.4 and 5 go to 2. Index − 1
    /// cannot be −1, because the current value is above ClampedValues[0].
    /// </summary>
    public override void GoToPreviousValue()
    {
      if (CurrentValue > MinValue)
      {
        if (CurrentValue <= MaxValue)
        {
          var indexOfNearestClampedValue = FindNearestClampedValueIndex(CurrentValue);
          if (ClampedValues[indexOfNearestClampedValue] < CurrentValue)
          {
            CurrentValue = ClampedValues[indexOfNearestClampedValue];
          }
          else
          {
            CurrentValue = ClampedValues[indexOfNearestClampedValue - 1];
          }
        }
        else
        {
          // Above MaxValue the base steps by one Increment. For example, with MaxValue 10, 10.3
          // falls to 9, and the jump check then lands it on 10 instead.
          var valueBeforeBaseCall = CurrentValue;
          base.GoToPreviousValue();

          if (IsJumpToMaxNeeded(valueBeforeBaseCall))
          {
            CurrentValue = MaxValue;
          }
        }
      }
      else
      {
        var valueBeforeBaseCall = CurrentValue;
        base.GoToPreviousValue();
        
        if (IsJumpToMaxNeeded(valueBeforeBaseCall))
        {
          CurrentValue = MaxValue;
        }
      }
    }

    /// <summary>
    /// True when the base step overshot past MaxValue, that is, when the starting value was nearer
    /// MaxValue than the value the step produced.
    /// </summary>
    private bool IsJumpToMaxNeeded(double originalValue)
    {
      return CurrentValue < MaxValue &&
             Math.Abs(originalValue - MaxValue) < Math.Abs(originalValue - CurrentValue);
    }

    /// <summary>
    /// The mirror of GoToPreviousValue. Index + 1 stays in range, because the current value is
    /// below the last entry, so a last-entry match is always greater than it and is used directly.
    /// </summary>
    public override void GoToNextValue()
    {
      if (CurrentValue >= MinValue)
      {
        if (CurrentValue < MaxValue)
        {
          var indexOfNearestClampedValue = FindNearestClampedValueIndex(CurrentValue);
          if (ClampedValues[indexOfNearestClampedValue] > CurrentValue)
          {
            CurrentValue = ClampedValues[indexOfNearestClampedValue];
          }
          else
          {
            CurrentValue = ClampedValues[indexOfNearestClampedValue + 1];
          }
        }
        else
        {
          var valueBeforeBaseCall = CurrentValue;
          base.GoToNextValue();
          
          if (IsJumpToMinNeeded(valueBeforeBaseCall))
          {
            CurrentValue = MinValue;
          }
        }
      }
      else
      {
        var valueBeforeBaseCall = CurrentValue;
        base.GoToNextValue();
        
        if (IsJumpToMinNeeded(valueBeforeBaseCall))
        {
          CurrentValue = MinValue;
        }
      }
    }

    private bool IsJumpToMinNeeded(double originalValue)
    {
      return CurrentValue > MinValue &&
             Math.Abs(originalValue - MinValue) < Math.Abs(originalValue - CurrentValue);
    }

    /// <summary>
    /// A linear scan in which a strict &lt; keeps the lower index on ties: for [1, 3], the value 2
    /// gives index 0.
    /// </summary>
    private int FindNearestClampedValueIndex(double value)
    {
      var nearestIndex = 0;
      for (var i = 0; i < ClampedValues.Length; i++)
      {
        if (i == 0)
        {
          nearestIndex = 0;
        }
        else if (Math.Abs(value - ClampedValues[i]) < Math.Abs(value - ClampedValues[nearestIndex]))
        {
          nearestIndex = i;
        }
      }

      return nearestIndex;
    }

    #endregion
  }

  public class ParameterStepperControlModel : DoubleStepperControlModel
  {
    private readonly RangeParameter _rangeParameter;
    private bool _updating;

    /// <summary>
    /// DisplayValue is parsed with the current culture, and steps are whole units.
    /// </summary>
    public ParameterStepperControlModel(RangeParameter rangeParameter) : base(double.Parse(rangeParameter.DisplayValue), 1)
    {
      // Equal raw bounds mean no range, so a wide fixed range is used instead. Otherwise
      // LowerMinimum, when it is used, replaces DisplayMin as the floor.
      if (!rangeParameter.MinRaw.Equals(rangeParameter.MaxRaw))
      {
        if (rangeParameter.IsLowerMinimumUsed)
        {
          MinValue = rangeParameter.LowerMinimum.AsInt;
        }
        else
        {
          MinValue = double.Parse(rangeParameter.DisplayMin);
        }

        MaxValue = double.Parse(rangeParameter.DisplayMax);
      }
      else
      {
        MinValue = short.MinValue;
        MaxValue = ushort.MaxValue;
      }
      DecimalPlaces = (uint)rangeParameter.DecimalPlaces;
      _rangeParameter = rangeParameter;
      // Setting ShowAllDp last switches the display to the "F" format with the parameter's decimal
      // places.
      ShowAllDp = true;

      // Both handlers are attached only after setup, so the initial assignments are not pushed to
      // the parameter.
      _rangeParameter.OnValueChanged += _rangeParameter_OnValueChanged;
      ValueChanged += ParameterStepperControlModel_ValueChanged;
    }

    /// <summary>
    /// A parameter change reaches the model through the Value setter, where clamping and the
    /// smallest-step filter apply. _updating stops the resulting ValueChanged from writing back.
    /// Unparseable text is ignored.
    /// </summary>
    private void _rangeParameter_OnValueChanged(object? sender, EventArgs e)
    {
      if (!_updating)
      {
        _updating = true;
        if (Double.TryParse(_rangeParameter.DisplayValue, out var displayValueCopy))
        {
          Value = displayValueCopy;
        }
        _updating = false;
      }
    }

    /// <summary>
    /// Writes Value.ToString() with the current culture and the default format, not _numberFormat.
    /// </summary>
    private void ParameterStepperControlModel_ValueChanged(object? sender, EventArgs e)
    {
      if (!_updating)
      {
        _updating = true;
        _rangeParameter.DisplayValue = Value.ToString();
        _updating = false;
      }
    }

    public void DefaultParameterValue()
    {
      // The two reset methods differ only in the first argument passed to SetParameterToDefault.
      _rangeParameter.SetParameterToDefault(false, true);
    }

    public void UserDefaultParameterValue()
    {
      _rangeParameter.SetParameterToDefault(true, true);
    }

    #region Events

    public override void GoToNextValue()
    {
      // From the LowerMinimum value, stepping up jumps straight to DisplayMin. For example, with
      // LowerMinimum 0 and DisplayMin 5, a value of 0 goes to 5.
      if (_rangeParameter.IsLowerMinimumUsed && (ValueWithStatus)CurrentValue == _rangeParameter.LowerMinimum)
      {
        SetValue(double.Parse(_rangeParameter.DisplayMin));
      }
      else
      {
        base.GoToNextValue();
      }
    }

    public override void GoToPreviousValue()
    {
      // At or below DisplayMin, stepping down jumps to LowerMinimum, so the gap between the two is
      // skipped in both directions. For example, 5 goes to 0.
      if (_rangeParameter.IsLowerMinimumUsed && CurrentValue <= double.Parse(_rangeParameter.DisplayMin))
      {
        SetValue((double)_rangeParameter.LowerMinimum);
      }
      else
      {
        base.GoToPreviousValue();
      }
    }

    #endregion
  }
}
