/*
 * Extends the base S101 protocol for the active connection by routing received messages to the
 * Connector before base handling. Identifier 255 marks a com message whose configuration load and
 * unload notices are forwarded. Other identifiers are handled only if the Connector knows them,
 * dispatching on byte 2 to the time, connection, authorization, picture, encoding, express, tunnel
 * and kill-processing handlers. Anything unmatched goes to the base class, and a finished reset
 * cycle resends the connection state.
 */
namespace vsmPanel.Remote
{
	internal sealed class S101_ActiveProtocol : S101_Protocol
	{
		#region Constructor

		public S101_ActiveProtocol(Connector connector) : base(connector)
		{

		}

		#endregion

		#region S101_Protocol Overrides

		protected override bool ReceiveMessage(int length, byte[] rxMessage)
		{
			var s101Identifier = rxMessage[1];

			if (s101Identifier == 255)
			{
				// com message
				if ((rxMessage[2] == 15) && (rxMessage[3] == 5))
				{
					if (rxMessage[4] == 0)
						Connector.OnConfigurationUnloaded(this);

					if (rxMessage[4] == 1)
						Connector.OnConfigurationLoaded(this);

					return true;
				}
			}
			else if (Connector.HasS101Identifier(s101Identifier))
			{
				switch (rxMessage[2])
				{
					case 15:
						// Command 15 is consumed here for every subcommand, even when nothing is
						// forwarded, so such messages never reach the base class.
						if (rxMessage[3] == 4)
						{
							if (rxMessage[4] == 0)
								Connector.OnServerTimeReceived(this, rxMessage);
						}
						else if (rxMessage[3] == 6)
						{
							Connector.OnConnectionMessageReceived(this, s101Identifier, rxMessage);
						}
						return true;
					case 17:
						Connector.OnAuthorizationLevelReceived(this, rxMessage[3]);
						return true;
					case 64:
						Connector.OnPictureReceived(this, s101Identifier, rxMessage);
						return true;
					case 80:
						Connector.OnSetEncodingReceived(this, s101Identifier, rxMessage);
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

			return base.ReceiveMessage(length, rxMessage);
		}
		
		protected override void OnResetCycleFinished()
		{
			Connection.WriteConnectionStateMessage(true);
		}

		#endregion
	}
}
