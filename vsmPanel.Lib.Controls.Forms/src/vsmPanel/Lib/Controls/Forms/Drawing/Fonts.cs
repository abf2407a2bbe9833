using System;
using System.Collections.ObjectModel;
using System.Drawing;

namespace vsmPanel.Lib.Controls.Forms.Drawing
{
	/// <summary>
	/// Shared fonts for owner-drawn controls in two ladders of rising size: All for normal views
	/// and AllLarge for view-only (touch) views. A lower index is always a smaller font. The fonts
	/// live as long as the process and must not be disposed by callers.
	/// </summary>
	public static class Fonts
	{
		#region All, AllLarge

		public static readonly ReadOnlyCollection<Font> All = Create(7f, 8f, 9f, 10f, 11f, 12f, 14f, 16f);

		public static readonly ReadOnlyCollection<Font> AllLarge = Create(18f, 20f, 24f, 28f, 32f, 40f, 48f);

		static ReadOnlyCollection<Font> Create(params float[] afSizes)
		{
			return Array.AsReadOnly(Array.ConvertAll(afSizes, fSize => new Font(FontFamily.GenericSansSerif, fSize)));
		}

		#endregion

		#region FindFittingFont(Graphics gph, string sText, Size size)

		/// <summary>
		/// Largest font of All in which the text fits into the given size; the smallest one when
		/// none fits.
		/// </summary>
		public static Font FindFittingFont(Graphics gph, string sText, Size size)
		{
			return FindFitting(All, gph, sText, size) ?? All[0];
		}

		#endregion

		#region FindFittingLargeFont(Graphics gph, string sText, Size size)

		/// <summary>
		/// Largest font of AllLarge in which the text fits; when even the smallest large font is
		/// too big, the fitting font of All.
		/// </summary>
		public static Font FindFittingLargeFont(Graphics gph, string sText, Size size)
		{
			return FindFitting(AllLarge, gph, sText, size) ?? FindFittingFont(gph, sText, size);
		}

		#endregion

		static Font FindFitting(ReadOnlyCollection<Font> aFonts, Graphics gph, string sText, Size size)
		{
			for (int nIndex = aFonts.Count - 1; nIndex >= 0; nIndex--)
			{
				SizeF sizeText = gph.MeasureString(sText, aFonts[nIndex]);
				if (sizeText.Width <= size.Width && sizeText.Height <= size.Height)
					return aFonts[nIndex];
			}
			return null;
		}
	}
}
