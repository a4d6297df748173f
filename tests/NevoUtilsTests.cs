/*
 * Draws pies and gradients onto small white bitmaps through NevoUtils and checks single pixels by
 * ARGB value. The pixels pin down which quarter an angle range covers and how gradient colours
 * step from one column or row to the next.
 */
using System.Drawing;
using FENTETRO.NevoUtil;
using Xunit;

public class NevoUtilsTests {
	/// <summary>
	/// Every bitmap starts white, so any pixel the drawing call leaves alone reads back as white.
	/// </summary>
	static Bitmap White(int width, int height) {
		Bitmap bitmap = new Bitmap(width, height);
		using (Graphics graphic = Graphics.FromImage(bitmap)) {
			graphic.Clear(Color.White);
		}
		return bitmap;
	}

	static void Pixel(Color expected, Bitmap bitmap, int x, int y) {
		Assert.Equal(expected.ToArgb(), bitmap.GetPixel(x, y).ToArgb());
	}

	[Fact]
	public void PiesCoverTheQuarterTheirAnglesNameCountedFromTwelve() {
		Bitmap filled = White(50, 50), outlined = White(50, 50), empty = White(50, 50);
		using (Graphics graphic = Graphics.FromImage(filled)) {
			NevoUtils.FillPie(graphic, new SolidBrush(Color.Red), new Point(25, 25), new Size(40, 40), 0, 90);
		}
		using (Graphics graphic = Graphics.FromImage(outlined)) {
			NevoUtils.DrawPie(graphic, new Pen(Color.Black), new Point(25, 25), new Size(40, 40), 0, 90);
		}
		using (Graphics graphic = Graphics.FromImage(empty)) {
			NevoUtils.FillPie(graphic, new SolidBrush(Color.Red), new Point(25, 25), new Size(40, 40), 360, 360);
		}

		// On a 40 by 40 pie centred at (25, 25), angles 0 to 90 must fill the quarter between
		// twelve and three o'clock, the upper right on screen. (45, 5) lies about 28 pixels from
		// the centre, outside the radius of 20.
		Pixel(Color.Red, filled, 33, 17);
		Pixel(Color.White, filled, 17, 17);
		Pixel(Color.White, filled, 17, 33);
		Pixel(Color.White, filled, 33, 33);
		Pixel(Color.White, filled, 45, 5);
		// The outline of the same slice passes through (25, 12) on the edge toward twelve and (38,
		// 25) on the edge toward three, yet leaves its inside white; the empty 360 to 360 range
		// draws nothing at all.
		Pixel(Color.Black, outlined, 25, 12);
		Pixel(Color.Black, outlined, 38, 25);
		Pixel(Color.White, outlined, 33, 17);
		Pixel(Color.White, outlined, 17, 17);
		Pixel(Color.White, empty, 33, 17);
	}

	[Fact]
	public void GradientsStepFromTheStartColourAndStopShortOfTheEnd() {
		Bitmap horizontal = White(6, 6), vertical = White(6, 6);
		using (Graphics graphic = Graphics.FromImage(horizontal)) {
			NevoUtils.DrawGradientHorizontal(graphic, new Rectangle(1, 1, 4, 2), Color.FromArgb(0, 0, 200), Color.FromArgb(100, 200, 0));
		}
		using (Graphics graphic = Graphics.FromImage(vertical)) {
			NevoUtils.DrawGradientVertical(graphic, new Rectangle(1, 1, 2, 4), Color.FromArgb(0, 0, 200), Color.FromArgb(100, 200, 0));
		}

		Pixel(Color.FromArgb(0, 0, 200), horizontal, 1, 1);
		// Column x of the width-4 gradient gets start plus (end − start) × (x − 1) / 4, so x = 2
		// gives (0 + 25, 0 + 50, 200 − 50). The last column stops at three quarters, and nothing
		// is drawn past the rectangle.
		Pixel(Color.FromArgb(25, 50, 150), horizontal, 2, 2);
		Pixel(Color.FromArgb(75, 150, 50), horizontal, 4, 1);
		Pixel(Color.White, horizontal, 5, 1);
		Pixel(Color.White, horizontal, 1, 3);
		Pixel(Color.FromArgb(50, 100, 100), vertical, 2, 3);
		Pixel(Color.FromArgb(75, 150, 50), vertical, 1, 4);
		Pixel(Color.White, vertical, 1, 5);
		Pixel(Color.White, vertical, 3, 1);
	}
}
