/*
 * Pairs an S101 identifier byte with a panel number as an immutable value with value equality, so
 * reset, remove and user-info messages can be addressed per panel.
 */
using System;

namespace vsmPanel.Remote
{
	public struct PanelIdentifier : IEquatable<PanelIdentifier>
	{
		public PanelIdentifier(byte s101Identifier, int panelNumber) : this()
		{
			S101Identifier = s101Identifier;
			PanelNumber = panelNumber;
		}

		#region Properties

		public byte S101Identifier { get; }

		public int PanelNumber { get; }

		#endregion

		#region Object Overrides

		public override bool Equals(object obj)
		{
			if (obj != null && obj.GetType() == GetType())
			{
				var other = (PanelIdentifier) obj;

				if (S101Identifier == other.S101Identifier && PanelNumber == other.PanelNumber)
				{
					return true;
				}
			}

			return false;
		}

		public override int GetHashCode()
		{
			// Example: identifier 2 and panel 5 give (2 << 24) | 5 = 33554437.
			return ((this.S101Identifier << 24) | (this.PanelNumber));
		}

		#endregion

		#region IEquatable Interface

		bool IEquatable<PanelIdentifier>.Equals(PanelIdentifier other)
		{
			return Equals((object) other);
		}

		#endregion
	}
}
