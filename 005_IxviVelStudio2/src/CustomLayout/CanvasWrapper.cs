/*
 * Adapts a WPF Canvas to the layout interface. A canvas is attached once, by the constructor or by
 * AttachCanvas, and each attach sizes it to the A4 landscape preset. Controls are then added,
 * positioned through the Canvas.Left and Canvas.Top attached properties, and removed. Methods that
 * touch the canvas do nothing while none is attached, but Add and the position setters reject
 * controls that are not UIElements with an ArgumentException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.UserFiles.OTP;

namespace IxviVelStudio2.CustomLayout;

public class CanvasWrapper : ICanvasWrapper
{
    private Canvas? _canvas;

    public CanvasWrapper(Canvas? canvas)
    {
        AttachCanvas(canvas);
    }

    public CanvasWrapper()
    {
        // Empty constructor for when we want to construct out of attachCanvas
    }

    public void AttachCanvas(object canvas)
    {
        // Anything that is not a Canvas, including null, is ignored and leaves any previously
        // attached canvas in place.
        if (canvas is not Canvas castedCanvas) return;
        _canvas = castedCanvas;
        // A newly attached canvas starts at 1188 by 840 until SetCanvasSize is called.
        SetCanvasWithPreset(CanvasSize.A4Landscape);
    }

    public void Clear()
    {
        _canvas?.Children.Clear();
    }

    public void Add(ILayoutViewControl control)
    {
        if (control is UIElement uiControl)
        {
            _canvas?.Children.Add(uiControl);
        }
        else
        {
            throw new ArgumentException("Cannot add control to canvas", nameof(control));
        }
    }

    public void SetPosition(ILayoutViewControl control, int x, int y)
    {
        SetX(control, x);
        SetY(control, y);
    }

    public void SetX(ILayoutViewControl control, int x)
    {
        if (control is UIElement uiControl)
        {
            // The position is stored on the element itself, so it applies whether it is set before
            // or after the element is added to the canvas.
            Canvas.SetLeft(uiControl, x);
        }
        else
        {
            throw new ArgumentException("Cannot set x position on canvas", nameof(control));
        }
    }

    public void SetY(ILayoutViewControl control, int y)
    {
        if (control is UIElement uiControl)
        {
            Canvas.SetTop(uiControl, y);
        }
        else
        {
            throw new ArgumentException("Cannot set y position on canvas", nameof(control));
        }
    }

    public void DisposeOfChildren()
    {
        if (_canvas != null)
        {
            // Disposal runs before Clear so the elements can still be reached while the tree is
            // walked.
            ClearAndDispose(_canvas.Children);
        }

        Clear();
    }

    public void SetCanvasSize(StorableLayout layout)
    {
        if (_canvas == null) return;
        // Custom uses the stored dimensions as they are; any other value goes through the preset
        // table, which throws for values it does not know.
        if (layout.PresetSize == CanvasSize.Custom)
        {
            var width = layout.CustomWidth;
            var height = layout.CustomHeight;
            _canvas.Width = width;
            _canvas.Height = height;
        }
        else
        {
            SetCanvasWithPreset(layout.PresetSize);
        }
    }
    private void SetCanvasWithPreset(CanvasSize size)
    {
        double width;
        double height;
        switch (size)
        {
            case CanvasSize.A4Portrait:
                // A3's short side, 1188, equals A4's long side, so each A3 preset has twice the
                // area of the matching A4 one.
                width = 840;
                height = 1188;
                break;
            case CanvasSize.A4Landscape:
                width = 1188;
                height = 840;
                break;
            case CanvasSize.A3Portrait:
                width = 1188;
                height = 1680;
                break;
            case CanvasSize.A3Landscape:
                width = 1680;
                height = 1188;
                break;
            // Custom has no fixed size, so reaching it here throws before the canvas is changed,
            // as an unknown value does.
            case CanvasSize.Custom:
            default:
                throw new ArgumentOutOfRangeException(nameof(size));
        }

        if (_canvas != null)
        {
            _canvas.Width = width;
            _canvas.Height = height;
        }
    }

    /// <summary>
    /// Walks depth first: a panel's descendants are disposed and its children cleared before the
    /// panel itself is checked for IDisposable. Only nesting through Panel.Children is followed.
    /// </summary>
    private void ClearAndDispose(UIElementCollection collection)
    {
        foreach (var item in collection)
        {
            if (item is Panel panel)
            {
                // Recursively check panel for regular children
                ClearAndDispose(panel.Children);
                panel.Children.Clear();
            }

            // Dispose iLayoutViewControl from bottom elements so that surrounding panels can be screened correctly
            if (item is IDisposable disposable) disposable.Dispose();
        }
    }
}
