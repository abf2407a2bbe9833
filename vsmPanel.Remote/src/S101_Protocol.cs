using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using vsmPanel.Lib.S101;
using vsmPanel.Services;

namespace vsmPanel.Remote
{
	/// <summary>
	/// Parses incoming messages for any connection and frames outgoing ones. The active connection
	/// uses a subclass that handles more message types.
	/// </summary>
	internal class S101_Protocol
	{
		private readonly S101_Framing _framing = new();
		private RawDataResourceDownload _resourceDownload;

		#region Constructor

		public S101_Protocol(Connector connector)
		{
			Connector = connector;
			_framing.MessageReceived += OnFramingMessageReceived;
		}

		#endregion

		#region Properties

		public Connector Connector { get; }

		public S101_Connection Connection { get; set; }

		#endregion

		#region Protected Members

		#region ReceiveMessage

		private void OnFramingMessageReceived(object sender, S101_Framing.MessageReceivedArgs e) => ReceiveMessage(e.Length, e.Data);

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

						// Zone map message
						if (rxMessage[3] == 0x02)
						{
							var zone = new ZoneMap(rxMessage);
							Connector.OnZoneMapReceived(this, zone);
							return true;
						}

						break;
				}
			}
			else if (Connector.HasS101Identifier(s101Identifier))
			{
				switch (rxMessage[2])
				{
					case 0:
						Connector.OnGuidEnquired(this, s101Identifier);
						return true;

					case 1:
						if (length == 3 && rxMessage[3] == 1)
						{
							Connector.OnDeviceInfoEnquired(this, s101Identifier);
							OnResetCycleFinished();
						}
						else if (Connection != null)
						{
							Connector.OnResetEnquired(this, s101Identifier);
						}
						return true;

					case 5:
						var firmware = S101_FirmwareDownload.Instance;
						var initializeCorrect = (length == 3 && rxMessage[3] == 0);

						if (initializeCorrect)
						{
							if (firmware.Initialize(Connection, s101Identifier))
							{
								firmware.State = FirmwareDownloadStates.Request;
							}
						}
						else if (length == 21 && rxMessage[3] == 1)
						{
							firmware.NewFirmware = new Firmware(BitConverter.ToUInt16(rxMessage, 4), BitConverter.ToUInt16(rxMessage, 6), BitConverter.ToUInt32(rxMessage, 10), BitConverter.ToUInt32(rxMessage, 18));
							firmware.State = FirmwareDownloadStates.Attention;
						}
						else if (length == 3 && rxMessage[3] == 2)
						{
							firmware.State = FirmwareDownloadStates.Erase;
						}
						else if (rxMessage[3] == 5)
						{
							firmware.Offset = BitConverter.ToInt32(rxMessage, 4);
							firmware.RetrieveFirmwareData(rxMessage, 8);
							firmware.State = FirmwareDownloadStates.Write;
						}
						else if (rxMessage[3] == 10)
						{
							firmware.State = FirmwareDownloadStates.Done;
						}
						else if (rxMessage[3] == 11)
						{
							Connector.OnFirmwareUpdating(this);
							firmware.State = FirmwareDownloadStates.Reset;
						}
						else
						{
							firmware.State = FirmwareDownloadStates.Error;
						}
						using (var mutex = new Mutex(false, "Global\\vsmPanel.FirmwareUpdateMutex"))
						{
							if (!mutex.WaitOne(TimeSpan.FromSeconds(10)))
							{
								Log.Write("Another firmware downloading instance is running, so quits now.");
								return true;
							}

							firmware.GoNext();
							mutex.ReleaseMutex();
						}

						return true;

					case 15:

						if (rxMessage[3] == 6)
						{
							Connector.OnConnectionMessageReceived(this, s101Identifier, rxMessage);
						}
						// Command 15 for a known panel counts as handled even when only subcode 6
						// is acted on; subcode 3 is ignored.
						return true;

					case 16:
						// An information enquiry is the identifier and the command alone; a longer
						// message carries an RSA challenge.
						if (length == 2)
						{
							Connector.OnInformationEnquired(this, s101Identifier);
						}
						else
						{
							Connector.OnRsaChallengeReceived(this, s101Identifier, rxMessage);
						}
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

					case 84: // Raw Data Resource (Download)
						{
							_resourceDownload = new RawDataResourceDownload(BitConverter.ToInt32(rxMessage, 7), BitConverter.ToInt32(rxMessage, 3));
							return true;
						}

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

		protected virtual void OnResetCycleFinished() => Connection.WriteConnectionStateMessage(false);
		#endregion

		#endregion

		#region Public Methods

		public void ReceiveByte(byte uByte)
		{
			if (_resourceDownload != null)
			{
				var resource = _resourceDownload.AddByte(uByte);
				if (resource != null)
				{
					Connector.OnRawDataResourceReceived(this, _resourceDownload.ResourceId, resource);
					_resourceDownload = null;
				}
			}
			else
			{
				_framing.ReceiveByte(uByte);
			}
		}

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
			var bytes = WriteMessage([
					0xFF, 0x0F, 0x06, 0x03, 0x00, 0x00, 0x00, 0x08, 0xFF,
					(byte)(active ? 0x01 : 0x00),
					0xFF
				], 11, out var length);

			connection.WriteBytes(bytes, length);
		}

		public void SendsRootLevelBinds(S101_Connection connection)
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Frames a packet: BOF, the escaped bytes and CRC, EOF. A terminated packet ends in the
		/// 0xFF end-of-frame byte, which the framing writes itself.
		/// </summary>
		private byte[] StuffTxMessage(bool terminated, byte[] packet, int length, out int resultLength) =>
			_framing.WriteMessage(packet, terminated ? length - 1 : length, out resultLength);

		#endregion
	}

	public sealed class ZoneMap
	{
		private readonly object _sync = new();
		private readonly List<ZoneMember> _members = new();

		public ZoneMap(byte[] message)
		{
			// 0,  1,  2,  3,   4,   5,   6,   7,   8,   9,   10,  11
			// FF, UU, 0F, 02, xx, [IP0 xx xx xx P0 01] [IP1 xx xx xx P1 00] ...

			var pos = 4;
			if (message == null || message.Length < pos + 2)
			{
				return;
			}

			Version = message[pos++];
			var hostCount = message[pos++];

			for (var i = 0; i < hostCount && pos + 5 <= message.Length; i++)
			{
				var addressEntry = new AddressEntry(message, pos);
				if (addressEntry.IsNewHost)
				{
					_members.Add(new ZoneMember(new List<System.Net.IPAddress> { addressEntry.Address }, addressEntry.IsPrimary, addressEntry.IsOnline));
				}
				else if (_members.Count > 0)
				{
					_members[_members.Count - 1].Addresses.Add(addressEntry.Address);
				}

				pos += 5;
			}
		}

		public ZoneMap(IEnumerable<string> hosts)
		{
			_members = hosts
				.Distinct(StringComparer.InvariantCultureIgnoreCase)
				.Select(host => new ZoneMember(ResolveHostString(host), false, true))
				.ToList();
			_members.RemoveAll(member => member.Address == null);
			if (_members.Count > 0)
			{
				_members[0].IsPrimary = true;
			}
		}

		private static List<System.Net.IPAddress> ResolveHostString(string host)
		{
			var list = new List<System.Net.IPAddress>();

			System.Net.IPHostEntry entry = null;
			try
			{
				entry = System.Net.Dns.GetHostEntry(host);
			}
			catch (System.Net.Sockets.SocketException)
			{
			}

			if (entry != null)
			{
				list.AddRange(entry.AddressList.Where(adr => adr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork));
			}

			System.Net.IPAddress address;
			if (list.Count == 0 && System.Net.IPAddress.TryParse(host.Trim(), out address))
			{
				list.Add(address);
			}

			if (list.Count == 0)
			{
				Log.Write("Could not resolve host \"{0}\"", host);
			}

			return list;
		}

		public byte Version { get; }

		public IReadOnlyList<ZoneMember> Hosts => _members;

		public ZoneMember this[System.Net.IPAddress address]
		{
			get
			{
				lock (_sync)
				{
					foreach (var member in _members)
					{
						foreach (var addr in member.Addresses)
						{
							if (addr.Equals(address))
							{
								return member;
							}
						}
					}
				}

				return null;
			}
		}

		public void UpdateHost(string hostName, IEnumerable<System.Net.IPAddress> addresses)
		{
			lock (_sync)
			{
				var cm = _members.FirstOrDefault(member => string.Equals(hostName, member.HostName, StringComparison.InvariantCultureIgnoreCase));
				if (cm != null)
				{
					cm.Addresses.Clear();
					cm.Addresses.AddRange(addresses);
				}
			}
		}

		public override string ToString() => ToString(pretty: false);

		public string ToString(bool pretty)
		{
			var sb = new System.Text.StringBuilder();
			sb.Append("ZoneMap");
			lock (_sync)
			{
				sb.Append(" (Version: ").Append(Version)
				  .Append(") contains ").Append(_members.Count)
				  .Append(" entries: ").Append('[');
				if (pretty)
				{
					sb.Append(Environment.NewLine);
				}

				for (var i = 0; i < _members.Count; i++)
				{
					if (pretty)
					{
						sb.Append('\t');
					}

					sb.Append(_members[i]); //ToString on member

					if (!pretty && i < _members.Count - 1)
					{
						sb.Append(", ");
					}
					if (pretty)
					{
						sb.Append(Environment.NewLine);
					}
				}
			}
			sb.Append(']');
			return sb.ToString();
		}

		internal void Merge(ZoneMap zoneMap, S101_Connection sender)
		{
			lock (_sync)
			{
				foreach (var mem in zoneMap.Hosts)
				{
					var index = _members.IndexOf(mem);
					if (index == -1)
					{
						_members.Add(mem);
					}
					else
					{
						var meMem = _members[index];
						if (!(meMem.Addresses.Contains(sender.HostAddress) ||
							(string.Equals(meMem.HostName, sender.HostName, StringComparison.InvariantCultureIgnoreCase) && string.IsNullOrWhiteSpace(meMem.HostName))))
						{
							meMem.IsOnline = mem.IsOnline;
							meMem.IsPrimary = mem.IsPrimary;
						}
						else
						{
							if (meMem.IsOnline)
							{
								meMem.IsOnline = mem.IsOnline;
							}
							if (meMem.IsPrimary)
							{
								meMem.IsPrimary = mem.IsPrimary;
							}
						}
					}
				}
			}

			Services.Log.Write("Zone map after merge:\r\n{0}", ToString(true));
		}
	}

	public class ZoneMember
	{
		private readonly Task<System.Net.IPHostEntry> _hostNameTask;
		private string _hostName;

		public ZoneMember(List<System.Net.IPAddress> addresses, bool isPrimary, bool isOnline)
		{
			Addresses = addresses;
			IsPrimary = isPrimary;
			IsOnline = isOnline;
			_hostNameTask = Address != null ? System.Net.Dns.GetHostEntryAsync(Address) : Task.FromResult<System.Net.IPHostEntry>(null);
		}

		public List<System.Net.IPAddress> Addresses { get; }

		public bool IsPrimary { get; set; }

		public bool IsOnline { get; set; }

		public bool IsConnecting { get; set; }

		public string HostName
		{
			get
			{
				if (_hostName == null)
				{
					try
					{
						var host = _hostNameTask.GetAwaiter().GetResult();
						_hostName = host.HostName;
					}
					catch (Exception ex)
					{
						Services.Log.Write("Couldn't get host name for zone map entry: {0}: {1}", ex.GetType().Name, ex.Message);
						return Address.ToString(); //Just default to the IP-Address as a ZoneMember's HostName
					}
				}

				return _hostName;
			}
		}

		public System.Net.IPAddress Address => Addresses.FirstOrDefault();

		public override bool Equals(object other)
		{
			if (other is not ZoneMember member)
			{
				return false;
			}

			return !string.IsNullOrWhiteSpace(HostName) && string.Equals(HostName, member.HostName, StringComparison.InvariantCultureIgnoreCase) || Address != null && Equals(Address, member.Address);
		}

		public override int GetHashCode()
		{
			if (!string.IsNullOrWhiteSpace(HostName))
			{
				return HostName.ToLowerInvariant().GetHashCode();
			}
			if (Address != null)
			{
				return Address.GetHashCode();
			}
			return 0;
		}

		public override string ToString()
		{
			var sb = new System.Text.StringBuilder();
			sb.Append(HostName?.Trim());
			sb.Append('(');
			sb.Append(IsPrimary ? "Primary, " : "Secondary, ");
			sb.Append(IsOnline ? "online" : "offline");
			sb.Append(')');
			sb.Append(": [");
			for (int i = 0; i < Addresses.Count; i++)
			{
				sb.Append(Addresses[i]);
				if (i < Addresses.Count - 1)
				{
					sb.Append(", ");
				}
			}
			sb.Append(']');
			return sb.ToString();
		}
	}
}
