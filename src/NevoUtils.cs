/*
 * Static GDI drawing helpers. Pies are drawn as polygons: both angles are shifted by
 * _PIEANGLEOFFSET, then turned into points by CalculatePiePoints, and then filled or outlined.
 * Gradients are drawn one pixel line at a time, with each line's color linearly interpolated
 * between two colors. SelectFileStore uses FillPie to draw its free-space chart.
 */
using System;
using System.Drawing;

namespace FENTETRO.NevoUtil {
    public partial class NevoUtils {
		/// <summary>
		/// This offset is added to both angles in FillPie and DrawPie, which rotates every pie a
		/// quarter turn from the angles the caller gives.
		/// </summary>
		private const Int32 _PIEANGLEOFFSET = -90;

        public NevoUtils() {
			return;
        }

        /// <summary>
        /// For example, a call with 270 and 360 asks CalculatePiePoints for 180 to 270. If graphic
        /// is null, or no points come back, nothing is drawn.
        /// </summary>
        public static void FillPie(System.Drawing.Graphics graphic, System.Drawing.SolidBrush brush, System.Drawing.Point center, System.Drawing.Size size, double startAngle, double endAngle) {
			startAngle += _PIEANGLEOFFSET;
			endAngle += _PIEANGLEOFFSET;

			System.Drawing.Point[] points = CalculatePiePoints(center, size, startAngle, endAngle);
			if (graphic != null && points != null) {
				graphic.FillPolygon(brush, points);
			}
		}

		public static void DrawPie(System.Drawing.Graphics graphic, System.Drawing.Pen pen, System.Drawing.Point center, System.Drawing.Size size, double startAngle, double endAngle) {
			startAngle += _PIEANGLEOFFSET;
			endAngle += _PIEANGLEOFFSET;

			System.Drawing.Point[] points = CalculatePiePoints(center, size, startAngle, endAngle);
			if (graphic != null && points != null) {
				graphic.DrawPolygon(pen, points);
			}
		}

		/// <summary>
		/// For column i, each channel is start + delta*i/width, truncated. For example, with width
		/// 4 and red going from 0 to 100, the columns get 0, 25, 50 and 75, so endColor itself is
		/// never drawn. A width of zero or less draws nothing.
		/// </summary>
		public static void DrawGradientHorizontal(System.Drawing.Graphics graphic, System.Drawing.Rectangle area, Color startColor, Color endColor) {
			if (graphic != null && area.Width > 0) {
				Int32 width = area.Width;
				Int32 top = area.Y;
				Int32 bottom = area.Y + area.Height - 1;
				Int32 curR;
				Int32 curG;
				Int32 curB;
				Int32 deltaR = endColor.R - startColor.R;
				Int32 deltaG = endColor.G - startColor.G;
				Int32 deltaB = endColor.B - startColor.B;

				for (Int32 i = 0; i < width; i++)
                {
					curR = startColor.R + (Int32) (((float)(deltaR*i))/width);
					curG = startColor.G + (Int32)(((float)(deltaG * i)) / width);
					curB = startColor.B + (Int32)(((float)(deltaB * i)) / width);
					// Each column creates and disposes its own pen, so an area of width N creates
					// N pens.
					using (Pen linePen = new Pen(Color.FromArgb(curR, curG, curB))) {
						graphic.DrawLine(linePen, area.X + i, top, area.X + i, bottom);
					}
				}
			}
		}
	
		/// <summary>
		/// This mirrors DrawGradientHorizontal but steps over rows: row i gets start +
		/// delta*i/height. A height of zero or less draws nothing.
		/// </summary>
		public static void DrawGradientVertical(System.Drawing.Graphics graphic, System.Drawing.Rectangle area, Color startColor, Color endColor) {
			if (graphic != null && area.Height > 0) {
				Int32 height = area.Height;
				Int32 left = area.X;
				// The "- 1" keeps each line inside the area. A width of 10 starting at X = 5 draws
				// from 5 to 14.
				Int32 right = area.X + area.Width - 1;
				Int32 curR;
				Int32 curG;
				Int32 curB;
				Int32 deltaR = endColor.R - startColor.R;
				Int32 deltaG = endColor.G - startColor.G;
				Int32 deltaB = endColor.B - startColor.B;

				for (Int32 i = 0; i < height; i++)
				{
					curR = startColor.R + (Int32)(((float)(deltaR * i)) / height);
					curG = startColor.G + (Int32)(((float)(deltaG * i)) / height);
					curB = startColor.B + (Int32)(((float)(deltaB * i)) / height);
					using (Pen linePen = new Pen(Color.FromArgb(curR, curG, curB))) {
						graphic.DrawLine(linePen, left, area.Y + i, right, area.Y + i);
					}
				}
			}
		}
	}
}
