/*
 * Declares Close as a parameterless delegate that returns nothing.
 */
namespace IxviVelStudio2.ViewModels;

public delegate void Close();
