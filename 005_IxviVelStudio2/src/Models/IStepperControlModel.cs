/*
 * A value edited as text that can be validated, set, read or stepped back and forward; those
 * members are internal, so only this assembly can call them.
 */
namespace IxviVelStudio2.Models;

public interface IStepperControlModel
{
    internal bool IsValidStringValue(string stringValue);

    internal void SetStringValue(string stringValue);

    internal string GetStringValue();

    internal void GoToPreviousValue();

    internal void GoToNextValue();

    event EventHandler ValueChanged;
}
