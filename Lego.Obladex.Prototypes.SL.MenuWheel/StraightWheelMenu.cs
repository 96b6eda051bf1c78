/*
 * Lays out menu item children in one column, in one of two modes chosen by whether Sizes is set.
 * In the wheel mode, placeItems gives each child an attached angle from its index, Spacing, Offset
 * and the WheelAngle rotation. doArrange then projects that angle onto a vertical line with sine,
 * scales each item for perspective and hides items past ±1.6 radians. In the curve mode, the
 * fractional WheelIndex picks a focus child, and comma-separated control points in Sizes, Spaces
 * and Fadings feed Bezier curves that set each item's scale, gap and opacity from its distance to
 * the focus. Each arrange pass with children reruns placeItems and then doArrange, so property
 * changes take effect through InvalidateArrange.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media;
using System.Globalization;
using System.Windows.Media.Effects;

namespace Lego.Obladex.Prototypes.SL.MenuWheel
{
	public class StraightWheelMenu : Panel
	{
		/// <summary>
		/// Per-child result of the curve layout: the scale read from the size curve and the signed
		/// distance from the focus position, negative above it and positive below.
		/// </summary>
		struct RenderItem
		{
		    public MenuItem	item;
		    public double	scale;
		    public double	pointer;

			};
		
		/// <summary>
		/// Single-value Bezier curve: control points are appended in order and Eval blends them by
		/// repeated linear interpolation, so the curve starts at the first point and ends at the
		/// last but generally does not pass through the points between.
		/// </summary>
		private class Bezier
		{
			List<double> points = new List<double>();

			public Bezier()
			{}

			public void AddPoint(double p)
			{
 				points.Add(p);
			}

			/// <summary>
			/// A t of exactly 0, or any t of 1 or more, returns an end point directly, and an empty
			/// curve yields 0; callers pass an absolute distance multiplied by a scale factor.
			/// </summary>
			public double Eval(double t)
			{
				if (points.Count == 0) return 0;
				if (t==0) return points[0];
				if (t >= 1) return points[points.Count - 1];
				return LerpSpline(points, t);
			}

			/// <summary>
			/// Each call replaces n points by the n−1 interpolations of neighbouring pairs and
			/// recurses until one point is left. Example with points 1, 0.5, 0.2 at t = 0.5: the
			/// first step gives 0.75 and 0.35, the next gives 0.55, which is returned.
			/// </summary>
			static double LerpSpline(List<double> inPoints, double t)
			{
				// Holds one element fewer than the input; its slots are overwritten below, so only
				// its length matters.
				List<double> points = inPoints.GetRange (0, inPoints.Count - 1);
				if (inPoints.Count == 1) return inPoints [0];
				for (int i = 0; i < inPoints.Count - 1; i++) {
					double first = inPoints[i];
					double second = inPoints[i+1];
					points[i] = LerpPoint(first, second, t);
				}
				return LerpSpline(points, t);
			}

			static double LerpPoint(double fromPoint, double toPoint, double t )
			{
				double its = 1-t;
				return fromPoint * its + toPoint * t;
			}
		}
		
		public StraightWheelMenu()
		{}

        /// <summary>
        /// Fractional focus position for the curve layout: its floor picks the child placed at the
        /// centre and the fraction shifts the whole stack; kept in step with WheelIndex.
        /// </summary>
        double CurIndex = 2;
        /// <summary>
        /// Rotation in radians that placeItems adds to every child's angle; mirrors WheelAngle.
        /// </summary>
        protected double	CurAngle;

        public static readonly DependencyProperty WheelAngleProperty = DependencyProperty.Register("WheelAngle",
                                                                typeof(double),
                                                                typeof(StraightWheelMenu),
                                                                new PropertyMetadata(0.0, OnWheelAngleChanged));
        public static readonly DependencyProperty WheelIndexProperty = DependencyProperty.Register("WheelIndex",
                                                                typeof(double),
                                                                typeof(StraightWheelMenu),
                                                                new PropertyMetadata(0.0, OnWheelIndexChanged));
        public static readonly DependencyProperty SpacingProperty   = DependencyProperty.Register("Spacing",
                                                                typeof (double),
                                                                typeof(StraightWheelMenu),
                                                                new PropertyMetadata (10.0, OnSpacingChanged ) );
        public static readonly DependencyProperty OffsetProperty   = DependencyProperty.Register("Offset",
                                                                typeof (double),
                                                                typeof(StraightWheelMenu),
                                                                new PropertyMetadata (-1.5, OnOffsetChanged ) );
	
		/// <summary>
		/// Attached per child: the current angle in radians, written by placeItems and read by
		/// doArrange, GetHiddenTop and GetHiddenBot.
		/// </summary>
		public static readonly DependencyProperty AngleProperty		= DependencyProperty.RegisterAttached("Angle", typeof(double), typeof(StraightWheelMenu), null);
		public static readonly DependencyProperty OrgAngleProperty	= DependencyProperty.RegisterAttached("OrgAngle", typeof(double), typeof(StraightWheelMenu), null);



	    /// <summary>
	    /// Largest width or height among the children, found on the first measure pass that yields
	    /// a nonzero value and then cached; used to centre the layout origin.
	    /// </summary>
	    protected double        itemSize;
	    /// <summary>
	    /// Mirrors Spacing: the number of angular steps in a full turn, so neighbouring children
	    /// sit 2π/AngleSpacing radians apart, about 0.628 rad for 10.
	    /// </summary>
	    protected double        AngleSpacing = 10.0;
        /// <summary>
        /// Mirrors Offset: a start angle in radians added to every child.
        /// </summary>
        protected double        AngleOffset = -1.5;

        public event MouseButtonEventHandler ItemClick;

        /// <summary>
        /// Supplies the available width handed to each item in the wheel layout; it must be set
        /// through SetColumn before that layout runs.
        /// </summary>
        ColumnDefinition    column;

	    /// <summary>
	    /// Replaces all children with the given panels and resets the rotation. Each panel gets a
	    /// fresh ScaleTransform centred on itself, which both layouts cast and rescale, plus the
	    /// mouse handlers; passing the same panel in a later call subscribes its handlers again.
	    /// </summary>
	    public void         	setItems(List<Panel> entries)
	    {
		    Children.Clear();
		    // The setter resets CurAngle even when the property already held 0 and no change
		    // callback fires.
		    WheelAngle = 0;

		    foreach (Panel entry in entries)
		    {
				entry.RenderTransform = new ScaleTransform();
				entry.RenderTransformOrigin = new Point(0.5,0.5);
				entry.MouseLeftButtonDown += new MouseButtonEventHandler(item_MouseLeftButtonDown);
				entry.MouseEnter += new MouseEventHandler( item_MouseEnter);
				entry.MouseLeave += new MouseEventHandler( item_MouseLeave);

			    Children.Add(entry);
		    }

		    InvalidateArrange();
	    }

		/// <summary>
		/// Undoes item_MouseEnter: caption items go back to Normal and the cursor back to an arrow.
		/// </summary>
		void item_MouseLeave(object sender, MouseEventArgs e)
		{
			MenuItem me = sender as MenuItem;
			 if( me is CaptionItem ) me.CurState = MenuItem.State.Normal;
			
			me.Cursor =  Cursors.Arrow;
		}

		/// <summary>
		/// Only CaptionItem children switch to the Highlight state, but every hovered item shows
		/// the hand cursor.
		/// </summary>
		void item_MouseEnter(object sender, MouseEventArgs e)
		{
			MenuItem me = sender as MenuItem;
			 if( me is CaptionItem ) me.CurState = MenuItem.State.Highlight;
			me.Cursor = Cursors.Hand;
		}

        /// <summary>
        /// Pass on the item clicked event to our invoker.
        /// </summary>
		void item_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (ItemClick != null)
				ItemClick(sender, e);
		}


        /// <summary>
		/// Place the items around the circle. The original angle of an item is only
		/// stored when no wheel angle offset is applied.
		/// </summary>
        protected void placeItems(double wheelAngleOffset)
        {
            for (int i = 0; i < Children.Count; i++)
            {
				// Example with AngleSpacing 10, AngleOffset −1.5 and no rotation: child 3 gets 3 ×
				// 0.628 − 1.5 ≈ 0.385 rad, near the centre, while child 0 gets −1.5, just inside
				// the −1.6 hiding limit.
				double angle = i * Math.PI * 2 / AngleSpacing + AngleOffset + wheelAngleOffset;
                Children[i].SetValue(AngleProperty, angle);

                if (wheelAngleOffset == 0)
                    Children[i].SetValue(OrgAngleProperty, angle);
            }

            InvalidateArrange();
        }

		/// <summary>
		/// Rotation of the wheel in radians; its change callback re-places every child with the new
		/// value.
		/// </summary>
		public double WheelAngle
		{
			get { return (double)GetValue(WheelAngleProperty); }
			set { SetValue(WheelAngleProperty, value);
				  CurAngle = value;
			}
		}

		protected static void OnWheelAngleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
			// Changes from bindings or animations bypass the CLR setter, so the callback keeps
			// CurAngle in step before re-placing the children.
			wheelMenu.CurAngle = (double)args.NewValue;
            wheelMenu.placeItems(wheelMenu.CurAngle);
		}
        /// <summary>
        /// Fractional focus index for the curve layout.
        /// </summary>
        public double WheelIndex
        {
            get { return (double)GetValue(WheelIndexProperty); }
            set
            {
                SetValue(WheelIndexProperty, value);
                CurIndex = value;
            }
        }

        protected static void OnWheelIndexChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
            wheelMenu.CurIndex = (double)args.NewValue;
            // The angles stay the same; the call is made for its InvalidateArrange, which reruns
            // doArrange with the new CurIndex.
            wheelMenu.placeItems(wheelMenu.CurAngle);
        }

        public double Spacing
        {
            get { return (double)GetValue(SpacingProperty); }
            set { SetValue(SpacingProperty, value);
                    AngleSpacing = value;
            }
        }

		/// <summary>
		/// Only records the value; the new spacing appears at the next arrange pass, which reruns
		/// placeItems.
		/// </summary>
		protected static void OnSpacingChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
			wheelMenu.AngleSpacing = (double)args.NewValue;
		}

        public double Offset
        {
            get { return (double)GetValue(OffsetProperty); }
            set { SetValue(OffsetProperty, value);
                    AngleOffset = value;
            }
        }

		/// <summary>
		/// Like OnSpacingChanged, the new offset takes effect at the next arrange pass.
		/// </summary>
		protected static void OnOffsetChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
			wheelMenu.AngleOffset = (double)args.NewValue;
		}

		/// <summary>
		/// Re-places the children with the current rotation and lays them out on every pass,
		/// reporting Width and Height rather than finalSize as the size used.
		/// </summary>
		protected override Size ArrangeOverride(Size finalSize)
		{
            if (Children.Count == 0)
			    return new Size(Width,Height);
			

            placeItems(CurAngle);
            doArrange();
			
			return new Size(Width,Height);
		}

		protected override Size MeasureOverride(Size availableSize)
		{
			// Find item size by measuring every item, and choosing the largest size
			if (itemSize == 0)
			{
				// Starts at 0 here; with no children it stays 0, so the search runs again on the
				// next measure.
				double largestDimension = itemSize;
				foreach (UIElement item in Children)
				{
					item.Measure(availableSize);
					largestDimension = Math.Max(item.DesiredSize.Width, largestDimension);
					largestDimension = Math.Max(item.DesiredSize.Height, largestDimension);
				}
				itemSize = largestDimension;
            }

            // Before the first render, a panel with no explicit Width or Height adopts the
            // available size as fixed Width and Height, which the curve layout uses for its
            // origin.
            if (ActualHeight == 0 && ActualWidth == 0)
            {
                if (Double.IsNaN(Width) || Double.IsNaN(Height))
                {
                    this.Height = availableSize.Height;
                    this.Width = availableSize.Width;
                    return availableSize;
                }
            }

			return base.MeasureOverride(availableSize);
		}

        /// <summary>
        /// Perspective strength for the wheel layout: larger values enlarge items near angle 0
        /// relative to those near the edges.
        /// </summary>
        public double ScalePerspective
        {
            get
            {
                return (double)GetValue(ScalePerspectiveProperty);
            }
            set {SetValue(ScalePerspectiveProperty, value); }
        }

        protected static void OnScalePerspectiveChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
            if (wheelMenu != null)
                wheelMenu.InvalidateArrange();
         }


        public static readonly DependencyProperty ScalePerspectiveProperty = DependencyProperty.Register("ScalePerspective",
                                                            typeof(double),
                                                            typeof(StraightWheelMenu),
                                                            new PropertyMetadata( OnScalePerspectiveChanged));

        /// <summary>
        /// Multiplies each item's distance from the focus before it is looked up on the size curve,
        /// so larger values move items along the curve faster.
        /// </summary>
        public double SizeScaleFactor
        {
            get
            {
                return (double)GetValue(SizeScaleFactorProperty);
            }
            set { SetValue(SizeScaleFactorProperty, value); }
        }

        /// <summary>
        /// Same role as SizeScaleFactor, for the gap curve.
        /// </summary>
        public double SpacingScaleFactor
        {
            get
            {
                return (double)GetValue(SpacingScaleFactorProperty);
            }
            set { SetValue(SpacingScaleFactorProperty, value); }
        }

        /// <summary>
        /// Same role as SizeScaleFactor, for the opacity curve.
        /// </summary>
        public double FadingScaleFactor
        {
            get
            {
                return (double)GetValue(FadingScaleFactorProperty);
            }
            set { SetValue(FadingScaleFactorProperty, value); }
        }

        /// <summary>
        /// The three scale factors only trigger a new arrange pass, since doArrange reads them
        /// again each time.
        /// </summary>
        protected static void OnScaleFactorChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
            if (wheelMenu != null)
                wheelMenu.InvalidateArrange();
         }


        public static readonly DependencyProperty SizeScaleFactorProperty = DependencyProperty.Register("SizeScaleFactor",
                                                            typeof(double),
                                                            typeof(StraightWheelMenu),
                                                            new PropertyMetadata(OnScaleFactorChanged));

        public static readonly DependencyProperty SpacingScaleFactorProperty = DependencyProperty.Register("SpacingScaleFactor",
                                                            typeof(double),
                                                            typeof(StraightWheelMenu),
                                                            new PropertyMetadata(OnScaleFactorChanged));

        public static readonly DependencyProperty FadingScaleFactorProperty = DependencyProperty.Register("FadingScaleFactor",
                                                            typeof(double),
                                                            typeof(StraightWheelMenu),
                                                            new PropertyMetadata(OnScaleFactorChanged));

        /// <summary>
        /// Comma-separated control points for the size curve, parsed with the invariant culture. A
        /// non-null value selects the curve layout, and Spaces and Fadings must then be set as
        /// well.
        /// </summary>
        public string Sizes
        {
            get
            {
                return (string)GetValue(SizesProperty);
            }
            set { SetValue(SizesProperty, value); }
        }

        protected static void OnSizesChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
            if (wheelMenu != null)
                wheelMenu.InvalidateArrange();
         }


        public static readonly DependencyProperty SizesProperty =
            DependencyProperty.Register("Sizes",
                                        typeof(string),
                                        typeof(StraightWheelMenu),
                                        new PropertyMetadata(OnSizesChanged));



        /// <summary>
        /// Control points for the gap curve; each value read from it is multiplied by the focus
        /// child's HitHeight.
        /// </summary>
        public string Spaces
        {
            get
            {
                return (string)GetValue(SpacesProperty);
            }
            set { SetValue(SpacesProperty, value); }
        }

        protected static void OnSpacesChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
            if (wheelMenu != null)
                wheelMenu.InvalidateArrange();
         }


        public static readonly DependencyProperty SpacesProperty =
            DependencyProperty.Register("Spaces",
                                        typeof(string),
                                        typeof(StraightWheelMenu),
                                        new PropertyMetadata(OnSpacesChanged));


        /// <summary>
        /// Control points for the opacity curve; the same value also sets the blur radius.
        /// </summary>
        public string Fadings
        {
            get
            {
                return (string)GetValue(FadingsProperty);
            }
            set { SetValue(FadingsProperty, value); }
        }

        protected static void OnFadingsChanged
            (DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            StraightWheelMenu wheelMenu = obj as StraightWheelMenu;
            if (wheelMenu != null)
                wheelMenu.InvalidateArrange();
         }


        public static readonly DependencyProperty FadingsProperty =
            DependencyProperty.Register("Fadings",
                                        typeof(string),
                                        typeof(StraightWheelMenu),
                                        new PropertyMetadata(OnFadingsChanged));

		/// <summary>
		/// Counts children whose angle is below −1.6 rad, which the wheel layout places above the
		/// centre and hides; every child must be a MenuItem, or the cast throws.
		/// </summary>
		public int GetHiddenTop()
		{
			int ret = 0;

			for (int i = 0; i < Children.Count; i++)
			{
				MenuItem item = (MenuItem) Children[i];

				double angle = (double)item.GetValue(AngleProperty);
                if (angle < -1.6)
                    ret++;
            }

            return ret;
        }

		/// <summary>
		/// Counterpart of GetHiddenTop for angles above 1.6 rad, below the centre.
		/// </summary>
		public int GetHiddenBot()
		{
			int ret = 0;

			for (int i = 0; i < Children.Count; i++)
			{
				MenuItem item = (MenuItem) Children[i];

				double angle = (double)item.GetValue(AngleProperty);
                if (angle > 1.6)
                    ret++;
            }

            return ret;
        }

        /// <summary>
        /// Finds the item's position among the children by reference; returns 0 both for the first
        /// child and for an item that is not found.
        /// </summary>
        public int getIndex (MenuItem item)
        {
            int index = 0;

            foreach (MenuItem mi in Children)
            {
                if (mi == item)
                    return index;

                index++;
            }

            return 0;
        }

        public void SetColumn (ColumnDefinition _column)
        {
            column = _column;
        }

		/// <summary>
		/// Uses the curve layout when Sizes is set, and otherwise the wheel layout driven by each
		/// child's Angle.
		/// </summary>
		private void	doArrange()
		{
            double sizeScaleFactor = SizeScaleFactor;
            double spacingScaleFactor = SpacingScaleFactor;
            double fadingScaleFactor = FadingScaleFactor;

            string sizes = Sizes;

            if (sizes != null)
            {
                string[] sizeValues;

                sizeValues = sizes.Split(new char[] { ',' });

                double index = CurIndex;

                Bezier sizeCurve = new Bezier();
                foreach (string s in sizeValues)
                {
                    sizeCurve.AddPoint(Convert.ToDouble(s, CultureInfo.InvariantCulture));
                }

                sizeValues = Spaces.Split(new char[] { ',' });
                Bezier spacingCurve = new Bezier();
                foreach (string s in sizeValues)
                {
                    spacingCurve.AddPoint(Convert.ToDouble(s, CultureInfo.InvariantCulture));
                }

                sizeValues = Fadings.Split(new char[] { ',' });
                Bezier fadingCurve = new Bezier();
                foreach (string s in sizeValues)
                {
                    fadingCurve.AddPoint(Convert.ToDouble(s, CultureInfo.InvariantCulture));
                }

                // Copies the rendered size into Width and Height once, so later passes use fixed
                // values.
                if (Double.IsNaN(Width) || Double.IsNaN(Height))
                {
                    this.Height = this.ActualHeight;
                    this.Width = this.ActualWidth;
                }

                // Top-left point at which an item of itemSize would be centred; items are then
                // centred on Origin.X and stacked from Origin.Y.
                Point Origin = new Point((Width - itemSize) / 2, (Height - itemSize) / 2);

                // Example: an index of 2.4 gives focus child 2 and a pointer of 2 − 2.4 = −0.4, so
                // the items above get −0.4, −1.4, −2.4 and the items below get 0.6, 1.6 and so on.
                int mi = (int)Math.Floor(index);
                MenuItem mic;

                // When the lookup or the cast fails, for example with an index below 0 or at or
                // past the child count, nothing is arranged in this pass.
                try
                {
                    mic = (MenuItem)Children[mi];
                }
                catch (Exception)
                {
                    return;
                }

                double pointer = mi - index;

                // Build a list with all our items
                List<RenderItem> ril = new List<RenderItem>();

                // First go up:
                for (int i = mi; i >= 0; i--)
                {
                    MenuItem item = (MenuItem)Children[i];

                    // The scale depends only on distance, so items equally far above and below the
                    // focus get the same size.
                    double scale = sizeCurve.Eval(Math.Abs(pointer) * sizeScaleFactor);

                    RenderItem ri;

                    ri.item = item;
                    ri.scale = scale;
                    ri.pointer = pointer;

                    ril.Add(ri);

                    pointer--;
                }

                // Restore pointer
                pointer = mi - index + 1;

                // Now go down
                for (int i = mi + 1; i < Children.Count; i++)
                {
                    MenuItem item = (MenuItem)Children[i];
                    double scale = sizeCurve.Eval(Math.Abs(pointer) * sizeScaleFactor);

                    RenderItem ri;

                    ri.item = item;
                    ri.scale = scale;
                    ri.pointer = pointer;

                    ril.Add(ri);

                    pointer++;
                }

                // Now render all items
                double? y_top = null;
                // The first list entry is the focus child, which sets both edges before any item
                // below is reached, so y_bot.Value always has a value there.
                double? y_bot = null;

                foreach (RenderItem ri in ril)
                {
                    ScaleTransform st = ri.item.RenderTransform as ScaleTransform;

                    st.ScaleX = st.ScaleY = ri.scale;

                    // The gap before each item comes from the spacing curve at that item's own
                    // distance but is scaled by the focus child's height, not the item's own.
                    double spacingFact = spacingCurve.Eval(Math.Abs(ri.pointer) * spacingScaleFactor) * mic.HitHeight;

                    // Example for a focus child with pointer −0.4, HitHeight 50, scale 1 and
                    // Origin.Y 200: y = 200 − 25 − 20 = 155, so the stack moves up by 40% of one
                    // item.
                    double y = 0;

                    if (ri.pointer <= 0)
                    {
                        // Items above middle are done inverse: from middle stacked upwards
                        if (y_top != null)
                            y = (double)y_top - (ri.scale * ri.item.HitHeight) - spacingFact;
                        else
                            // First item, just initialize
                            y = Origin.Y - (ri.item.HitHeight * ri.scale) / 2 + ri.pointer * mic.HitHeight;
                    }
                    else
                    {
                        // Do items below
                        y = y_bot.Value + spacingFact;
                    }

                    // Nearer items draw on top: a pointer of −0.4 gives 960 and 1.6 gives 840,
                    // with the int cast truncating.
                    ri.item.SetValue(Canvas.ZIndexProperty, (int)(1000 - 100 * Math.Abs(ri.pointer)));
                    // Zero-size rectangle used only to position the item, centred horizontally on
                    // Origin.X by its scaled HitWidth.
                    Rect r = new Rect(Origin.X - ri.item.HitWidth * ri.scale / 2, y, 0, 0);

                    double fadeFact = fadingCurve.Eval(Math.Abs(ri.pointer) * fadingScaleFactor);

                    ri.item.Opacity = fadeFact;

                    BlurEffect be = new BlurEffect();
                    // Blur grows as opacity falls: a fade of 1 gives radius 0 and 0.5 gives 8; a
                    // new effect is created on every pass.
                    be.SetValue(BlurEffect.RadiusProperty, (1 - fadeFact) * 16);
                    ri.item.Effect = be;

                    ri.item.Arrange(r);

                    // y_top tracks the top edge of the last item placed above and y_bot the bottom
                    // edge of the last item placed below; the focus child sets both.
                    if (y_top == null)
                        y_top = y;
                    else if (ri.pointer < 0)
                        y_top = y;

                    if (y_bot == null)
                        y_bot = y + ri.item.HitHeight * ri.scale;
                    else if (ri.pointer > 0)
                        y_bot = y + ri.item.HitHeight * ri.scale;
                }
            }
            else
            {
				// Wheel layout: each child sits on a vertical line through the centre, at the sine
				// of its angle times the radius.
				Point Origin = new Point((ActualWidth - itemSize) / 2, (ActualHeight - itemSize) / 2);
				// Radius equals Origin.Y, so y runs from 0 at −π/2 to ActualHeight − itemSize at
				// π/2.
				double radius = Origin.Y;
                double sf = ScalePerspective;

				for(int i = 0; i < Children.Count; i++)
				{
					MenuItem item = (MenuItem) Children[i];

					// SetColumn must have been called already, or column is null here.
					item.SetAvailableWidth(column.ActualWidth);

					double angle = (double) item.GetValue(AngleProperty);

					double x = Origin.X;
					double y = Math.Sin(angle) * radius + Origin.Y;

					Point pos = new Point(x,y);

					ScaleTransform st = item.RenderTransform as ScaleTransform;
					// A child without a ScaleTransform is not arranged, but still gets its opacity
					// and hit testing set below.
					if (st!=null) {
                        // Perspective scale is 1/(1 − sf) at angle 0 and about 1/0.99 at ±π/2; for
                        // example, with sf 0.5 it is 2 at the centre and about 1.01 at the edges.
                        double sfact = 1 / ((sf - 0.01) * Math.Abs(Math.Sin(angle)) + (1 - sf));
                        
						st.ScaleX = st.ScaleY = sfact;

                        // Front items, with cosine near 1, get a z-index near 100; items near ±π/2
                        // get one near 0.
                        int zindex = (int) (Math.Cos(angle) * 100);
						item.SetValue(Canvas.ZIndexProperty, zindex);

                        // Offset by half the scaled size so the item is centred on pos.
                        Rect r = new Rect(
                                pos.X - item.HitWidth * sfact / 2,
                                pos.Y - item.HitHeight * sfact / 2,
                                0, 0);

                        item.Arrange(r);
                    }

                    // Same limits as GetHiddenTop and GetHiddenBot: items beyond them are
                    // invisible and ignore the mouse.
                    if (angle < -1.6 || angle > 1.6)
                    {
                        item.Opacity = 0;
                        item.IsHitTestVisible = false;
                    }
                    else
                    {
                        item.Opacity = 1;
                        item.IsHitTestVisible = true;
                    }
                }
            }

		}
	}
}
