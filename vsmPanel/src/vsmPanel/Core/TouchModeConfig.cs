using System.Xml.Linq;

namespace vsmPanel.Core
{
	/// <summary>
	/// The settings of a touch-mode panel, read from vsmPanel.TouchMode.xml beside the program, e.g.
	/// &lt;TouchMode PeripheralsPort="COM3" Location="Studio 2" Comment="Desk left" /&gt;. Each
	/// attribute is optional and, where given, takes the place of the user setting of that name.
	/// </summary>
	public sealed class TouchModeConfig
	{
		TouchModeConfig( string peripheralsPortName, string location, string comment )
		{
			PeripheralsPortName = peripheralsPortName;
			Location = location;
			Comment = comment;
		}

		/// <summary>
		/// The serial port of the panel's own buttons and controls.
		/// </summary>
		public string PeripheralsPortName { get; }

		/// <summary>
		/// Where the panel stands, as the discovery hosts announce it.
		/// </summary>
		public string Location { get; }

		/// <summary>
		/// The comment the discovery hosts announce.
		/// </summary>
		public string Comment { get; }

		/// <summary>
		/// Throws on a root element other than TouchMode.
		/// </summary>
		public static TouchModeConfig Load( XElement root )
		{
			if ( root.Name.LocalName != "TouchMode" )
				throw new System.FormatException( $"Unexpected root element {root.Name} in the touch mode configuration." );

			return new TouchModeConfig( (string)root.Attribute( "PeripheralsPort" ), (string)root.Attribute( "Location" ), (string)root.Attribute( "Comment" ) );
		}
	}
}
