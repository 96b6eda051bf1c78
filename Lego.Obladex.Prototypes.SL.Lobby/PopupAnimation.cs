/*
 * Builds Storyboards that make an element pop in or pop out. Each method adds five keyframe
 * animations that all start at time zero and run together for 0.4 seconds: ScaleX and ScaleY
 * between 0 and 1, the translate X and Y between the given points, and Opacity between 0 and 1.
 * The target's RenderTransform must be a TransformGroup with a ScaleTransform at child index 0 and
 * a TranslateTransform at child index 3, or the property paths cannot resolve when the storyboard
 * starts. The out method plays every track in reverse of the in method.
 */
namespace Lego.Obladex.Prototypes.SL.Lobby
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Class containing popup animations.
    /// </summary>
    public class PopupAnimation
    {
        /// <summary>
        /// Create scale animation for popup.
        /// </summary>
        /// <param name="objectToBeAnimated">Object to be animated.</param>
        /// <param name="fromX">Start position in the x axis.</param>
        /// <param name="fromY">Start position in the y axis.</param>
        /// <param name="toX">End position in the x axis.</param>
        /// <param name="toY">End position in the y axis.</param>
        /// <returns>Scale animation.</returns>
        public static Storyboard CreateTranslateAndScaleIn(DependencyObject objectToBeAnimated, double fromX, double fromY, double toX, double toY)
        {
            // Every child gets BeginTime zero, so the five tracks run in parallel rather than one
            // after another.
            Storyboard storyboard = new Storyboard();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames1 = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames2 = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames3 = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames4 = new DoubleAnimationUsingKeyFrames();

            doubleAnimationUsingKeyFrames.BeginTime = TimeSpan.Zero;
            // A keyframe at 0 seconds pins the start value, so the animation begins exactly at 0
            // instead of at the element's current scale. With the default linear spline, ScaleX is
            // about 0.5 at 0.2 seconds.
            doubleAnimationUsingKeyFrames.KeyFrames.Add(getSplineDoubleKeyFrame(0d, 0d));
            doubleAnimationUsingKeyFrames.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, 1d));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames, objectToBeAnimated);
            // Index 0 of the TransformGroup children is taken to be the ScaleTransform. Reordering
            // the XAML transform group breaks this path.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

            doubleAnimationUsingKeyFrames1.BeginTime = TimeSpan.Zero;
            doubleAnimationUsingKeyFrames1.KeyFrames.Add(getSplineDoubleKeyFrame(0d, 0d));
            doubleAnimationUsingKeyFrames1.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, 1d));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames1);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames1, objectToBeAnimated);
            // ScaleY follows the same 0 to 1 keyframes as ScaleX, so the element grows evenly on
            // both axes.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames1, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

            doubleAnimationUsingKeyFrames2.BeginTime = TimeSpan.Zero;
            // Moves from fromX to toX over the same 0.4 seconds. For example, fromX = -100 and toX
            // = 0 give -50 at 0.2 seconds.
            doubleAnimationUsingKeyFrames2.KeyFrames.Add(getSplineDoubleKeyFrame(0d, fromX));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, toX));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames2);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames2, objectToBeAnimated);
            // Index 3 is taken to be the TranslateTransform. Children 1 and 2 are not animated
            // here.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames2, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

            doubleAnimationUsingKeyFrames3.BeginTime = TimeSpan.Zero;
            doubleAnimationUsingKeyFrames3.KeyFrames.Add(getSplineDoubleKeyFrame(0d, fromY));
            doubleAnimationUsingKeyFrames3.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, toY));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames3);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames3, objectToBeAnimated);
            // The Y track uses fromY to toY with the same timing as X, so the element moves in a
            // straight line.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames3, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.Y)"));

            doubleAnimationUsingKeyFrames4.BeginTime = TimeSpan.Zero;
            doubleAnimationUsingKeyFrames4.KeyFrames.Add(getSplineDoubleKeyFrame(0d, 0d));
            doubleAnimationUsingKeyFrames4.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, 1d));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames4);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames4, objectToBeAnimated);
            // Opacity fades from 0 to 1 alongside the scale, so the element is fully visible only
            // when it reaches full size.
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames4, new PropertyPath("(UIElement.Opacity)"));

            // The storyboard is returned unstarted, so the caller must call Begin.
            return storyboard;
        }

        /// <summary>
        /// Create scale animation for popup.
        /// </summary>
        /// <param name="objectToBeAnimated">Object to be animated.</param>
        /// <param name="fromX">Start position in the x axis.</param>
        /// <param name="fromY">Start position in the y axis.</param>
        /// <param name="toX">End position in the x axis.</param>
        /// <param name="toY">End position in the y axis.</param>
        /// <returns>Scale animation.</returns>
        public static Storyboard CreateTranslateAndScaleOut(DependencyObject objectToBeAnimated, double fromX, double fromY, double toX, double toY)
        {
            Storyboard storyboard = new Storyboard();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames1 = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames2 = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames3 = new DoubleAnimationUsingKeyFrames();
            DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames4 = new DoubleAnimationUsingKeyFrames();

            doubleAnimationUsingKeyFrames.BeginTime = TimeSpan.Zero;
            // Scale runs from 1 down to 0, the reverse of the in animation.
            doubleAnimationUsingKeyFrames.KeyFrames.Add(getSplineDoubleKeyFrame(0d, 1d));
            doubleAnimationUsingKeyFrames.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, 0d));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames, objectToBeAnimated);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleX)"));

            doubleAnimationUsingKeyFrames1.BeginTime = TimeSpan.Zero;
            doubleAnimationUsingKeyFrames1.KeyFrames.Add(getSplineDoubleKeyFrame(0d, 1d));
            doubleAnimationUsingKeyFrames1.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, 0d));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames1);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames1, objectToBeAnimated);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames1, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[0].(ScaleTransform.ScaleY)"));

            doubleAnimationUsingKeyFrames2.BeginTime = TimeSpan.Zero;
            // The keyframes are swapped: the track starts at toX and ends at fromX. Passing the
            // same arguments used for the in animation makes the element retrace its path. For
            // example, an in move from -100 to 0 becomes an out move from 0 to -100.
            doubleAnimationUsingKeyFrames2.KeyFrames.Add(getSplineDoubleKeyFrame(0d, toX));
            doubleAnimationUsingKeyFrames2.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, fromX));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames2);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames2, objectToBeAnimated);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames2, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.X)"));

            doubleAnimationUsingKeyFrames3.BeginTime = TimeSpan.Zero;
            // Y is swapped the same way, starting at toY and ending at fromY.
            doubleAnimationUsingKeyFrames3.KeyFrames.Add(getSplineDoubleKeyFrame(0d, toY));
            doubleAnimationUsingKeyFrames3.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, fromY));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames3);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames3, objectToBeAnimated);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames3, new PropertyPath("(UIElement.RenderTransform).(TransformGroup.Children)[3].(TranslateTransform.Y)"));

            doubleAnimationUsingKeyFrames4.BeginTime = TimeSpan.Zero;
            // Opacity falls from 1 to 0 while the element shrinks, so it vanishes at the same
            // moment it reaches zero size.
            doubleAnimationUsingKeyFrames4.KeyFrames.Add(getSplineDoubleKeyFrame(0d, 1d));
            doubleAnimationUsingKeyFrames4.KeyFrames.Add(getSplineDoubleKeyFrame(0.4, 0d));
            storyboard.Children.Add(doubleAnimationUsingKeyFrames4);
            Storyboard.SetTarget(doubleAnimationUsingKeyFrames4, objectToBeAnimated);
            Storyboard.SetTargetProperty(doubleAnimationUsingKeyFrames4, new PropertyPath("(UIElement.Opacity)"));

            // As with the in animation, the caller must call Begin. Once the animation ends, the
            // element is left at scale 0 and opacity 0.
            return storyboard;
        }

        /// <summary>
        /// Builds one keyframe at the given offset in seconds. No KeySpline is set, so the default
        /// linear interpolation applies between consecutive keyframes.
        /// </summary>
        private static SplineDoubleKeyFrame getSplineDoubleKeyFrame(double seconds, double value)
        {
            SplineDoubleKeyFrame doubleKeyFrame = new SplineDoubleKeyFrame();
            // TimeSpan.FromSeconds turns 0.4 into 400 milliseconds, the end time shared by every
            // track in both storyboards.
            doubleKeyFrame.KeyTime = TimeSpan.FromSeconds(seconds);
            doubleKeyFrame.Value = value;

            return doubleKeyFrame;
        }
    }
}
