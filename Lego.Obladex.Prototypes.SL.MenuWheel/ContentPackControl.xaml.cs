/*
 * Shows a content-pack caption trimmed to one line with "..." and expands it to the full wrapped
 * text while the mouse hovers. MouseEnter starts a 200 ms timer. On a tick, if the text is trimmed
 * and only one line high, the code measures the full height, sets both storyboards' From and To
 * values, and starts the expansion. MouseLeave, unload, or 4 seconds after expansion call
 * StopAnimation, which plays the collapse storyboard. When the collapse completes, the text is
 * trimmed again. The closeAnim flag lets a leave that arrives during the expansion start the
 * collapse as soon as the expansion completes.
 */
using System;
using System.Windows.Controls;
using System.Windows;

using System.Windows.Threading;
using System.Windows.Media.Animation;



namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
    public partial class ContentPackControl : UserControl
    {
        private Storyboard AnimTextSizeBegin;
        private Storyboard AnimTextSizeEnd;
        private DispatcherTimer timer;
        private DateTime starttime;
        /// <summary>
        /// Set by StopAnimation and cleared by a tick. It tells the expansion's Completed handler
        /// that the mouse left while the expansion was running.
        /// </summary>
        private bool closeAnim;
        
        //Kontrol uzerinde kullanilacak degerler
        private double _textHeight { get { return 13.4; } }//Default text yuksekligi
        private Int32 _mouseDelay { get { return 200; } }//MouseOver suresi
        /// <summary>
        /// Width passed to TextTrimming after a collapse; it matches the width ImageItem uses for
        /// the first trim.
        /// </summary>
        private Double _maxPixelSize { get { return 116; } }//Text BlockWidth
        /// <summary>
        /// Selects the 116-pixel, font-11 layout in MeasurePixels.
        /// </summary>
        private int _wheel { get { return 1; } }
        private string _dots { get { return "..."; } }
        private string selectedText = "";

        public static readonly DependencyProperty textBlock = DependencyProperty.RegisterAttached(
            "TextBlock",
            typeof(Double),
            typeof(System.Windows.Controls.TextBlock),
            null
            );

        public ContentPackControl()
        {
            // Required to initialize variables
            InitializeComponent();

            // Needs TextManipulation.X3Editor assigned before any instance is created, or this
            // line throws.
            TextBlock.FontFamily = new System.Windows.Media.FontFamily(Common.TextManipulation.X3Editor.GetFontFamilyStringWithFallbacks("Verdana"));
            
            TextBlock.Unloaded += new RoutedEventHandler(TextBlock_Unloaded);
            TextBlock.MouseEnter += new System.Windows.Input.MouseEventHandler(TextBlock_MouseEnter);
            TextBlock.MouseLeave += new System.Windows.Input.MouseEventHandler(TextBlock_MouseLeave);

            // Both storyboards must exist before the bind methods run. Each bind method adds the
            // single DoubleAnimation that AnimationBegin later reads as Children[0].
            this.AnimTextSizeBegin = new Storyboard();
            this.AnimTextSizeEnd = new Storyboard();

            this.bindBeginAnimation();
            this.bindEndAnimation();

            //Mouse Delay icin gereklidir
            timer = new DispatcherTimer();
            timer.Interval = new TimeSpan(0, 0, 0, 0, _mouseDelay);
            timer.Tick += new EventHandler(timer_Tick);
        }

        private void TextBlock_Unloaded(object sender, RoutedEventArgs e)
        {
            // Control is being unloaded.  Stop the timer.
            StopAnimation();
        }

        /// <summary>
        /// Runs every 200 ms while the timer is running. The first tick over trimmed text expands
        /// it. Once the full text is shown, the else branch collapses it after 4 seconds. If the
        /// text was never trimmed, starttime still holds its default, so the first tick stops the
        /// timer.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            selectedText = title.Text;
            closeAnim = false;

            if (TextBlock.Text.Contains(_dots))
            {
                //Text block tek satir halindeyse (yukseklik <= 15) animasyon calistirilir
                if (TextBlock.ActualHeight >= 0 && TextBlock.ActualHeight <= _textHeight + 1.6d)
                {
                    // A semi-transparent white background sits behind the expanded text;
                    // StopAnimation sets its opacity back to 0.
                    cpText.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                    cpText.Background.Opacity = 0.6;
                    starttime = DateTime.Now;
                    AnimationBegin(title.Text);
                    // Stopping first makes Begin restart from its From value even if the
                    // storyboard is still holding a value.
                    this.AnimTextSizeBegin.Stop();
                    this.AnimTextSizeBegin.Begin();
                    // The full, wrapping text is set after the height animation starts, so the
                    // block grows to fit it.
                    TextBlock.Text = title.Text;
                    TextBlock.TextWrapping = TextWrapping.Wrap;
                }
            }
            else
            {
                if ((DateTime.Now - starttime).TotalSeconds > 4)
                {
                    StopAnimation();
                }
            }
        }
        private void TextBlock_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            timer.Start();
           
        }
        private void TextBlock_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            StopAnimation();
        }
        /// <summary>
        /// Public so outside code can collapse the caption. The collapse storyboard starts only
        /// when neither storyboard is active and the text is taller than one line. Otherwise
        /// AnimTextSizeBegin_Completed starts it, using closeAnim.
        /// </summary>
        public void StopAnimation()
        {
            timer.Stop();
            closeAnim = true;
            
            cpText.Background.Opacity = 0;
            if (this.GetAnimEndState() && TextBlock.ActualHeight > _textHeight + 1.6d)
            {
                this.AnimTextSizeEnd.Stop();
                this.AnimTextSizeEnd.Begin();
            }
            
        }
        /// <summary>
        /// True when neither storyboard is running, meaning each is stopped or holding its end
        /// value.
        /// </summary>
        private bool GetAnimStartState()
        {
            return ((this.AnimTextSizeBegin.GetCurrentState() == ClockState.Stopped || this.AnimTextSizeBegin.GetCurrentState() == ClockState.Filling) && (this.AnimTextSizeEnd.GetCurrentState() == ClockState.Filling || this.AnimTextSizeEnd.GetCurrentState() == ClockState.Stopped));
        }
        private bool GetAnimEndState()
        {
            return ((this.AnimTextSizeEnd.GetCurrentState() == ClockState.Stopped ||
                        this.AnimTextSizeEnd.GetCurrentState() == ClockState.Filling) &&
                        (this.AnimTextSizeBegin.GetCurrentState() == ClockState.Filling ||
                        this.AnimTextSizeBegin.GetCurrentState() == ClockState.Stopped));
        }
        /// <summary>
        /// Sets up a 500 ms animation of the TextBlock's Height; its From and To are filled in by
        /// AnimationBegin just before each run.
        /// </summary>
        private void bindBeginAnimation()
        {
            DoubleAnimation doubleanimation = new DoubleAnimation();
            Storyboard.SetTarget(doubleanimation, TextBlock);
            Storyboard.SetTargetProperty(doubleanimation, new PropertyPath("Height"));
            doubleanimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));//0.5saniye
            this.AnimTextSizeBegin.Children.Add(doubleanimation);
            this.AnimTextSizeBegin.Completed += new EventHandler(AnimTextSizeBegin_Completed);
        }

        void AnimTextSizeBegin_Completed(object sender, EventArgs e)
        {
            // A leave that arrived during the expansion is handled here, once the expansion ends,
            // by playing the collapse.
            if (closeAnim)
            {
                this.AnimTextSizeEnd.Stop();
                this.AnimTextSizeEnd.Begin();
            }
            closeAnim = false;
        }

        private void bindEndAnimation()
        {
            DoubleAnimation doubleanimation = new DoubleAnimation();
            Storyboard.SetTarget(doubleanimation, TextBlock);
            Storyboard.SetTargetProperty(doubleanimation, new PropertyPath("Height"));
            doubleanimation.Duration = new Duration(new TimeSpan(0, 0, 0, 0, 500));//0.5saniye
            this.AnimTextSizeEnd.Children.Add(doubleanimation);
            this.AnimTextSizeEnd.Completed += new EventHandler(AnimTextSizeEnd_Completed);//Animasyonlar bittikten sonra trimlemek icin call'lanir
        }

        void AnimTextSizeEnd_Completed(object sender, EventArgs e)
        {
            // Stopping releases the animated Height. NoWrap and TextTrimming then bring back the
            // one-line ellipsis form.
            this.AnimTextSizeEnd.Stop();
            TextBlock.TextWrapping = TextWrapping.NoWrap;
            Common.TextManipulation.TextTrimming(title.Text, ref TextBlock, _maxPixelSize, TextDirection.GetTextAlignment());
            cpText.Opacity = 1;
        }

        /// <summary>
        /// Makes both storyboards mirror images. For example, a measured height of 43 expands from
        /// 15 to 43 and collapses from 43 to 15.
        /// </summary>
        private void AnimationBegin(string text)
        {
            DoubleAnimation beginAnim = (DoubleAnimation)this.AnimTextSizeBegin.Children[0];
            DoubleAnimation endAnim = (DoubleAnimation)this.AnimTextSizeEnd.Children[0];

            Double? newHeight = Common.TextManipulation.MeasurePixels(text, _wheel);

            beginAnim.From = _textHeight + 1.6d;
            beginAnim.To = newHeight;

            endAnim.From = newHeight;
            endAnim.To = _textHeight + 1.6d;
        }
        public void SetMode(bool editMode) { }
    }
}
