using vsmPanel.Lib.Drawing;

namespace vsmPanel.Presentation.WindowsForms
{
	/// <summary>
	/// A Win32 COLORREF: red in the low byte, then green and blue; it has no alpha.
	/// </summary>
	public struct ColorRef
	{
		public ColorRef(byte r, byte g, byte b)
		{
			Value = (uint)(r | (g << 8) | (b << 16));
		}

		public uint Value { get; }

		public byte R => (byte)Value;

		public byte G => (byte)(Value >> 8);

		public byte B => (byte)(Value >> 16);

		/// <summary>
		/// Takes the colour channels and drops the alpha; a null colour throws like a null cast.
		/// </summary>
		public static explicit operator ColorRef(ColorArgb? color)
		{
			ColorArgb argb = color.Value;
			return new ColorRef(argb.R, argb.G, argb.B);
		}

		public System.Drawing.Color ToDrawingColor()
		{
			return System.Drawing.Color.FromArgb(R, G, B);
		}
	}
}
