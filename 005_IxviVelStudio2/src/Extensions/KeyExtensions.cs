/*
 * Casts a WPF Key to KeyboardKey by its numeric value.
 */
using System.Windows.Input;
using BelsaBex.Ots.BlockDiagram;

namespace IxviVelStudio2.Extensions;

public static class KeyExtensions
{
    
    public static KeyboardKey GetKey(this Key k) => (KeyboardKey)k ;

}
