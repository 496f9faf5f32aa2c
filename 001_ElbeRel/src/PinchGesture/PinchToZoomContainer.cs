/*
 * Pinch zoom runs in three phases. Started remembers the child's scale and moves its anchor to the
 * top-left corner. Running grows the scale and shifts the child so the point between the fingers
 * stays under them. Completed stores the shift as the base for the next pinch. The shift is
 * clamped between zero and minus the width or height the zoom adds, and reset puts everything back
 * to 1x.
 */
using System;
using Xamarin.Forms;

namespace ElbeRel.PinchGesture
{
    /// <summary>
    /// Zooms its content with two fingers, around the point between them, from 1x upwards.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        double currentScale = 1, startScale = 1, xOffset, yOffset;

        public PinchToZoomContainer()
        {
            var pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinchGesture);
        }

        /// <summary>
        /// Back to the unzoomed picture, as for a newly shown photo.
        /// </summary>
        public void reset()
        {
            currentScale = startScale = 1;
            xOffset = yOffset = 0;
            Content.Scale = 1;
            Content.TranslationX = Content.TranslationY = 0;
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
                startScale = Content.Scale;
                Content.AnchorX = Content.AnchorY = 0;
            }
            else if (e.Status == GestureStatus.Running)
            {
                // e.Scale is the change since the last update, weighted by the start scale:
                // current 2, start 2 and e.Scale 1.1 give 2.2; the result never drops below 1.
                currentScale = Math.Max(1, currentScale + (e.Scale - 1) * startScale);
                double renderedX = Content.X + xOffset, renderedY = Content.Y + yOffset;
                double originX = (e.ScaleOrigin.X * Width - renderedX) / (startScale * Content.Width);
                double originY = (e.ScaleOrigin.Y * Height - renderedY) / (startScale * Content.Height);
                double targetX = xOffset - originX * Content.Width * (currentScale - startScale);
                double targetY = yOffset - originY * Content.Height * (currentScale - startScale);
                // A width of 100 at scale 2 keeps TranslationX between -100 and 0.
                Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (currentScale - 1)));
                Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (currentScale - 1)));
                Content.Scale = currentScale;
            }
            else if (e.Status == GestureStatus.Completed)
            {
                xOffset = Content.TranslationX;
                yOffset = Content.TranslationY;
            }
        }
    }
}
