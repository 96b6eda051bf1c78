/*
 * Expands a trimmed title when the pointer rests on it. After the timer's first 200 ms tick, if
 * the shown text contains the dots and the block is still at collapsed height, the full title is
 * shown wrapped and a storyboard grows the block's height to the measured text height. Leaving the
 * text, unloading, or a tick more than four seconds after expansion stops the timer and plays the
 * shrink storyboard once neither storyboard is active. When the shrink completes, wrapping is
 * turned off and the title is trimmed again. The closeAnim flag lets a close requested during
 * growth start the shrink when growth finishes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using NationalInstruments.X3.PluginInterfaces;
using System.Windows.Threading;

namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    public partial class ProjectItemControl : UserControl
    {
        #region Fields
        /// <summary>
        /// ActualHeight up to this, the one-line layout height, counts as the collapsed title; above
        /// it counts as expanded.
        /// </summary>
        private double _textHeight
        {
            get { return 18; }
        }
        private int _mouseDelay
        {
            // This is the hover delay in milliseconds, used as the timer interval. The timer keeps
            // ticking at this rate after expansion, and those later ticks drive the four-second
            // timeout.
            get { return 200; }
        }
        private double _maxPixelSize
        {
            // The title is trimmed to this pixel width whenever it collapses again.
            get { return 199; }
        }
        private int _wheel 
        {
                get { return 3; }
        }
        private string _dots
        {
                // While the shown text contains this marker, a tick tries to expand it. Once the
                // full title replaces it, ticks check the timeout instead.
                get { return "..."; }
        }
        #endregion
       
        #region Constructor
        public static readonly DependencyProperty textBlock = DependencyProperty.RegisterAttached("TextBlock", typeof(double), typeof(TextBlock), null);  
       private string selectedText = "";
        
        #region ProjectItemControl
        public ProjectItemControl()
        {
            this.InitializeComponent();
            TextBlock.FontFamily = new System.Windows.Media.FontFamily(Common.TextManipulation.X3Editor.GetFontFamilyStringWithFallbacks("Verdana"));
            TextBlock.Unloaded += new RoutedEventHandler(TextBlock_Unloaded);
            TextBlock.MouseEnter += new MouseEventHandler(TextBlock_MouseEnter);
            TextBlock.MouseLeave += new MouseEventHandler(TextBlock_MouseLeave);
            AnimTextSizeBegin = new Storyboard();
            AnimTextSizeEnd = new Storyboard();
            // Both storyboards must exist before these calls add one animation to each, and
            // AnimationBegin later reads those animations at index 0.
            bindBeginAnimation();
            bindEndAnimation();
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, _mouseDelay);
            timer.Tick += new EventHandler(timer_Tick);
        }
        #endregion

            #region Private methods
        private Storyboard AnimTextSizeBegin;
        private Storyboard AnimTextSizeEnd;

        private DispatcherTimer timer;

        /// <summary>
        /// Records when the last expansion started, so later ticks can collapse the text once more
        /// than four seconds have passed.
        /// </summary>
        private DateTime starttime;

        /// <summary>
        /// This flag is set when the pointer leaves or the control unloads, and cleared on each
        /// tick. If it is still set when growth completes, the shrink starts at that point.
        /// </summary>
        private bool closeAnim;

        private void StopAnimation()
        {
            timer.Stop();
            closeAnim = true;
            // Shrinks only when neither storyboard is Active and the block is taller than the
            // collapsed height. If growth is still running, closeAnim makes its Completed handler
            // start the shrink instead.
            if (GetAnimEndState() && TextBlock.ActualHeight > _textHeight)
            {
                    AnimTextSizeEnd.Stop();
                    AnimTextSizeEnd.Begin();
            }
        }

        #region TextBlock events

        void TextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            StopAnimation();
        }

        void timer_Tick(object sender, EventArgs e)
        {
            selectedText = title.Text;
            // The pointer is still hovering, so any close request made earlier is dropped.
            closeAnim = false;
            if(TextBlock.Text.Contains(_dots))
            {
                // Expands only from the collapsed state, where ActualHeight is at most 18, so an
                // already expanded block is not grown twice.
                if (TextBlock.ActualHeight >= 0 && TextBlock.ActualHeight <= _textHeight)
                {
                    starttime = DateTime.Now;
                
                    // From and To are set before the storyboard starts. Calling Stop and then
                    // Begin restarts it from the beginning even if it ran before.
                    AnimationBegin(title.Text);
                    AnimTextSizeBegin.Stop();
                    AnimTextSizeBegin.Begin();
                    // The full title replaces the trimmed text, so later ticks no longer find the
                    // dots and go to the timeout branch.
                    TextBlock.Text = title.Text;

                    TextBlock.TextWrapping =TextWrapping.Wrap;
                }
            }
            else
            {
                // For example, with expansion at time t and the pointer still hovering, the tick
                // around t+4.2 s collapses the text. If no expansion ever set starttime, the
                // elapsed time is already far above four seconds, so the first tick calls
                // StopAnimation.
                if ((DateTime.Now - starttime).TotalSeconds > 4)
                    StopAnimation();
            }
        }

        void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            timer.Start();
        }

        void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            StopAnimation();
        }
        #endregion
        private bool GetAnimStartState()
        {
            return ((AnimTextSizeBegin.GetCurrentState() == ClockState.Stopped
                        || AnimTextSizeBegin.GetCurrentState() == ClockState.Filling)
                        && ((AnimTextSizeEnd.GetCurrentState() == ClockState.Filling
                        || AnimTextSizeEnd.GetCurrentState() == ClockState.Stopped)));
        }

        /// <summary>
        /// Returns true when each storyboard is either stopped or holding its final value, which
        /// means neither one is currently Active.
        /// </summary>
        private bool GetAnimEndState()
        {
            return ((AnimTextSizeEnd.GetCurrentState() == ClockState.Stopped
                        || AnimTextSizeEnd.GetCurrentState() == ClockState.Filling)
                        && ((AnimTextSizeBegin.GetCurrentState() == ClockState.Filling
                        || AnimTextSizeBegin.GetCurrentState() == ClockState.Stopped)));
        }

        #region Animations setup
        private void bindBeginAnimation()
        {
            DoubleAnimation beginHeightAnimation = new DoubleAnimation();

            Storyboard.SetTarget(beginHeightAnimation,TextBlock);
            Storyboard.SetTargetProperty(beginHeightAnimation, new PropertyPath("Height"));
            // Growing takes 500 ms, the same as shrinking, and no easing is set.
            beginHeightAnimation.Duration = new TimeSpan(0, 0, 0, 0, 500);

            AnimTextSizeBegin.Children.Add(beginHeightAnimation);
            AnimTextSizeBegin.Completed += new EventHandler(AnimTextSizeBegin_Completed);
        }

        void AnimTextSizeBegin_Completed(object sender, EventArgs e)
        {
            // A close requested while the block was growing turns into a shrink as soon as growth
            // finishes. The flag is then cleared in either case.
            if (closeAnim)
            {
                AnimTextSizeEnd.Stop();
                AnimTextSizeEnd.Begin();
            }
            closeAnim = false;
        }

        private void bindEndAnimation()
        {
            DoubleAnimation endHeightAnimation = new DoubleAnimation();

            Storyboard.SetTarget(endHeightAnimation, TextBlock);
            Storyboard.SetTargetProperty(endHeightAnimation, new PropertyPath("Height"));
            endHeightAnimation.Duration = new TimeSpan(0, 0, 0, 0, 500);

            AnimTextSizeEnd.Children.Add(endHeightAnimation);
            AnimTextSizeEnd.Completed += new EventHandler(AnimTextSizeEnd_Completed);
        }

        void AnimTextSizeEnd_Completed(object sender, EventArgs e)
        {
            // Stopping removes the animated Height, so the block goes back to its non-animated
            // height before the title is trimmed again.
            AnimTextSizeEnd.Stop();
            TextBlock.TextWrapping =TextWrapping.NoWrap;
            // Writes the full title back into TextBlock, trimmed to _maxPixelSize, using the
            // alignment given by TextDirection.
            Common.TextManipulation.TextTrimming(title.Text, ref TextBlock, _maxPixelSize, TextDirection.GetTextAlignment());
        }


        /// <summary>
        /// Measures the full text's height and makes the two animations mirror each other: one
        /// grows from 18 to that height, and the other shrinks from it back to 18. Setting both
        /// here means the shrink always starts from the height the latest growth reached.
        /// </summary>
        private void AnimationBegin(string text)
        {
            DoubleAnimation beginAnim = (DoubleAnimation)AnimTextSizeBegin.Children[0];
            DoubleAnimation endAnim = (DoubleAnimation)AnimTextSizeEnd.Children[0];

            double? textSize = Common.TextManipulation.MeasurePixels(text, _wheel);

            beginAnim.From = _textHeight;
            beginAnim.To = textSize;

            endAnim.From = textSize;
            endAnim.To = _textHeight;
        }
        #endregion


            #endregion
        #endregion

    }
}
