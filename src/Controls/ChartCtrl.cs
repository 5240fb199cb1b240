/*
 * Draws line charts of X/Y data in a WinForms control by mapping a model-space window, given as a
 * center point plus a width and height in data units, onto the control's pixels. The center and
 * size setters reject NaN and infinity and call ScaleChanged, which marks the pixel scale stale
 * and drops every series' cached visible segments. UpdateScale recomputes scale and tick spacing
 * only when needed, and OnPaint rebuilds the segments on demand. Painting moves the origin to the
 * client center, so ModelToGdi yields offsets from that center with Y flipped. None of the
 * property setters repaint, so callers must invalidate after changing the view or the data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Drawing2D = System.Drawing.Drawing2D;

namespace alvinor.Controls
{
    public class ChartCtrl : UserControl
    {
        public ChartCtrl()
        {
            InitializeComponent();
            // Double buffering stops flicker, since every paint clears and redraws the whole
            // chart.
            DoubleBuffered = true;
            // needRescale starts false, so without this call the first UpdateScale would return
            // early and leave scaleX and scaleY at zero, collapsing every point onto the center.
            ScaleChanged();
        }

        /// <summary>
        /// Location is the top-left corner in model units, so its Y is MaxY and the rectangle
        /// extends downward by Height. For X=-10, Y=10, Width=20, Height=20 the setter gives center
        /// (0,0). The center is assigned before the sizes, and each assignment runs ScaleChanged.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RectangleD ChartArea
        {
            get { return new RectangleD(MinX, MaxY, SizeX, SizeY); }
            set
            {
                CenterX = value.X + value.Width / 2;
                CenterY = value.Y - value.Height / 2;
                SizeX = value.Width;
                SizeY = value.Height;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PointD CenterPoint
        {
            get { return new PointD(centerX, centerY); }
            set
            {
                // Both coordinates are checked before either is assigned, so a NaN in Y leaves X
                // unchanged as well.
                CheckGraphable(value);
                CenterX = value.X;
                CenterY = value.Y;
            }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public SizeD DisplaySize
        {
            get { return new SizeD(sizeX, sizeY); }
            set
            {
                // Width and height are checked first, but SizeX still throws on a zero or negative
                // width, and in that case SizeY is not assigned.
                CheckGraphable(value);
                SizeX = value.Width;
                SizeY = value.Height;
            }
        }

        [DefaultValue(0f)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double CenterX
        {
            get { return centerX; }
            set
            {
                CheckGraphable(value);
                centerX = value;
                ScaleChanged();
            }
        }

        [DefaultValue(20f)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double SizeX
        {
            get { return sizeX; }
            set
            {
                CheckGraphable(value);
                // Zero and negative sizes throw, while positive sizes below MinSizeX are raised to
                // it. This keeps ScaleX finite and gives PowerOf10AtOrAbove a positive input.
                if (value <= 0)
                    throw new ArgumentException("X size must be greater than zero");
                value = Math.Max(value, MinSizeX);
                sizeX = value;
                ScaleChanged();
            }
        }



        /// <summary>
        /// Visible left edge: a center of 0 and a width of 20 give -10.
        /// </summary>
        public double MinX
        {
            get { return centerX - sizeX / 2; }
        }

        public double MaxX
        {
            get { return centerX + sizeX / 2; }
        }

        /// <summary>
        /// Reading a tick size or a scale first brings it up to date, because both are recomputed
        /// only after a view change has marked them stale.
        /// </summary>
        public double TickSizeX
        {
            get { UpdateScale(); return tickSizeX; }
        }

        /// <summary>
        /// Pixels per model unit along X: a 400-pixel-wide control showing 20 units gives 20.
        /// </summary>
        public double ScaleX
        {
            get { UpdateScale(); return scaleX; }
        }



        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [DefaultValue(0f)]
        public double CenterY
        {
            get { return centerY; }
            set
            {
                CheckGraphable(value);
                centerY = value;
                ScaleChanged();
            }
        }
        [DefaultValue(20f)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public double SizeY
        {
            get { return sizeY; }
            set
            {
                CheckGraphable(value);
                if (value <= 0)
                    throw new ArgumentException("Y size must be greater than zero");
                value = Math.Max(value, MinSizeY);
                sizeY = value;
                ScaleChanged();
            }
        }

        public double MinY
        {
            get { return centerY - sizeY / 2; }
        }

        /// <summary>
        /// MaxY is the top edge because model Y grows upward.
        /// </summary>
        public double MaxY
        {
            get { return centerY + sizeY / 2; }
        }

        public double TickSizeY
        {
            get { UpdateScale(); return tickSizeY; }
        }

        public double ScaleY
        {
            get { UpdateScale(); return scaleY; }
        }

        /// <summary>
        /// OnPaint outlines this rectangle whenever it is not empty. It is stored in model units,
        /// with Y as its top edge.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public RectangleD DragRect
        {
            get { return dragRect; }
            set { dragRect = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color DragColor
        {
            get { return dragColor; }
            set { dragColor = value; }
        }

        /// <summary>
        /// Model-space point through which the crosshair lines are drawn when ShowCursorLines is
        /// true. Its X also places each series' CursorValue dot.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public PointD CursorPos
        {
            get { return cursorPos; }
            set { cursorPos = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ShowCursorLines
        {
            get { return showCursorLines; }
            set { showCursorLines = value; }
        }

        /// <summary>
        /// The collection is created once and can only be read here. Series are added and removed
        /// through the collection's own methods.
        /// </summary>
        public LineSeriesCollection Series
        {
            get { return series; }
        }

        #region Markers
        /// <summary>
        /// Holds a position that cannot change after construction and a title that can.
        /// positionAccuracy is passed only to Utils.FormatValue when the label is built.
        /// </summary>
        public class Marker
        {
            PointD pos;
            int positionAccuracy;
            string title;

            public Marker(PointD pos, int positionAccuracy, string title)
            {
                this.pos = pos;
                this.title = title;
                this.positionAccuracy = positionAccuracy;
            }

            public PointD Position
            {
                get { return pos; }
            }

            public string Title
            {
                get { return title; }
                set { title = value; }
            }

            public string LabelText
            {
                // Produces "title: x, y", the text DrawMarkers places in a box above and to the
                // right of the point.
                get { return string.Format("{0}: {1}, {2}", title, Utils.FormatValue(pos.X, positionAccuracy), Utils.FormatValue(pos.Y, positionAccuracy)); }
            }
        }

        /// <summary>
        /// Markers are appended and drawn in list order, so later ones paint over earlier ones.
        /// Nothing is repainted until the control is invalidated.
        /// </summary>
        public void AddMarker(PointD pos, int positionAccuracy, string title)
        {
            markers.Add(new Marker(pos, positionAccuracy, title));
        }

        /// <summary>
        /// Returns the live list, so callers can clear it or remove markers from it directly.
        /// </summary>
        public List<Marker> Markers
        {
            get { return markers; }
        }

        List<Marker> markers = new List<Marker>();
        #endregion
        #region Legend
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Color MarkerColor
        {
            get { return markerColor; }
            set { markerColor = value; }
        }

        public bool ShowLegends
        {
            get { return showLegends; }
            set { showLegends = value; }
        }

        #endregion
        
        /// <summary>
        /// Maps a client pixel to model units by its fraction across the client area. In a 400x300
        /// client showing X from -10 to 10 and Y from -10 to 10, pixel (100,75) gives fractions
        /// 0.25 and 0.25 and model point (-5,5). A zero client width or height divides by zero in
        /// double arithmetic and gives infinity or NaN, not an exception.
        /// </summary>
        public PointD ModelCoordsFromGdiPos(Point pt)
        {
            double fx = (double)pt.X / ClientSize.Width;
            double fy = (double)pt.Y / ClientSize.Height;

            double mx = MinX + SizeX * fx;
            double my = MaxY - SizeY * fy;
            return new PointD(mx, my);
        }

        /// <summary>
        /// Renders the control at its full size, and the caller owns the returned bitmap and must
        /// dispose it.
        /// </summary>
        public Bitmap CaptureBitmap()
        {
            Bitmap bmp = new Bitmap(Width, Height);
            DrawToBitmap(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
            return bmp;
        }

        /// <summary>
        /// Rejects NaN and both infinities. It is used both to validate view settings and to break
        /// series lines at missing values.
        /// </summary>
        public static bool IsGraphable(double val)
        {
            if (double.IsNaN(val) || double.IsInfinity(val))
                return false;
            return true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // In case setting of e.Graphics.Clip doesn't work to prevent 
            // drawing outside the client area.
            e.Graphics.FillRectangle(Brushes.White, ClientRectangle);
            // In the designer only a placeholder border is drawn, so no scale or series code runs
            // at design time.
            if(DesignMode)
            {
                ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle, Border3DStyle.Etched);
                return;
            }
            e.Graphics.SmoothingMode = Drawing2D.SmoothingMode.AntiAlias;

            // The scale must be current before any ModelToGdi call, because the drawing helpers
            // read scaleX, scaleY and the tick sizes straight from the fields.
            UpdateScale();
            Point origin = new Point(ClientSize.Width / 2 + ClientRectangle.Left
                        , ClientSize.Height / 2 + ClientRectangle.Top);
            // ModelToGdi returns offsets from the view center, and this translation moves those
            // offsets to the client center. ResetTransform at the end undoes it.
            e.Graphics.TranslateTransform(origin.X, origin.Y);

            DrawAxes(e);

            // Series
            for (int iSeries = 0; iSeries < series.Count; iSeries++)
            {
                LineSeries ser = series[iSeries];
                SeriesData data = (SeriesData)ser.Data;
                // Runs are cached per series and cleared by ScaleChanged or SetData, so the
                // clipping pass runs once per view or data change instead of on every paint.
                if(data.VisibleExtents == null)
                {
                    data.FindVisibleExtents(this);
                }

                for(int iExtent=0; iExtent<data.VisibleExtents.Count; iExtent++)
                {
                    // Each extent is a separate run of points, so no line is drawn across the gap
                    // between two runs.
                    e.Graphics.DrawLines(ser.LinePen, data.VisibleExtents[iExtent]);
                }
            }

            // Drag rect
            if(!dragRect.IsEmpty)
            {
                double x = dragRect.X, y = dragRect.Y;
                // The drag rect is stored as top-left plus size in model units, with Bottom below
                // Y. After the Y flip the bottom has the larger pixel row, so the height is bottom
                // minus y.
                ModelToGdi(ref x, ref y);
                double right = dragRect.Right, bottom = dragRect.Bottom;
                ModelToGdi(ref right, ref bottom);
                double w = right - x, h = bottom - y;
                Pen pen = new Pen(dragColor);
                try
                {
                    e.Graphics.DrawRectangle(pen, (float)x, (float)y, (float)w, (float)h);
                }   
                finally
                {
                    pen.Dispose();
                }
            }

            // Markers, then cursor lines, then legends are drawn after the series, so each layer
            // paints over the ones before it.
            if (markers.Count > 0)
                DrawMarkers(e);

            if (showCursorLines)
                DrawCursorLines(e);

            if (showLegends)
                DrawLegends(e);

            // The border is drawn in plain client coordinates, so the translation is removed
            // first.
            e.Graphics.ResetTransform();
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.Gray, ButtonBorderStyle.Inset);
        }

        /// <summary>
        /// Draws both axes through model zero, then tick marks and labels along each axis. When
        /// zero lies outside the view, the axis lines fall outside the client area and the ticks
        /// move to the nearest edge. It reads tickSizeX and tickSizeY directly, so it relies on
        /// OnPaint having called UpdateScale.
        /// </summary>
        private void DrawAxes(PaintEventArgs e)
        {
            PointD[] points = new PointD[4];

            points[0] = new PointD(0, MaxY);
            points[1] = new PointD(0, MinY);
            points[2] = new PointD(MaxX, 0);
            points[3] = new PointD(MinX, 0);
            ModelToGdi(points);
            e.Graphics.DrawLine(Pens.Gray, (PointF)points[0], (PointF)points[1]);
            e.Graphics.DrawLine(Pens.Gray, (PointF)points[2], (PointF)points[3]);

            float tickOffsetForLabels = 8;
            StringFormat labelFormat = new StringFormat();
            labelFormat.Alignment = StringAlignment.Center;
            // When the X axis lies in the bottom quarter of the view or below it, labels go above
            // the ticks through Far alignment and a negative offset. For example, MinY=-3 with a
            // height of 20 is above -5, so the labels flip.
            if (MinY > -(sizeY / 4))
            {
                labelFormat.LineAlignment = StringAlignment.Far;
                tickOffsetForLabels = -tickOffsetForLabels;
            }

            double labelsY = 0;
            // Ticks stay on the axis while zero is visible; otherwise they clamp to the nearer
            // edge. MinY=5 and MaxY=25 put them on y=5.
            if (MinY > 0)
            {
                labelsY = MinY;
            }
            else if (MaxY < 0)
            {
                labelsY = MaxY;
            }

            double stopX = MaxX;
            // The first tick is the multiple of tickSizeX nearest to MinX, which can fall just
            // left of the view. With MinX=-10, MaxX=10 and ticks of 2.5, the loop draws -10
            // through 7.5 and stops before 10.
            for (double x = RoundToIncrement(MinX, tickSizeX); x < stopX; x += tickSizeX)
            {
                PointD pt = new PointD(x, labelsY);
                ModelToGdi(ref pt);
                PointF ptf = (PointF)pt;
                // Every tick gets a mark. In the check below, x is rounded to 8 places because
                // repeatedly adding tickSizeX can leave a tiny nonzero remainder where zero should
                // be.
                e.Graphics.DrawLine(Pens.Gray, ptf.X, ptf.Y - 4, ptf.X, ptf.Y + 4);

                // Don't put a number where the X and Y axes meet
                if (Math.Round(x, 8) != 0)
                {
                    e.Graphics.DrawString(Utils.FormatValue(x), Font, Brushes.Gray, ptf.X, ptf.Y + tickOffsetForLabels, labelFormat);
                }
            }
            labelFormat.Dispose();

            tickOffsetForLabels = 8;
            StringFormat labelFormat2 = new StringFormat();
            labelFormat2.LineAlignment = StringAlignment.Center;
            // Mirrors the X labels: when the Y axis lies in the right quarter of the view or
            // beyond it, labels are right-aligned and moved to the left of the ticks.
            if (MaxX < sizeX / 4)
            {
                labelFormat2.Alignment = StringAlignment.Far;
                tickOffsetForLabels = -tickOffsetForLabels;
            }

            // Same edge clamping as labelsY, applied to the vertical tick column.
            double labelsX = 0;
            if (MinX > 0)
            {
                labelsX = MinX;
            }
            else if (MaxX < 0)
            {
                labelsX = MaxX;
            }

            double stopY = MaxY;
            // Same tick stepping as for X, starting at the multiple of tickSizeY nearest to MinY.
            for (double y = RoundToIncrement(MinY, tickSizeY); y < stopY; y += tickSizeY)
            {
                PointD pt = new PointD(labelsX, y);
                ModelToGdi(ref pt);
                PointF ptf = (PointF)pt;
                e.Graphics.DrawLine(Pens.Gray, ptf.X - 4, ptf.Y, ptf.X + 4, ptf.Y);

                // Don't put a number where the X and Y axes meet
                if (Math.Round(y, 8) != 0)
                {
                    e.Graphics.DrawString(Utils.FormatValue(y), Font, Brushes.Gray, ptf.X + tickOffsetForLabels, ptf.Y, labelFormat2);
                }
            }
            labelFormat2.Dispose();
        }

        /// <summary>
        /// Each marker gets a white dot ringed in markerColor and a label box whose bottom-left
        /// corner sits 8 pixels right of and 8 pixels above the point.
        /// </summary>
        private void DrawMarkers(PaintEventArgs e)
        {
            Pen markerPen = new Pen(markerColor);
            for (int iMarker = 0; iMarker < markers.Count; iMarker++)
            {
                Marker marker = markers[iMarker];
                PointD pt = marker.Position;
                ModelToGdi(ref pt);
                float x = (float)pt.X;
                float y = (float)pt.Y;
                e.Graphics.FillEllipse(Brushes.White, x - 2, y - 2, 4, 4);
                e.Graphics.DrawEllipse(markerPen, x - 2 - 1, y - 2 - 1, 6, 6);
                string lbl = marker.LabelText;

                SizeF size = e.Graphics.MeasureString(lbl, Font);
                // The measured text size is rounded up, then padded by 10% in height and 5 pixels
                // in width so the border does not touch the text.
                Size labelSize = new Size((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height));
                labelSize.Height = (int)(labelSize.Height * 1.1);
                labelSize.Width += 5;
                Rectangle rect = new Rectangle((int)(x + 8), (int)(y - 8), labelSize.Width, labelSize.Height);
                // Moves the box up by its own height, so its bottom edge, not its top, sits 8
                // pixels above the point.
                rect.Y -= labelSize.Height;
                e.Graphics.FillRectangle(SystemBrushes.Window, rect);
                e.Graphics.DrawRectangle(Pens.Gray, rect.X, rect.Y, rect.Width, rect.Height);

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Far;
                e.Graphics.DrawString(lbl, Font, SystemBrushes.WindowText, rect, format);
                format.Dispose();
            }
            markerPen.Dispose();
        }

        /// <summary>
        /// The crosshair spans the whole view through cursorPos. Every series with a graphable
        /// CursorValue also gets a ring at (cursorPos.X, CursorValue) and a gray box reading "=
        /// value".
        /// </summary>
        private void DrawCursorLines(PaintEventArgs e)
        {
            // Pens.DarkRed is a shared system pen, so it is not disposed here.
            Pen pen = Pens.DarkRed;

            PointF[] pt = new PointF[4];
            pt[0] = new PointF((float)cursorPos.X, (float)MinY);
            pt[1] = new PointF((float)cursorPos.X, (float)MaxY);
            // The PointF overload converts through double, so model values are narrowed to float
            // before scaling.
            ModelToGdi(pt);
            e.Graphics.DrawLine(pen, pt[0], pt[1]);

            pt[0] = new PointF((float)MinX, (float)cursorPos.Y);
            pt[1] = new PointF((float)MaxX, (float)cursorPos.Y);
            ModelToGdi(pt);
            e.Graphics.DrawLine(pen, pt[0], pt[1]);

            for (int iSeries = 0; iSeries < series.Count; iSeries++)
            {
                LineSeries ser = series[iSeries];
                // CursorValue starts at 0 in LineSeries, so a series shows a dot at y=0 until the
                // value is set. NaN or infinity hides the dot.
                if (IsGraphable(ser.CursorValue))
                {
                    PointD pt2 = new PointD(cursorPos.X, ser.CursorValue);
                    ModelToGdi(ref pt2);
                    e.Graphics.FillEllipse(Brushes.White, (float)pt2.X - 2, (float)pt2.Y - 2, 4, 4);
                    e.Graphics.DrawEllipse(Pens.Red, (float)pt2.X - 3, (float)pt2.Y - 3, 6, 6);
                    string str = "= " + Utils.FormatValue(ser.CursorValue, 5);
                    SizeF size = e.Graphics.MeasureString(str, Font);
                    // Moves the label up by half its height so the text is centered vertically on
                    // the dot.
                    pt2.Y -= size.Height / 2;
                    float offset = 6;
                    e.Graphics.FillRectangle(Brushes.LightGray, (float)pt2.X + offset, (float)pt2.Y, size.Width + 2, size.Height);
                    e.Graphics.DrawString(str, Font, SystemBrushes.WindowText, (float)pt2.X + offset, (float)pt2.Y + 1);
                }
            }
        }

        /// <summary>
        /// ChartArea.Location is (MinX, MaxY), the top-left of the view, so the legend list starts
        /// 5 pixels in from the top-left corner.
        /// </summary>
        private void DrawLegends(PaintEventArgs e)
        {
            PointD legendAnchor = ChartArea.Location;
            ModelToGdi(ref legendAnchor);
            legendAnchor.X += 5;
            legendAnchor.Y += 5;

            for (int iSeries = 0; iSeries < series.Count; iSeries++)
            {
                LineSeries ser = series[iSeries];
                SizeF size = e.Graphics.MeasureString(ser.LegendText, Font);

                float swatchSize = 8;
                // The 8-pixel swatch is centered on the height of the text line.
                e.Graphics.FillRectangle(ser.Brush, (float)(legendAnchor.X + 2), (float)(legendAnchor.Y + (size.Height / 2 - swatchSize / 2)), swatchSize, swatchSize);
                e.Graphics.DrawString(ser.LegendText, Font, SystemBrushes.WindowText, (float)(legendAnchor.X + swatchSize + 6), (float)(legendAnchor.Y));

                // Each row moves down by the rounded-up text height plus 5 pixels.
                legendAnchor.Y += Math.Ceiling(size.Height) + 5;
            }
        }

        /// <summary>
        /// Converts the points in place, one element at a time.
        /// </summary>
        private void ModelToGdi(PointF[] points)
        {
            for (int iPt = 0; iPt < points.Length; iPt++)
            {
                ModelToGdi(ref points[iPt]);
            }
        }
        private void ModelToGdi(PointD[] points)
        {
            for (int iPt = 0; iPt < points.Length; iPt++)
            {
                ModelToGdi(ref points[iPt]);
            }
        }

        private void ModelToGdi(ref PointF point)
        {
            double x = point.X;
            double y = point.Y;
            ModelToGdi(ref x, ref y);
            point.X = (float)x;
            point.Y = (float)y;
        }

        private void ModelToGdi(ref PointD point)
        {
            double x = point.X;
            double y = point.Y;
            ModelToGdi(ref x, ref y);
            point.X = x;
            point.Y = y;
        }

        /// <summary>
        /// Subtracts the center, scales to pixels and negates Y, because pixel rows grow downward.
        /// With center (0,0) and 20 pixels per unit, model (2,3) becomes (40,-60), and the paint
        /// translation to the center of a 400x300 client turns that into pixel (240,90).
        /// </summary>
        private void ModelToGdi(ref double x, ref double y)
        {
            x -= centerX;
            x *= scaleX;
            y -= centerY;
            y *= scaleY;
            y *= -1;
        }

        /// <summary>
        /// Only marks the scale stale and drops every series' cached runs; it neither recomputes
        /// anything nor repaints.
        /// </summary>
        private void ScaleChanged()
        {
            needRescale = true;

            for (int iSeries=0; iSeries < series.Count; iSeries++)
            {
                SeriesData data = (SeriesData)series[iSeries].Data;
                data.VisibleExtents = null;
            }
        }

        /// <summary>
        /// Runs only when the scale is marked stale. It divides Width and Height by the visible
        /// sizes, so a 400-pixel width showing 20 units gives scaleX=20.
        /// </summary>
        private void UpdateScale()
        {
            if (!needRescale)
                return;

            scaleX = Width / SizeX;
            scaleY = Height / SizeY;

            tickSizeX = ComputeTickInterval(sizeX);
            tickSizeY = ComputeTickInterval(sizeY);

            needRescale = false;
        }

        /// <summary>
        /// Starts at the power of ten at or above size and divides by ten until at least 6
        /// intervals fit, then coarsens to half a decade if more than 10 fit, then halves if fewer
        /// than 6 remain. For size 20: 100, then 10, then 1, giving 20 intervals; that is more than
        /// 10, so 5; 20/5=4 is fewer than 6, so 2.5. For size 8 the result is 1.
        /// </summary>
        private static double ComputeTickInterval(double size)
        {
            double interval = PowerOf10AtOrAbove(size);
            while ((size / interval) < 6)
                interval /= 10;
            if ((size / interval) > 10)
                interval = interval * 10 / 2;
            if ((size / interval) < 6)
                interval = interval / 2;
            return interval;
        }

        private static double PowerOf10AtOrAbove(double size)
        {
            // The size is always positive here because the size setters reject zero and negatives.
            // For 0.05 the logarithm is about -1.3, which rounds up to -1 and gives 0.1.
            double log = Math.Log10(size);
            // Rounds the logarithm up: 20 gives 100 and 100 gives 100.
            return Math.Pow(10, Math.Ceiling(log));
        }

        /// <summary>
        /// Returns the multiple of increment nearest to value. For -9.3 with increment 2.5, -3.72
        /// rounds to -4, giving -10. Math.Round rounds exact halves to even by default.
        /// </summary>
        private static double RoundToIncrement(double value, double increment)
        {
            double val = value / increment;
            val = Math.Round(val);
            val *= increment;
            return val;
        }

        /// <summary>
        /// The pixel scale depends on the control's size, so a resize marks it stale and forces a
        /// repaint.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            ScaleChanged();
            Invalidate();
        }

        /// <summary>
        /// Reporting the arrow keys as input keys lets KeyDown reach the control instead of the
        /// keys moving focus.
        /// </summary>
        protected override bool IsInputKey(Keys key)
        {
            switch (key)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
                default:
                    return base.IsInputKey(key);
            }
        }

        /// <summary>
        /// All three overloads throw ArgumentException for infinities as well as NaN.
        /// </summary>
        private static void CheckGraphable(PointD pt)
        {
            if (!IsGraphable(pt.X) || !IsGraphable(pt.Y))
                throw new ArgumentException("Float value cannot be NaN");
        }
        private static void CheckGraphable(SizeD sz)
        {
            if (!IsGraphable(sz.Width) || !IsGraphable(sz.Height))
                throw new ArgumentException("Float value cannot be NaN");
        }
        private static void CheckGraphable(double f)
        {
            if (!IsGraphable(f))
                throw new ArgumentException("Float value cannot be NaN");
        }

#region LineSeries
        /// <summary>
        /// Holds one series' points in model units and the pixel-space runs cached for painting.
        /// Because the class is private, LineSeries exposes it only as object and ChartCtrl casts
        /// it back.
        /// </summary>
        private class SeriesData
        {
            /// <summary>
            /// This stays null until SetData is called, and FindVisibleExtents reads its length, so
            /// a series needs data before it is painted.
            /// </summary>
            private PointD[] rawPoints;
            private List<PointF[]> extents;
            /// <summary>
            /// Pairs x[i] with y[i] for each index of x, so y must be at least as long as x or an
            /// IndexOutOfRangeException is thrown. Clearing the cache makes the next paint
            /// recompute the runs.
            /// </summary>
            public void SetData(double[] x, double[] y)
            {
                rawPoints = new PointD[x.Length];
                VisibleExtents = null;
                for (int i = 0; i < x.Length; i++)
                {
                    rawPoints[i].X = x[i];
                    rawPoints[i].Y = y[i];
                }
            }

            public List<PointF[]> VisibleExtents
            {
                get { return extents; }
                set { extents = value; }
            }

            public void FindVisibleExtents(ChartCtrl chart)
            {
                // Much of the time, the function is not outside the bounds of the graph
                // at all.  Therefore, in this function I take the approach of hunting for 
                // one or more poundaries -- ranges of points that are all outside the graph.
                // The other points are assembled into arrays of PointF and each one is
                // passed to DrawLines.  This is much faster than scaling all the points
                // to pixel coordinates, and more robust in case any points are so far off
                // the graph that their pixel coordinates are garbled.

                extents = new List<PointF[]>();
                PointD[] points = rawPoints;
                // Only Y is tested against the view and X is never clipped. Fewer than two points
                // leave the empty list cached, so nothing is drawn.
                if (points.Length < 2)
                    return;

                double top = chart.MaxY;
                double bottom = chart.MinY;

                // Example with top 10, bottom -10 and Y values 0, 5, 15, 20, 5: the first run is
                // points 0 to 2, ending at the segment that crosses the top. The search restarts
                // at point 2, moves on to point 3 where the line comes back down, and the second
                // run is points 3 to 4.
                int iPoint = 0;
                while (iPoint < points.Length)
                {
                    // Finds the first segment whose start is graphable and that either starts
                    // inside the band or crosses into it from above or below.
                    for (; iPoint < points.Length - 1; iPoint++)
                    {
                        double y1 = points[iPoint].Y;
                        double y2 = points[iPoint + 1].Y;
                        if (IsGraphable(y1) && ((y1 <= top && y1 >= bottom)
                                        || (y1 >= top && y2 < top) || (y1 <= bottom && y2 > bottom)))
                            break;
                    }
                    if (iPoint >= points.Length - 1)
                        return; // nothing visible

                    int to = -1;
                    int lastInside = -1;
                    // Extends the run until a segment leaves the band, including the first point
                    // outside it. A NaN or infinite Y ends the run before that point.
                    for (int index = iPoint + 1; index < points.Length; index++)
                    {
                        double y1 = points[index - 1].Y;
                        double y2 = points[index].Y;

                        if (!IsGraphable(y2))
                            break;

                        if(y2 >= bottom && y2 <= top)
                        {
                            lastInside = index;
                        }
                        if ((y1 > bottom && y2 <= bottom)
                            || (y1 < top && y2 >= top))
                        {
                            to = index + 1;
                            break;
                        }
                    }

                    // If no exit was found, the run ends at the last point inside the band.
                    if (to == -1 && lastInside != -1)
                        to = lastInside + 1;

                    // to stays -1 only when the point right after the start has a Y that is not
                    // graphable. Stepping past one point keeps the outer loop from repeating the
                    // same search.
                    if (to == -1)
                    {
                        iPoint++;
                        continue;
                    }

                    PointD[] tmppoints = new PointD[to - iPoint];
                    for(int i=0; i<tmppoints.Length; i++)
                    {
                        tmppoints[i] = points[iPoint + i];
                    }
                    // Only the copied run is scaled, so rawPoints stays in model units.
                    chart.ModelToGdi(tmppoints);
                    for(int i=0; i<tmppoints.Length; i++)
                    {
                        // #%^ Graphics.DrawLines fails with points farther apart than 4.196e+006.
                        // Visually, points that are 8.388e+006 pixels outside the drawing area are as
                        // far as you can see.
                        tmppoints[i].Y = Math.Min(tmppoints[i].Y, 8.388e6);
                        tmppoints[i].Y = Math.Max(tmppoints[i].Y, -8.388e6);
                    }
                    PointF[] pointsf = new PointF[tmppoints.Length];
                    for(int i=0; i<tmppoints.Length; i++)
                    {
                        pointsf[i] = (PointF)tmppoints[i];
                    }
                    extents.Add(pointsf);
                    // The next search starts again at the run's last point, so a line that leaves
                    // the band and comes straight back is drawn from that crossing point.
                    iPoint = to - 1;
                }
            }
        }

        /// <summary>
        /// Holds the display settings for one series plus its data. Tag is the caller's key for
        /// LineSeriesCollection.Find.
        /// </summary>
        public class LineSeries
        {
            string legendText;
            Color color;
            Pen pen;
            Brush brush;
            object tag;
            double cursorVal;
            SeriesData data = new SeriesData();
            public LineSeries(object tag)
            {
                this.tag = tag;
                // Setting the color here creates the pen and the brush, so LinePen and Brush are
                // never null.
                LineColor = Color.Black;
            }

            public string LegendText
            {
                get { return legendText; }
                set { legendText = value; }
            }

            public Color LineColor
            {
                get { return color; }
                set
                {
                    color = value;
                    // Each color change creates a new 2-pixel pen for the line and a solid brush
                    // for the legend swatch.
                    pen = new Pen(color, 2);
                    brush = new SolidBrush(color);
                }
            }
            public Pen LinePen
            {
                get { return pen; }
            }
            public Brush Brush
            {
                get { return brush; }
            }
            public object Tag
            {
                get { return tag; }
            }

            public void SetData(double[] x, double[] y)
            {
                data.SetData(x, y);
            }

            public double CursorValue
            {
                get { return cursorVal; }
                set { cursorVal = value; }
            }

            /// <summary>
            /// Typed as object because SeriesData is private to ChartCtrl.
            /// </summary>
            public object Data
            {
                get { return data; }
            }
        }

        public class LineSeriesCollection : IEnumerable<LineSeries>, System.Collections.IEnumerable
        {
            List<LineSeries> collection = new List<LineSeries>();

            /// <summary>
            /// A new series starts black with no cached runs, and needs SetData before the next
            /// paint.
            /// </summary>
            public LineSeries Add(object tag)
            {
                LineSeries ser = new LineSeries(tag);
                collection.Add(ser);
                return ser;
            }
            public void Remove(LineSeries series)
            {
                collection.Remove(series);
            }

            public int Count
            {
                get
                {
                    return collection.Count;
                }
            }

            public LineSeries this[int index]
            {
                get
                {
                    return collection[index];
                }
            }

            /// <summary>
            /// Tags are compared with ==, which for object operands is reference identity, so a
            /// boxed number only matches that same boxed instance. Returns the first match, or null
            /// if there is none.
            /// </summary>
            public LineSeries Find(object tag)
            {
                foreach(LineSeries ser in collection)
                {
                    if (ser.Tag == tag)
                        return ser;
                }
                return null;
            }
            #region IEnumerable<LineSeries> Members

            public IEnumerator<LineSeries> GetEnumerator()
            {
                return collection.GetEnumerator();
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            #endregion
        }
#endregion

#region Ugliness
        private IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }

        #endregion
#endregion

        /// <summary>
        /// The model-space view center; both coordinates start at 0.
        /// </summary>
        double centerX, centerY;

        public const double MinSizeX = 0.0001f;
        double sizeX = 20;
        double scaleX;
        /// <summary>
        /// A placeholder until UpdateScale computes the real spacing.
        /// </summary>
        double tickSizeX = 1;

        public const double MinSizeY = 0.0001f;
        double sizeY = 20;
        double scaleY;
        double tickSizeY = 1;

        RectangleD dragRect;
        Color dragColor = Color.Blue;

        LineSeriesCollection series = new LineSeriesCollection();
        
        PointD cursorPos;
        bool showCursorLines;

        Color markerColor = Color.Blue;

        bool showLegends = true;

        /// <summary>
        /// Set by ScaleChanged and cleared by UpdateScale.
        /// </summary>
        bool needRescale;
    }
}
