using System;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Remote.Messages;
using vsmPanel.Services;

namespace vsmPanel.Remote
{
	/// <summary>
	/// Parses incoming messages for any connection and frames outgoing ones. The active connection
	/// uses a subclass that handles more message types.
	/// </summary>
	internal class S101_Protocol
	{
		#region Constructor

		public S101_Protocol(Connector connector)
		{
			Connector = connector;
		}

		#endregion

		#region Properties

		public Connector Connector { get; }

		public S101_Connection Connection { get; set; }

		#endregion

		#region Protected Members

		#region ReceiveMessage

		protected virtual bool ReceiveMessage(int length, byte[] rxMessage)
		{
			// Byte 1 holds the S101 identifier and byte 2 the command. Every message must have at
			// least 3 bytes.
			var s101Identifier = rxMessage[1];

			if (s101Identifier == 255)
			{
				// com message
				switch (rxMessage[2])
				{
					case 15:

						if (rxMessage[3] == 1)
						{
							Connector.OnServerTimeoutReceived(this, rxMessage);
							return true;
						}

						break;
				}
			}
			else if (Connector.HasS101Identifier(s101Identifier))
			{
				switch (rxMessage[2])
				{
					case 15:

						if (rxMessage[3] == 6)
						{
							Connector.OnConnectionMessageReceived(this, s101Identifier, rxMessage);
						}
						// Command 15 for a known panel counts as handled even when only subcode 6
						// is acted on.
						return true;

					case 16:
						Connector.OnRsaChallengeReceived(this, s101Identifier, rxMessage);
						return true;

					case 17:

						Connector.OnAuthenticationReceived(this, rxMessage[3]);
						return (true);

					case 48:
						Connector.OnNotificationListReceived(this, rxMessage);
						return true;

					case 64:

						Connector.OnPictureReceived(this, s101Identifier, rxMessage);
						return true;

					case 82:

						Connector.OnExpressReceived(this, s101Identifier, rxMessage, length);
						return true;

					case 83:

						Connector.OnS101TunnelReceived(this, s101Identifier, rxMessage, length);
						return true;

					case 85:

						Connector.OnKillDstProcessingReceived();
						return true;
				}
			}

			// The log reads Connection, so this fails if the protocol has no connection set yet.
			Log.Write("Unhandled '{0}' message from {1}", MessageParser.GetOpCodeDescription(rxMessage),
					Connection.HostAddress);

			return false;
		}

		protected virtual void OnResetCycleFinished() { }
		#endregion

		#endregion

		#region Public Methods

		public byte[] WriteMessage(byte[] message, int length, out int resultLength)
		{
			// One 0xFF byte is appended after the payload before stuffing. For example, 11 bytes
			// in gives a 12-byte packet.
			var packetBytes = new byte[length + 1];
			message.CopyTo(packetBytes);
			packetBytes[length] = 0xFF;

			return StuffTxMessage(true, packetBytes, length + 1, out resultLength);
		}

		public void SendsConnectionStateMessage(S101_Connection connection, bool active)
		{
			WriteMessage([
					0xFF, 0x0F, 0x06, 0x03, 0x00, 0x00, 0x00, 0x08, 0xFF,
					(byte)(active ? 0x01 : 0x00),
					0xFF
				], 11, out var length);

			connection.WriteBytes(length);
		}

		public void SendsRootLevelBinds(S101_Connection connection)
		{
		}

		#endregion
	}
}
