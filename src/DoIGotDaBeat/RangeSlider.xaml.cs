using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace UserControlFun
{
    // One track from 1 to 60 seconds with two thumbs: the lower thumb's right edge and the upper thumb's left edge mark the values.
    // The canvas drags the thumbs itself and leaves MouseMove unhandled, so the owner's MouseMove handler follows a drag.
    public partial class RangeSlider : UserControl
    {
        private const double m_nMinimum = 1.0;
        private const double m_nMaximum = 60.0;
        private double m_nLowerValue = m_nMinimum;
        private double m_nUpperValue = m_nMaximum;
        private Thumb m_DraggedThumb;

        public RangeSlider()
        {
            InitializeComponent();
        }

        public double LowerValue
        {
            get { return m_nLowerValue; }
            set
            {
                // Clamped to the range from 1 to UpperValue so the thumbs never cross, e.g. 70
                // with the upper value at 40 gives 40.
                m_nLowerValue = Math.Max(m_nMinimum, Math.Min(value, m_nUpperValue));
                UpdateThumbs();
            }
        }

        public double UpperValue
        {
            get { return m_nUpperValue; }
            set
            {
                // Clamped to the range from LowerValue to 60, e.g. 0 with the lower value at 5
                // gives 5.
                m_nUpperValue = Math.Min(m_nMaximum, Math.Max(value, m_nLowerValue));
                UpdateThumbs();
            }
        }

        private double PixelsPerSecond
        {
            // The track width less both thumbs, spread over 59 seconds: 630 px wide with 16 px
            // thumbs gives (630 - 32) / 59 ≈ 10.1 px per second.
            get { return (canvas_Track.ActualWidth - thumb_Lower.Width - thumb_Upper.Width) / (m_nMaximum - m_nMinimum); }
        }

        private void canvas_Track_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateThumbs();
        }

        private void canvas_Track_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // drag the thumb nearer the mouse; handled, so that the window isn't dragged instead
            double nMiddle = (Canvas.GetLeft(thumb_Lower) + Canvas.GetLeft(thumb_Upper) + thumb_Upper.Width) / 2;
            // The middle lies halfway between the lower thumb's left edge and the upper thumb's
            // right edge.
            m_DraggedThumb = e.GetPosition(canvas_Track).X < nMiddle ? thumb_Lower : thumb_Upper;
            canvas_Track.CaptureMouse();
            // This jumps the chosen thumb to the mouse at once, before any move.
            canvas_Track_MouseMove(sender, e);
            e.Handled = true;
        }

        private void canvas_Track_MouseMove(object sender, MouseEventArgs e)
        {
            if (!canvas_Track.IsMouseCaptured)
                return;

            // the thumb's middle follows the mouse
            double nX = e.GetPosition(canvas_Track).X - m_DraggedThumb.Width / 2;
            if (m_DraggedThumb == thumb_Lower)
                LowerValue = m_nMinimum + nX / PixelsPerSecond;
            else
                UpperValue = m_nMinimum + (nX - thumb_Lower.Width) / PixelsPerSecond;
        }

        private void canvas_Track_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            canvas_Track.ReleaseMouseCapture();
            // Capture is already released here, so this call hides the value text.
            UpdateThumbs();
        }

        private void UpdateThumbs()
        {
            Canvas.SetLeft(thumb_Lower, (m_nLowerValue - m_nMinimum) * PixelsPerSecond);
            // Offset by the lower thumb's width, so at equal values the thumbs touch instead of
            // overlapping.
            Canvas.SetLeft(thumb_Upper, (m_nUpperValue - m_nMinimum) * PixelsPerSecond + thumb_Lower.Width);

            // while a thumb is dragged, its value shows above it
            textBlock_Value.Visibility = canvas_Track.IsMouseCaptured ? Visibility.Visible : Visibility.Hidden;
            if (!canvas_Track.IsMouseCaptured)
                return;
            // For example, 12.34 shows as "12.3" and 12.0 as "12".
            textBlock_Value.Text = (m_DraggedThumb == thumb_Lower ? m_nLowerValue : m_nUpperValue).ToString("0.#");
            Canvas.SetLeft(textBlock_Value, Canvas.GetLeft(m_DraggedThumb));
        }
    }
}
