/*
 * Joins a program image view, a video player and a zoom control. Clicking a highlighted item seeks
 * the video to that item's start time and plays it. A 50 ms timer then updates highlighting from
 * the video position and pauses the video once it passes the item's stop time. Dragging on the
 * image pans it. The state enum, curItem and the drag fields are shared between the event
 * handlers. Init supplies the content. Loaded wires the handlers, and Unloaded removes them,
 * resets state and drops the centerer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Browser;
using NationalInstruments.X3.PluginInterfaces;
using NationalInstruments.X3.PluginInterfaces.View;

namespace Lego.Obladex.Prototypes.SL.DeepZoom {
    public partial class Page1 : UserControl {
		public ProgramControl.HighlightTree curItem;
        public static IX3Editor editor;

		/// <summary>
		/// The centerer fits the image only once per instance, so code that needs a fresh fit
		/// replaces it with a new instance.
		/// </summary>
		private ProgramControlCenterer centerer = new ProgramControlCenterer();
		private double _zoomValue;
		private string _slideType;
		private bool mouseDown = false;
		private double programOffsetX;
		private double programOffsetY;
		private double imageOffsetX;
		private double imageOffsetY;
		private double startPosX;
		private double startPosY;
        private DispatcherTimer timer;
        /// <summary>
        /// Idle means nothing drives highlighting. ItemPlaying means a clicked item's clip is
        /// playing. VideoPlaying means the user started the video directly, so highlighting follows
        /// the playback position.
        /// </summary>
        private enum State { Idle, ItemPlaying, VideoPlaying };
        private State state;
		
		public Page1() {
			this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(Page1_Loaded);
            this.Unloaded += new RoutedEventHandler(Page1_Unloaded);
            this.LayoutUpdated += new EventHandler(Page1_LayoutUpdated);

            // The program stays hidden until the centerer has sized it, so it is never shown at
            // the wrong zoom.
            this.program.program.Visibility = Visibility.Collapsed;
		}

        void Page1_LayoutUpdated(object sender, EventArgs e) {
            // LayoutUpdated stays subscribed after Unloaded sets the centerer to null, hence the
            // check. Each layout pass retries centering until the sizes are known.
            if (this.centerer != null) {
                this.centerer.center(this.program, this._slideType, this.zoom);
            }
        }

        void Page1_Loaded(object sender, RoutedEventArgs e) {
            this.centerer = new ProgramControlCenterer();
			this.program.itemClicked += new ProgramControl.ItemClicked(program_itemClicked);
			
            this.timer = new DispatcherTimer();
            this.timer.Interval = TimeSpan.FromMilliseconds(50);
            this.timer.Tick += new EventHandler(timer_Tick);
            this.timer.Start();

			this.program.imageLoaded += new EventHandler<RoutedEventArgs>(program_imageLoaded);
            this.program.imageMouseDown += new MouseButtonEventHandler(program_MouseLeftButtonDown);


            Application.Current.Host.Content.Resized += new EventHandler(Content_Resized);

            this.MouseMove += new MouseEventHandler(Page1_MouseMove);
            this.MouseLeftButtonUp += new MouseButtonEventHandler(Page1_MouseLeftButtonUp);
            this.MouseLeave += new MouseEventHandler(Page1_MouseLeave);

            this.videoControl.PlayerStateChanged += new EventHandler<MediaElementStateEventArgs>(videoControl_PlayerStateChanged);
		}

        void Content_Resized(object sender, EventArgs e) {
            // A new centerer starts unfitted, so the image is fitted again to the resized host.
            this.centerer = new ProgramControlCenterer();
            this.centerer.center(this.program, this._slideType, this.zoom);
        }

        void videoControl_PlayerStateChanged(object sender, MediaElementStateEventArgs e) {

            // Playing without a clicked item means the user started the video, so the video takes
            // over highlighting from the pointer. In both cases pointer highlighting is turned off
            // while the video plays.
            if (e.MediaElementState == MediaElementState.Playing) {
                if (this.state != State.ItemPlaying) {
                    this.state = State.VideoPlaying;
                    this.program.doHighlighting = false;
                }
                else if (this.state == State.ItemPlaying && this.curItem != null && this.curItem.Children.Count >= 0) {
                    this.program.doHighlighting = false;
                }
            }
            if (e.MediaElementState == MediaElementState.Paused || e.MediaElementState == MediaElementState.Stopped) {
                // Pointer highlighting comes back only after direct playback and only while
                // program.ancestor is empty. Any pause or stop returns the page to Idle.
                if (this.state == State.VideoPlaying && this.program.ancestor.Count == 0) {
                    this.program.doHighlighting = true;
                }
                this.state = State.Idle;
            }
        }

		void program_imageLoaded(object sender, RoutedEventArgs e) {
            this.centerer.center(this.program, this._slideType, this.zoom);
		}

		void Page1_Unloaded(object sender, RoutedEventArgs e) {
            timer.Stop();
            this.timer.Tick -= new EventHandler(timer_Tick);

			this.program.itemClicked -= new ProgramControl.ItemClicked(program_itemClicked);
			this.program.imageLoaded -= new EventHandler<RoutedEventArgs>(program_imageLoaded);
            this.program.imageMouseDown -= new MouseButtonEventHandler(program_MouseLeftButtonDown);
			
            this.MouseMove -= new MouseEventHandler(Page1_MouseMove);
            this.MouseLeftButtonUp -= new MouseButtonEventHandler(Page1_MouseLeftButtonUp);
			this.MouseLeave -= new MouseEventHandler(Page1_MouseLeave);
            
            this.videoControl.PlayerStateChanged -= new EventHandler<MediaElementStateEventArgs>(videoControl_PlayerStateChanged);
            Application.Current.Host.Content.Resized -= new EventHandler(Content_Resized);

            this.state = State.Idle;
            this.program.doHighlighting = true;
            this.centerer = null;
		}
		
        /// <summary>
        /// The sequence matters here. Font fallbacks are applied first, then the program is loaded.
        /// zoom.Init then checks program.ProgramSource to decide whether to show its buttons, and a
        /// new centerer fits the new content.
        /// </summary>
        public void Init(PluginType plugintype, Image mainImage, MemoryStream video, Collection<BlockElement> blocks,
						 Dictionary<string, BitmapImage> highlightImagesLookup, double zoomValue, double positionX, double positionY, string slideType) {
			this._zoomValue = zoomValue;
			this._slideType = slideType;

            // The static editor is optional. Without it the text controls keep their XAML fonts.
            if(editor != null) {
                this.program.clickTextBlock.FontFamily = new FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
                this.program.tooltipControl.FontFamily = new FontFamily(editor.GetFontFamilyStringWithFallbacks("Verdana"));
            }
            this.program.Init(plugintype, mainImage, blocks, highlightImagesLookup, zoomValue, positionX, positionY, null);
			this.zoom.Init(this.program, zoomValue);
            this.LoadVideo(video);

            this.centerer = new ProgramControlCenterer();
		}
		
		public ColumnDefinition ProgramColumn() {
			return this.programColumn;
		}
		
		public RowDefinition ProgramRow() {
			return this.programRow;
		}
		
        private void LoadVideo(MemoryStream video) {
            this.videoControl.SetVideoSource(video);
        }

		private void Page1_MouseLeave(object sender, MouseEventArgs e) {
			this.mouseDown = false;
		}

        /// <summary>
        /// Releasing the button anywhere on the page ends a drag, even though a drag can only start
        /// on the image.
        /// </summary>
        private void Page1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			this.mouseDown = false;
            this.program.updateHighlightAndCursor(e, this.mouseDown);
        }
		
		/// <summary>
		/// The pointer and image offsets are recorded at press time, so each move can keep the same
		/// grip point under the pointer.
		/// </summary>
		private void program_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            this.mouseDown = true;

            this.programOffsetX = this.program.getOffsetX(e);
            this.programOffsetY = this.program.getOffsetY(e);
            this.imageOffsetX = this.program.getImageOffsetX();
            this.imageOffsetY = this.program.getImageOffsetY();

            this.program.updateHighlightAndCursor(e, this.mouseDown);
		}

        private void Page1_MouseMove(object sender, MouseEventArgs e) {
            double offsetX = this.program.getOffsetX(e);
            double offsetY = this.program.getOffsetY(e);

			if (this.mouseDown) {
                // The new image offset equals the pointer position minus the grip distance
                // captured at press time. For example, a press at pointer 100 with image offset 40
                // gives a grip of 60, and moving to 130 places the image at 70.
                this.startPosX = offsetX - (this.programOffsetX - this.imageOffsetX);
                this.startPosY = offsetY - (this.programOffsetY - this.imageOffsetY);
                this.program.setOffsetXY(offsetX - (this.programOffsetX - this.imageOffsetX), offsetY - (this.programOffsetY - this.imageOffsetY));
			}
            
            this.program.updateHighlightAndCursor(e, this.mouseDown);
		}

		public void getStartPosition(out double x, out double y) {
			x = this.program.getImageOffsetX();
			y = this.program.getImageOffsetY();
		}

		/// <summary>
		/// curItem.startTime and curItem.stopTime must each hold at least one element, because
		/// ElementAt(0) throws on an empty sequence. When either first value is negative, the video
		/// stays paused at its current position, yet the state still becomes ItemPlaying.
		/// </summary>
		void program_itemClicked(object sender, ProgramControl.HighlightTree item) {
            this.curItem = item;
            this.program.ClearValues();
            // Pausing before the seek stops the previous clip from advancing while the position
            // jumps.
            this.videoControl.Pause();
            if (this.curItem.startTime.ElementAt(0) >= 0 && this.curItem.stopTime.ElementAt(0) >= 0) {
                this.videoControl.Position = TimeSpan.FromSeconds(this.curItem.startTime.ElementAt(0));
                this.videoControl.Play();
            }
            this.state = State.ItemPlaying;
		}

        void timer_Tick(object sender, EventArgs e) {
            // The stop-time check runs only every 50 ms, so playback can overrun the stop time by
            // about one tick. For example, with a stop time of 20 s, the pause may land near 20.05
            // s.
            if (this.state == State.ItemPlaying) {
				if (this.curItem.Children.Count >= 0) {
					// A true result means the program matched a highlight to the current time, so
					// the page goes Idle and stops polling for this item.
					if (!this.program.HighlightItemFromTime(this.videoControl.Position, this.curItem)) {
						if (this.videoControl.Position.TotalSeconds > this.curItem.stopTime.ElementAt(0)) {
							this.videoControl.Pause();
							this.program.doHighlighting = true;
						}
					}
					else {
						this.state = State.Idle;
					}
				}
				else {
					if (this.videoControl.Position.TotalSeconds > this.curItem.stopTime.ElementAt(0)) {
						this.videoControl.Pause();
					}
				}
			}
			else if (this.state == State.VideoPlaying) {
				// Passing null lets the program match against all items. Once nothing matches,
				// pointer highlighting is restored.
				if (!this.program.HighlightItemFromTime(this.videoControl.Position, null)) {
					this.program.doHighlighting = true;
					this.state = State.Idle;
				}
			}
        }
	}
}
