using System.Drawing;
using System.Resources;

namespace vsmPanel.Lib.Controls.Forms.Properties
{
	/// <summary>
	/// Typed access to the images in Resources.resx.
	/// </summary>
	internal static class Resources
	{
		static ResourceManager s_oResourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (s_oResourceManager == null)
					s_oResourceManager = new ResourceManager("vsmPanel.Lib.Controls.Forms.Properties.Resources", typeof(Resources).Assembly);
				return s_oResourceManager;
			}
		}

		/// <summary>
		/// Reset mark drawn at the top-left corner of the day, weekday and month pickers (a blank
		/// placeholder image).
		/// </summary>
		internal static Bitmap Image_SelectAll
		{
			get { return (Bitmap)ResourceManager.GetObject("Image_SelectAll"); }
		}
	}
}
