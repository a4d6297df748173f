using System;
using System.Drawing;

namespace FENTETRO.NevoUtil {
    public partial class NevoUtils {
		/// <summary>
		/// Degrees between two neighbouring points on the arc of a pie.
		/// </summary>
		private const Double _PIEANGLESTEP = 1.0;

		/// <summary>
		/// The outline of a pie slice for FillPolygon and DrawPolygon: the center, then points on
		/// the ellipse of size from startAngle to endAngle, in degrees clockwise from three o'clock.
		/// Null when the slice is empty.
		/// </summary>
		private static System.Drawing.Point[] CalculatePiePoints(System.Drawing.Point center, System.Drawing.Size size, double startAngle, double endAngle) {
			if (endAngle <= startAngle) {
				return null;
			} // end if

			Int32 steps = (Int32)Math.Ceiling((endAngle - startAngle) / _PIEANGLESTEP);
			System.Drawing.Point[] points = new System.Drawing.Point[steps + 2];
			points[0] = center;
			for (Int32 i = 0; i <= steps; i++) {
				double angle = Math.Min(startAngle + i * _PIEANGLESTEP, endAngle) * Math.PI / 180.0;
				points[i + 1] = new System.Drawing.Point(center.X + (Int32)Math.Round(Math.Cos(angle) * size.Width / 2.0),
					center.Y + (Int32)Math.Round(Math.Sin(angle) * size.Height / 2.0));
			} // next i
			return points;
		}
	}
}
