/*
 * Reports whether Shift or Control is held, reading WPF's Keyboard.Modifiers afresh on every
 * property access.
 */
using System.Windows.Input;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.Services
{
    public class KeyBoardService : IKeyBoardService
    {
        public bool IsShiftKeyPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);

        public bool IsControlKeyPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
    }
}
