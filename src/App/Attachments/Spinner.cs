/*
 * Draws a spinning busy indicator by animating the Angle dependency property and redrawing from
 * it. Loaded, Unloaded and IsVisibleChanged all route to UpdateAnimation, which starts or clears a
 * repeating 0-to-360 animation on Angle. Because Angle is registered with AffectsRender, each
 * animated value triggers OnRender, which rebuilds the ring and arc geometry from the current size
 * and angle.
 */
using System;

namespace App.Attachments {
    public sealed class Spinner:System.Windows.FrameworkElement {
        public Spinner () {
            // These are local values, so markup or styles that set Width or Height replace the 16
            // by 16 default.
            Width = Height = 16.0;
            this.IsVisibleChanged += OnIsVisibleChanged;
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }
        public static readonly System.Windows.DependencyProperty ForegroundProperty = System.Windows.DependencyProperty.Register(StringResources.Lookup(2038762957), typeof(System.Windows.Media.Brush), typeof(Spinner), new System.Windows.FrameworkPropertyMetadata(new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 103, 192)), System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly System.Windows.DependencyProperty AngleProperty = System.Windows.DependencyProperty.Register(StringResources.Lookup(2038763002), typeof(double), typeof(Spinner), new System.Windows.FrameworkPropertyMetadata(0.0, System.Windows.FrameworkPropertyMetadataOptions.AffectsRender));
        public System.Windows.Media.Brush Foreground {
            get {
                return (System.Windows.Media.Brush)GetValue(ForegroundProperty);
            }
            set {
                SetValue(ForegroundProperty, value);
            }
        }
        public double Angle {
            get {
                return (double)GetValue(AngleProperty);
            }
            set {
                SetValue(AngleProperty, value);
            }
        }
        private void UpdateAnimation (bool isRunning) {
            if (isRunning) {
                // BeginAnimation replaces any animation already on Angle, so repeated start calls
                // restart the spin from 0 rather than stacking animations.
                BeginAnimation(AngleProperty, new System.Windows.Media.Animation.DoubleAnimation(0, 360, System.TimeSpan.FromSeconds(1.0)) {RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever});
                return;
            }
            // Passing null removes the animation, and Angle falls back to its base value of 0.
            BeginAnimation(AngleProperty, null);
        }
        protected override void OnRender (System.Windows.Media.DrawingContext drawingContext) {
            {
                // For the default 16 by 16 size, the stroke is max(1.5, 16/8) = 2 and the radius
                // is 16/2 - 2/2 = 7. The stroke is inset by half its thickness, so it stays inside
                // the bounds.
                double strokeThickness = Math.Max(1.5, Math.Min(ActualWidth, ActualHeight) / 8);
                double widthAndHeightMinusStrokeThickness = Math.Min(ActualWidth, ActualHeight) / 2 - strokeThickness / 2;
                // Before layout, or at zero size, the stroke is 1.5 and the radius is -0.75, so
                // nothing is drawn.
                if (widthAndHeightMinusStrokeThickness <= 0) {
                    return;
                }
                {
                    System.Windows.Point center = new System.Windows.Point(ActualWidth / 2, ActualHeight / 2);
                    {
                        // The brush is cloned so that the 0.2 opacity applies only to the faint
                        // ring and does not dim Foreground, which the arc and any other users
                        // share.
                        System.Windows.Media.Pen pen = new System.Windows.Media.Pen(Foreground.Clone(), strokeThickness);
                        pen.Brush.Opacity = 0.2;
                        drawingContext.DrawEllipse(null, pen, center, widthAndHeightMinusStrokeThickness, widthAndHeightMinusStrokeThickness);
                    }
                    double startDegreesInRadians = Angle * Math.PI / 180.0;
                    // The arc always spans 100 degrees from Angle. In screen coordinates y points
                    // down, so increasing angles move clockwise. At Angle 0 with radius 7, the arc
                    // starts at (15, 8) and ends near (6.8, 14.9).
                    double endDegreesInRadians = startDegreesInRadians + Math.PI / 180.0 * 100;
                    System.Windows.Point startPoint = new System.Windows.Point(center.X + widthAndHeightMinusStrokeThickness * Math.Cos(startDegreesInRadians), center.Y + widthAndHeightMinusStrokeThickness * Math.Sin(startDegreesInRadians));
                    System.Windows.Point endPoint = new System.Windows.Point(center.X + widthAndHeightMinusStrokeThickness * Math.Cos(endDegreesInRadians), center.Y + widthAndHeightMinusStrokeThickness * Math.Sin(endDegreesInRadians));
                    System.Windows.Media.StreamGeometry streamGeometry = new System.Windows.Media.StreamGeometry();
                    using (System.Windows.Media.StreamGeometryContext streamGeometryContext = streamGeometry.Open()) {
                        // The figure is open and unfilled, so only the stroke is drawn.
                        streamGeometryContext.BeginFigure(startPoint, false, false);
                        // Because the span is below 180 degrees, the small-arc choice with a
                        // clockwise sweep gives the intended 100-degree segment.
                        streamGeometryContext.ArcTo(endPoint, new System.Windows.Size(widthAndHeightMinusStrokeThickness, widthAndHeightMinusStrokeThickness), 0, false, System.Windows.Media.SweepDirection.Clockwise, true, false);
                    }
                    // Freezing the geometry lets WPF skip change tracking, since it is rebuilt on
                    // every frame anyway.
                    streamGeometry.Freeze();
                    drawingContext.DrawGeometry(null, new System.Windows.Media.Pen(Foreground, strokeThickness) {
                        StartLineCap = System.Windows.Media.PenLineCap.Round,
                        EndLineCap = System.Windows.Media.PenLineCap.Round,
                    }, streamGeometry);
                }
            }
        }
        private void OnIsVisibleChanged (object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
            UpdateAnimation(IsVisible);
        }
        private void OnLoaded (object sender, System.Windows.RoutedEventArgs e) {
            UpdateAnimation(IsVisible);
        }
        private void OnUnloaded (object sender, System.Windows.RoutedEventArgs e) {
            // This stops the animation whatever the visibility, so a detached spinner does not
            // keep animating.
            UpdateAnimation(false);
        }
    }
}
