/*
 * Scales its Content by pinching: Started fixes the anchor and the scale to grow from, and each
 * Running update moves the kept scale, which carries over into the next pinch.
 */
using System;
using Xamarin.Forms;

namespace TorbeRo.Helper
{
    /// <summary>
    /// Scales its Content with a pinch gesture, about the point pinched, from 1 to 4 times.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        double currentScale = 1;
        double startScale = 1;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                Content.AnchorX = e.ScaleOrigin.X;
                Content.AnchorY = e.ScaleOrigin.Y;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // Each update adds (e.Scale − 1) times the starting scale, then clamps to 1–4.
                // From 2 with e.Scale 1.05 this gives 2.1, and 3.9 with e.Scale 1.2 gives 4.3,
                // which is held at 4.
                currentScale = Math.Min(Math.Max(currentScale + (e.Scale - 1) * startScale, 1), 4);
                Content.Scale = currentScale;
            }
        }
    }
}
