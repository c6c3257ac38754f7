/*
 * A WPF user control that shows a stepper model's value in a text box between two buttons, and
 * lets the user change it by button, arrow key or typed text. Four dependency properties share one
 * change callback, which dispatches on the property name to relabel the buttons, reformat the
 * postfix, set the default button's visibility or move the model subscription. The text box shows
 * the bare value while focused and the value plus postfix otherwise. Typed text is committed to
 * the model on Enter or focus loss, and the model's ValueChanged event refreshes the text.
 */
namespace IxviVelStudio2.UserControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Models;

    /// <summary>
    /// Interaction logic for StepperControl.xaml
    /// </summary>
    public partial class StepperControl : UserControl {
        public enum StepperType
        {
            Vertical,
            Horizontal
        }

        /// <summary>
        /// All four properties route through PropertyChangedCallback, which WPF raises only when
        /// the value actually changes.
        /// </summary>
        public static readonly DependencyProperty PostfixProperty = DependencyProperty.Register(
            nameof(Postfix), typeof(string), typeof(StepperControl),
            new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty StepperDirectionProperty = DependencyProperty.Register(
            nameof(StepperDirection), typeof(StepperType), typeof(StepperControl),
            new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty StepperModelProperty = DependencyProperty.Register(
            nameof(StepperModel), typeof(IStepperControlModel), typeof(StepperControl),
            new PropertyMetadata(PropertyChangedCallback));

        /// <summary>
        /// Defaults to true, but the button is shown only when the model is a
        /// ParameterStepperControlModel.
        /// </summary>
        public static readonly DependencyProperty ShowParameterDefaultButtonProperty =
            DependencyProperty.Register(
                nameof(ShowParameterDefaultButton), typeof(bool), typeof(StepperControl),
                new PropertyMetadata(true, PropertyChangedCallback));

        /// <summary>
        /// True while the text box has keyboard focus; it decides whether SetText appends the
        /// postfix.
        /// </summary>
        private bool textBoxHasFocus;

        /// <summary>
        /// The last value string taken from the model, without the postfix; the displayed text is
        /// rebuilt from it.
        /// </summary>
        private string valueText = string.Empty;

        /// <summary>
        /// Parameterless constructor, which XAML needs to create the control: vertical layout, no
        /// model, empty postfix.
        /// </summary>
        public StepperControl() : this(StepperType.Vertical, null, "") { }

        public StepperControl(StepperType stepperDirection, IStepperControlModel? stepperModel = null,
            string postfix = "") {
            this.InitializeComponent();

            // Assignments equal to the current value (Vertical and a null model are the defaults)
            // raise no change callback, so in that case the button captions and enabled state stay
            // as InitializeComponent left them.
            this.StepperDirection = stepperDirection;
            this.StepperModel = stepperModel;
            this.Postfix = postfix;

            this.ValueTextBox.KeyUp += this.OnValueTextBoxKeyUp;
            this.ValueTextBox.PreviewTextInput += this.OnValueTextBoxPreviewTextInput;
            this.ValueTextBox.KeyDown += this.OnValueTextBoxKeyDown;
            this.ValueTextBox.GotFocus += this.OnValueTextBoxGotFocus;
            this.ValueTextBox.LostFocus += this.OnValueTextBoxLostFocus;
            this.LeftHandButton.Click += this.OnLeftHandButtonClick;
            this.RightHandButton.Click += this.OnRightHandButtonClick;
            this.ParameterDefaultBtn.Click += this.ParameterDefaultBtn_Click;
        }

        public bool ShowParameterDefaultButton
        {
            get { return (bool)this.GetValue(ShowParameterDefaultButtonProperty); }
            set { this.SetValue(ShowParameterDefaultButtonProperty, value); }
        }

        public string Postfix
        {
            get { return (string)this.GetValue(PostfixProperty); }
            set { this.SetValue(PostfixProperty, value); }
        }

        public StepperType StepperDirection
        {
            get { return (StepperType)this.GetValue(StepperDirectionProperty); }
            set { this.SetValue(StepperDirectionProperty, value); }
        }

        public IStepperControlModel? StepperModel
        {
            get { return this.GetValue(StepperModelProperty) as IStepperControlModel; }
            set { this.SetValue(StepperModelProperty, value); }
        }

        /// <summary>
        /// Acts only for parameter models; with any other model the click does nothing.
        /// </summary>
        private void ParameterDefaultBtn_Click(object sender, RoutedEventArgs e) {
            if (this.StepperModel is ParameterStepperControlModel parameterStepperControlModel) {
                parameterStepperControlModel.DefaultParameterValue();
            }
        }

        /// <summary>
        /// Unlike the button handlers, no SetText call follows, so the text changes only if the
        /// model raises ValueChanged.
        /// </summary>
        private void OnValueTextBoxKeyUp(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Up:
                    StepperModel?.GoToNextValue();

                    break;
                case Key.Down:
                    StepperModel?.GoToPreviousValue();

                    break;
            }
        }

        /// <summary>
        /// Switching on the property name works because each registration used nameof of its
        /// wrapper property.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not StepperControl sender)
            {
                return;
            }

            switch (e.Property.Name)
            {
                case nameof(Postfix):
                    HandlePostfixChange(sender, e.NewValue as string);
                    break;
                case nameof(StepperDirection):
                    // The as conversion to a nullable gives null for a non-StepperType value,
                    // which falls into the vertical branch.
                    HandleStepperTypeChange(sender, e.NewValue as StepperType?);
                    break;
                case nameof(StepperModel):
                    HandleStepperModelChange(sender, e.NewValue as IStepperControlModel,
                        e.OldValue as IStepperControlModel);
                    break;
                case nameof(ShowParameterDefaultButton):
                    HandleShowParameterDefaultButtonChange(sender, e.NewValue as bool?);
                    break;
            }
        }

        /// <summary>
        /// Reads the model that is current when ShowParameterDefaultButton changes; both the flag
        /// and the model type must agree for the button to show.
        /// </summary>
        private static void HandleShowParameterDefaultButtonChange(StepperControl control, bool? eNewValue) {
            control.ParameterDefaultBtn.Visibility = 
                control.StepperModel is ParameterStepperControlModel ? (eNewValue == true ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
        }



        /// <summary>
        /// Uses the same formatting as SetText but with the new postfix. For example, value 12 and
        /// postfix mm show "12 mm" when unfocused and "12" while editing.
        /// </summary>
        private static void HandlePostfixChange(StepperControl control, string? postFix) {
            if (control.textBoxHasFocus) {
                control.ValueTextBox.Text = control.valueText;
            } else {
                control.ValueTextBox.Text = string.IsNullOrEmpty(postFix) ? control.valueText : $"{control.valueText} {postFix}";
            }
        }

        /// <summary>
        /// Horizontal gives Left/Right captions; any other value gives Down/Up. Each layout has its
        /// own margins.
        /// </summary>
        private static void HandleStepperTypeChange(StepperControl control, StepperType? type) {
            if (type == StepperType.Horizontal) {
                control.LeftHandButton.Content = "Left";
                control.LeftHandButton.Margin = new Thickness(-2, 0, 2, 0);
                control.RightHandButton.Content = "Right";
                control.RightHandButton.Margin = new Thickness(2, 0, 2, 0);
            } else {
                control.LeftHandButton.Content = "Down";
                control.LeftHandButton.Margin = new Thickness(2, 0, -2, 0);
                control.RightHandButton.Content = "Up";
                control.RightHandButton.Margin = new Thickness(0, 0, 4, 0);
            }
        }

        /// <summary>
        /// Moves the ValueChanged subscription from the old model to the new one and enables or
        /// disables the text box and both buttons. ParameterButtons is shown only for parameter
        /// models.
        /// </summary>
        private static void HandleStepperModelChange(StepperControl control, IStepperControlModel? newValue,
            IStepperControlModel? oldValue) {
            // Interface references compare by identity, so the same instance means nothing to do.
            if (newValue == oldValue) {
                return;
            }

            if (newValue != null) {
                if (oldValue != null) {
                    oldValue.ValueChanged -= control.OnStepperModelValueChanged;
                }
                // The property already holds newValue, so this write raises no further callback.
                control.StepperModel = newValue;
                control.ValueTextBox.IsEnabled = true;
                control.LeftHandButton.IsEnabled = true;
                control.RightHandButton.IsEnabled = true;
                control.SetText(control.StepperModel.GetStringValue());
                control.StepperModel.ValueChanged += control.OnStepperModelValueChanged;
            } else {
                if (oldValue != null) {
                    oldValue.ValueChanged -= control.OnStepperModelValueChanged;
                }
                control.SetText("");
                control.ValueTextBox.IsEnabled = false;
                control.LeftHandButton.IsEnabled = false;
                control.RightHandButton.IsEnabled = false;
                control.StepperModel = null;
            }

            control.ParameterButtons.Visibility =
            newValue is ParameterStepperControlModel ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Stores the bare value and appends the postfix only while the text box is unfocused, so
        /// the user edits the plain value.
        /// </summary>
        private void SetText(string textValue)
        {
            this.valueText = textValue;

            if (this.textBoxHasFocus)
            {
                this.ValueTextBox.Text = this.valueText;
            }
            else
            {
                this.ValueTextBox.Text = string.IsNullOrEmpty(this.Postfix) ? this.valueText : $"{this.valueText} {this.Postfix}";
            }
        }

        private void OnStepperModelValueChanged(object? o, EventArgs e)
        {
            // Invoke runs the update on the control's dispatcher thread, so ValueChanged can be
            // raised from any thread; the raising thread waits until the text is set.
            this.Dispatcher.Invoke(
                () =>
                    {
                        // Checked inside the delegate because the model can be cleared before the
                        // delegate runs.
                        if (this.StepperModel != null)
                        {
                            this.SetText(this.StepperModel.GetStringValue());
                        }
                    });
        }

        /// <summary>
        /// Builds the text as it would read after this input, replacing any selection or inserting
        /// at the caret, then cancels the input if the model rejects it. For example, text "12"
        /// with the caret at 1 and input "5" is checked as "152".
        /// </summary>
        private void OnValueTextBoxPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            string stringStart;
            string stringEnd;
            // With no model, every input is accepted.
            if (this.StepperModel == null)
            {
                return;
            }

            if (this.ValueTextBox.SelectionLength > 0)
            {
                stringStart = this.ValueTextBox.Text.Substring(0, this.ValueTextBox.SelectionStart);
                stringEnd = this.ValueTextBox.Text.Substring(this.ValueTextBox.SelectionStart + this.ValueTextBox.SelectionLength);
            }
            else
            {
                stringStart = this.ValueTextBox.Text.Substring(0, this.ValueTextBox.CaretIndex);
                stringEnd = this.ValueTextBox.Text.Substring(this.ValueTextBox.CaretIndex);
            }

            var newString = stringStart + e.Text + stringEnd;

            if (!this.StepperModel.IsValidStringValue(newString))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Steps to the previous value and refreshes the text directly from the model.
        /// </summary>
        private void OnLeftHandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (this.StepperModel == null)
            {
                return;
            }

            this.StepperModel.GoToPreviousValue();

            var newString = this.StepperModel.GetStringValue();
            this.SetText(newString);
        }

        /// <summary>
        /// The counterpart of the left-hand handler, stepping to the next value.
        /// </summary>
        private void OnRightHandButtonClick(object sender, RoutedEventArgs eventArguments)
        {
            if (this.StepperModel == null)
            {
                return;
            }

            this.StepperModel.GoToNextValue();

            var newString = this.StepperModel.GetStringValue();
            this.SetText(newString);
        }

        /// <summary>
        /// Enter commits the typed text, then moves focus to the previous element.
        /// </summary>
        private void OnValueTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return && e.Key != Key.Enter)
            {
                return;
            }

            // Cleared before SetText so the committed value is shown with its postfix.
            this.textBoxHasFocus = false;
            if (this.StepperModel != null)
            {
                this.StepperModel.SetStringValue(this.ValueTextBox.Text);
                // Either branch ends up showing the model's current string, so text the model
                // normalised replaces what was typed.
                this.SetText(!this.valueText.Equals(this.StepperModel.GetStringValue())
                    ? this.StepperModel.GetStringValue()
                    : this.valueText);
            }

            var request = new TraversalRequest(FocusNavigationDirection.Previous);
            this.ValueTextBox.MoveFocus(request);
        }

        /// <summary>
        /// Redisplaying on focus strips the postfix so the user edits only the value.
        /// </summary>
        private void OnValueTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            this.textBoxHasFocus = true;
            this.SetText(this.valueText);
        }

        /// <summary>
        /// Commits whatever was typed, then shows the model's string with the postfix.
        /// </summary>
        private void OnValueTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.textBoxHasFocus = false;
            if (this.StepperModel != null)
            {
                this.StepperModel.SetStringValue(this.ValueTextBox.Text);
                this.SetText(!this.valueText.Equals(this.StepperModel.GetStringValue())
                    ? this.StepperModel.GetStringValue()
                    : this.valueText);
            }
        }
    }
}
