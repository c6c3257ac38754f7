/*
 * Keeps one zoom level in two linked forms: ZoomRatio, a factor, and UserZoom, its percent text.
 * Typed or preset text goes through OnUserZoomChanged into UpdateZoomUserDef, which parses it and
 * rejects ratios below 0.5. Ctrl plus mouse wheel goes through HandleMouseWheel, which steps the
 * ratio by 0.1 within limits and shifts the control's ScrollViewer by how far a point near the
 * mouse moved. _ignoreZoomUpdate stops the text each path writes back from being parsed again.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxviVelStudio2.Views
{
    public partial class ZoomHelper : ObservableObject
    {
        /// <summary>
        /// Text form such as "150%"; each change runs OnUserZoomChanged.
        /// </summary>
        [ObservableProperty]
        private string _userZoom = "100%";

        [ObservableProperty]
        private double _zoomRatio = 1.0d;

        /// <summary>
        /// Set while either update method writes UserZoom itself, so the OnUserZoomChanged that
        /// follows returns at once.
        /// </summary>
        private bool _ignoreZoomUpdate;

        /// <summary>
        /// A new array is built on each read.
        /// </summary>
        public string[] PresetZooms { get { return ["400%", "200%", "150%", "100%", "50%"]; } }

        partial void OnUserZoomChanged(string value)
        {
            UpdateZoomUserDef(value);
        }

        private void UpdateZoomFromMouse(double newValue)
        {
            ZoomRatio = newValue;

            // Text follows from the ratio, e.g. 1.1 gives 11000 and "110%"; both integer steps
            // truncate, so 1.0999999 shows "109%".
            int percent = (int)(newValue*10000);

            _ignoreZoomUpdate = true;

            UserZoom = $"{percent/100}%";

            _ignoreZoomUpdate = false;
        }

        /// <summary>
        /// Everything from the first '%' is dropped and the rest parsed; bad input or a ratio under
        /// 0.5 keeps ZoomRatio. The text is then rewritten from ZoomRatio, so "20%" reverts to the
        /// current value and "150" becomes "150%".
        /// </summary>
        private void UpdateZoomUserDef(string newValue)
        {
            if (_ignoreZoomUpdate) return;

            if(newValue.Contains('%'))
            {
                newValue = newValue.Remove(newValue.IndexOf('%'));
            }

            if (double.TryParse(newValue, out var newVal))
            {
                double ratio = newVal / 100.0f;

                if(ratio >= 0.5)
                {
                    ZoomRatio = ratio;
                }
            }

            _ignoreZoomUpdate = true;

            UserZoom = $"{ZoomRatio*100.0d}%";

            _ignoreZoomUpdate=false;
        }

        /// <summary>
        /// Acts only when Control is the sole modifier held; otherwise the wheel scrolls as usual.
        /// </summary>
        public void HandleMouseWheel(MouseWheelEventArgs e, FrameworkElement uiControl)
        {
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                return;
            }
            // just so it doesnt try to scroll up and down
            e.Handled = true;

            bool isZoomingIn = e.Delta > 0;

            // Ratio times ten, truncated: zooming in stops at 100 (ratio 10), zooming out at 5
            // (ratio under 0.6), so steps down from 1.0 end near 0.5.
            int currentZoom = (int)(ZoomRatio*10);

            if (RestrictZoomRange(isZoomingIn, currentZoom, 100, 5))
            {
                return;
            }

            // Retrieves mouse position relative to the control
            var mousePos = Mouse.GetPosition(uiControl);

            // Ajust it by half of the control size, ie: find middle
            var relativeMiddle = new Point((uiControl.ActualWidth + 20) / 2 + (mousePos.X - (uiControl.ActualWidth / 2)), (uiControl.ActualHeight + 20) / 2 + (mousePos.Y - (uiControl.ActualHeight / 2)));

            // Correct offset to move to middle of screen coords
            var oldLocation = uiControl.LayoutTransform.Transform(uiControl.PointFromScreen(relativeMiddle));

            // 10% magnitude of zoom from old value
            double newValue = ZoomRatio + (isZoomingIn ? 0.1 : -0.1);

            UpdateZoomFromMouse(newValue);

            ScrollToOffset(uiControl, relativeMiddle, oldLocation);
        }

        /// <summary>
        /// Only the limit in the direction of travel is checked, so zooming out from the upper
        /// limit still works.
        /// </summary>
        private static bool RestrictZoomRange(bool isZoomingIn, int currentZoom, int upperLimit, int lowerLimit)
        {
            if (isZoomingIn)
            {
                if (currentZoom >= upperLimit) return true;
            }
            else
            {
                if (currentZoom <= lowerLimit) return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the first ScrollViewer found under the control and does nothing when there is none.
        /// </summary>
        private static void ScrollToOffset(FrameworkElement uiControl, Point relativeMiddle, Point oldLocation)
        {
            ScrollViewer? scrollViewer = MyVisualTreeHelper.FindVisualChild<ScrollViewer>(uiControl);

            if (scrollViewer is not null)
            {
                var newTransform = uiControl.LayoutTransform.Transform(uiControl.PointFromScreen(relativeMiddle));
                var relationship = newTransform - oldLocation;

                // With CanContentScroll the offsets are in logical units rather than pixels, and
                // the vertical shift is divided by the viewport height instead of used raw.
                if (scrollViewer.CanContentScroll)
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + (relationship.Y / scrollViewer.ViewportHeight));
                }
                else
                {
                    scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + (relationship.Y));
                }

                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + (relationship.X));
            }
        }


    }
}
