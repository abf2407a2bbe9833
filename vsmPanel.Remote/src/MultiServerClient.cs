/*
 * Keeps up to two S101 server connections: an active one that carries traffic and, outside
 * single-server mode, a standby backup, with hosts chosen from a zone map and changes reported to
 * the owning Connector. Start stores the map and calls FindNewConnection, which starts an
 * asynchronous connect to an eligible host; the OnConnected and OnConnectFailed callbacks either
 * fill a free slot or mark the host offline and search again. Zone maps received over a connection
 * are merged in, connections to hosts that vanish or go offline are dropped, and the backup is
 * promoted when the active connection is lost. Poke is the periodic driver: it recomputes the
 * redundancy state and retries connecting. Shared fields are guarded by _sync; Monitor locks are
 * reentrant, so helpers that lock again can run while it is held.
 */
using Lanrotor.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using vsmPanel.Base;
using vsmPanel.Lib.Collections.Extensions;
using vsmPanel.Remote.Messages;
using vsmPanel.Services;

namespace vsmPanel.Remote
{
	internal sealed class MultiServerClient
	{
		#region Constructor

		/// <summary>
		/// Both protocol objects last as long as the client and are reattached to whichever
		/// connection holds the active or backup slot. The redundancy state stays Unknown until the
		/// first Poke computes it.
		/// </summary>
		public MultiServerClient(Connector connector, bool singleServerMode)
		{
			Connector = connector;
			SingleServerMode = singleServerMode;
			RedundancyState = Connector.RedundancyStates.Unknown;

			_activeProtocol = new S101_ActiveProtocol(Connector);
			_backupProtocol = new S101_Protocol(Connector);
		}

		#endregion

		#region Properties

		public Connector Connector { get; }

		public bool HasConnection
		{
			get
			{
				// The field is read once into a local so the null check and IsConnected test the
				// same connection even if another thread swaps the slot.
				var connection = _activeConnection;
				return connection != null && connection.IsConnected;
			}
		}

		private bool HasBackupConnection
		{
			get
			{
				var connection = _backupConnection;
				return connection != null && connection.IsConnected;
			}
		}

		public bool IsIdle
		{
			// True only between Start and Stop while no active connection is up; Poke uses it to
			// decide whether to search for a host.
			get { return !HasConnection && _started; }
		}

		public string ActiveHostName
		{
			get { return _activeConnection?.HostName; }
		}

		public IPAddress ActiveHostAddress
		{
			get { return _activeConnection?.HostAddress; }
		}

		public string ActiveHostResourceFolder
		{
			get
			{
				var connection = _activeConnection;
				return connection?.GetHostResourceFolder();
			}
		}

		public bool SingleServerMode { get; }

		public string RedundancyStateDetails { get; private set; }

		/// <summary>
		/// The value is stored on the Connector, so both objects see the same state;
		/// UpdateRedundancyLevel is the main writer.
		/// </summary>
		public Connector.RedundancyStates RedundancyState
		{
			get { return Connector.RedundancyState; }
			set { Connector.RedundancyState = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Restarting stops the old connections first. The host level is reset to HostLevelAll so
		/// the search begins with primary hosts only.
		/// </summary>
		public void Start(ZoneMap zoneMap)
		{
			Contract.ArgumentNotNull(zoneMap, nameof(zoneMap));

			if (_started)
			{
				Stop();
			}

			lock (_sync)
			{
				_zoneMap = zoneMap;
				_started = true;
				_hostLevel = HostLevelAll;
			}

			FindNewConnection();
		}

		/// <summary>
		/// A zone map is accepted only from the current active or backup connection, and only if it
		/// lists the sender itself. Merging, the level reset and dropping stale connections happen
		/// under the lock; notification, promotion and the next connect run after it is released.
		/// </summary>
		public void ReadZoneMap(S101_Connection sender, ZoneMap zoneMap)
		{
			Contract.ArgumentNotNull(sender, nameof(sender));
			Contract.ArgumentNotNull(zoneMap, nameof(zoneMap));
			Contract.IsFalse(SingleServerMode, () => new InvalidOperationException("SingleServerMode is on"));

			// Holds CONNECTION_ACTIVE and CONNECTION_BACKUP bits for the slots that
			// CheckConnectionsAgainstZoneMap dropped.
			var shutDownActiveConnection = 0; // used for CheckConnectionsAgainstZoneMap return result
			lock (_sync)
			{
				if (zoneMap[sender.HostAddress] == null)
				{
					Log.Write("Invalid zone map received from ({0})", sender.HostAddress);
					return;
				}

				bool active;
				if ((active = ReferenceEquals(sender, _activeConnection)) ||
					    ReferenceEquals(sender, _backupConnection))
				{
					Log.Write("Zone map received from {2} connection ({0}):\r\n{1}", sender.HostAddress,
						zoneMap.ToString(true), active ? "active" : "backup");
					// A map from either slot counts, and this stops Poke from abandoning the
					// active connection once the timeout passes.
					_zoneMapReceived = true;
				}
				else
				{
					Log.Write("Ignoring zone map from unknown connection ({0}):\r\n{1}", sender.HostAddress, zoneMap);
					return;
				}

				// After Stop the stored map is null, so the received map is adopted as it is.
				if (_zoneMap == null) _zoneMap = zoneMap;
				else _zoneMap.Merge(zoneMap, sender);

				_hostLevel = HostLevelAll;
				shutDownActiveConnection = CheckConnectionsAgainstZoneMap();
			}

			// This also runs when no backup exists, so each accepted map is a chance to fill the
			// backup slot. Example: result 1 notifies Connector and promotes a connected backup;
			// result 2 (backup only) just searches again.
			if (shutDownActiveConnection != 0 || _backupConnection == null)
			{
				if ((shutDownActiveConnection & CONNECTION_ACTIVE) != 0)
				{
					// The drop is reported together with whether a connected backup is available
					// to take over.
					Connector.OnMultiServerClientDisconnected(HasBackupConnection);
					if (HasBackupConnection)
					{
						PromoteBackupConnection();
					}
				}
				FindNewConnection();
			}
		}

		/// <summary>
		/// Recomputes the redundancy state, then searches when idle or, in multi-server mode, when
		/// the backup slot is empty. With both slots held, it checks how long the active connection
		/// has gone without sending a zone map.
		/// </summary>
		public void Poke()
		{
			UpdateRedundancyLevel();

			if (SingleServerMode)
			{
				if (IsIdle) FindNewConnection();
			}
			else
			{
				if (IsIdle || _backupConnection == null)
				{
					FindNewConnection();
				}
				else
				{
					lock (_sync)
					{
						// once again, if neither the active connection is dropped
						// for some reason, nor the ZoneMap sent from the active device
						// does not contain the active device, then possibly we have
						// connected to a bad device. If this is the situation, stay
						// connected for at least 30 seconds and if after 30 seconds
						// we have not received a default ZoneMap response, promote
						// to the backup connection.

						if (!_zoneMapReceived && (Time.TickCount - _connectedTicks) >= AllowableInitialZoneMapReceived)
						{
							// Example: connected at tick 1000 with AllowableInitialZoneMapReceived
							// at 30000, any Poke from tick 31000 onward without a received map
							// promotes the backup.
							Log.Write("Active connection ({0}) has not sent zone map within 30 seconds",
								_activeConnection.HostAddress);
							if (_backupConnection != null)
							{
								PromoteBackupConnection();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// In single-server mode any broken connection is removed and reported as a full loss.
		/// Otherwise a broken active connection is reported with backup availability and the backup
		/// is promoted; then whichever slot still holds the broken connection is cleared, and any
		/// change triggers a new search.
		/// </summary>
		public void HandleConnectionError(S101_Connection connection, Exception exception)
		{
			Contract.ArgumentNotNull(connection, nameof(connection));
			Contract.ArgumentNotNull(exception, nameof(exception));

			var active = _activeConnection;
			var needNew = false;

			Log.Write("Connection to {0} broke with error: {1}", connection.HostAddress, exception.Message);

			if (SingleServerMode)
			{
				RemoveConnection(connection);
				Connector.OnMultiServerClientDisconnected(false);
				needNew = true;
			}
			else
			{
				if (ReferenceEquals(connection, active))
				{
					Log.Write("Active connection to {0} dropped", active.HostAddress);
					Connector.OnMultiServerClientDisconnected(HasBackupConnection);
					if (HasBackupConnection)
					{
						PromoteBackupConnection();
					}
					needNew = true;
				}

				// After a promotion the broken connection no longer holds a slot, so this returns
				// false; for a broken backup it clears the backup slot.
				if (RemoveConnection(connection))
				{
					needNew = true;
				}
			}

			if (needNew)
			{
				FindNewConnection();
			}
		}

		/// <summary>
		/// Clears the zone map, so a later Start or ReadZoneMap begins from a fresh map. A connect
		/// that is already running still reports through OnConnected.
		/// </summary>
		public void Stop()
		{
			Log.Write("Shutting down all open connections");

			lock (_sync)
			{
				_activeConnection?.Shutdown();
				_backupConnection?.Shutdown();

				_started = false;
				_zoneMap = null;
				_activeConnection = null;
				_backupConnection = null;
			}
		}

		/// <summary>
		/// The current active connection is shut down and its slot cleared. A backup already on
		/// that host is promoted, and a new attempt to the host starts either way; after a
		/// promotion it lands in the empty backup slot. Outside single-server mode the host must be
		/// in the zone map.
		/// </summary>
		public void ForceConnect(ZoneMember host)
		{
			Contract.ArgumentNotNull(host, nameof(host));
			Contract.IsTrue(_zoneMap[host.Address] != null || SingleServerMode,
				() => new InvalidOperationException("host not found in ZoneMap"));

			var active = _activeConnection;
			var backup = _backupConnection;

			if (active != null)
			{
				RemoveConnection(active);
			}

			if ((backup != null) && (Equals(host.Address, backup.HostAddress)))
			{
				PromoteBackupConnection();
			}

			Log.Write("Connecting to {0}", host.Address);

			var tempConnection = new S101_Connection(Connector);
			host.IsConnecting = true;
			tempConnection.Connect(host, () => OnConnected(tempConnection, host),
				() => OnConnectFailed(host));
		}

		#endregion

		#region Message Writing

		/// <summary>
		/// Each message is framed by the active protocol, the framed bytes are joined and sent in
		/// one write. With no active connection nothing is sent and no error is raised; the backup
		/// connection never gets these messages.
		/// </summary>
		public void WriteMessage(IEnumerable<byte[]> messages)
		{
			lock (_sync)
			{
				if (_activeConnection != null)
				{
					if (_activeProtocol != null)
					{
						var txMessage = new List<byte>();
						foreach (var message in messages)
						{
							// Only the first resultLength bytes of the returned buffer belong to
							// the framed message, hence the Take.
							var resultBytes = _activeProtocol.WriteMessage(message, message.Length, out var resultLength);
							txMessage.AddRange(resultBytes.Take(resultLength));
						}

						_activeConnection.WriteBytes(txMessage.ToArray(), txMessage.Count);
					}
				}
			}
		}

		/// <summary>
		/// A null identifier targets every panel the kernel reports; otherwise only panels with
		/// that S101 identifier. Each target goes to both slots, using snapshots of the slots read
		/// without the lock.
		/// </summary>
		public void WriteRemoveMessage(int? s101Identifier)
		{
			var idsToProcess = GetPanelIdentifiers(s101Identifier);
			var activeConn = _activeConnection;
			var backupConn = _backupConnection;

			if (activeConn != null)
			{
				idsToProcess.ForEach(id => activeConn.WriteRemoveMessage(id.S101Identifier));
			}

			if (backupConn != null)
			{
				idsToProcess.ForEach(id => backupConn.WriteRemoveMessage(id.S101Identifier));
			}
		}

		/// <summary>
		/// Same fan-out as WriteRemoveMessage, with each panel's number added to the reset.
		/// </summary>
		public void WriteResetMessage(int? s101Identifier)
		{
			var idsToProcess = GetPanelIdentifiers(s101Identifier);
			var activeConn = _activeConnection;
			var backupConn = _backupConnection;

			if (activeConn != null)
			{
				idsToProcess.ForEach(id => activeConn.WriteResetMessage(id.S101Identifier, id.PanelNumber));
			}

			if (backupConn != null)
			{
				idsToProcess.ForEach(id => backupConn.WriteResetMessage(id.S101Identifier, id.PanelNumber));
			}
		}

		public void WriteUserInfoMessage(int? s101Identifier, UserInfoMessage message)
		{
			var idsToProcess = GetPanelIdentifiers(s101Identifier);
			var activeConn = _activeConnection;
			var backupConn = _backupConnection;

			if (activeConn != null)
			{
				idsToProcess.ForEach(id => activeConn.WriteUserInfoMessage(id.S101Identifier, message));
			}

			if (backupConn != null)
			{
				idsToProcess.ForEach(id => backupConn.WriteUserInfoMessage(id.S101Identifier, message));
			}
		}

		#endregion

		#region Private Helpers

		/// <summary>
		/// The filtered result is a deferred Where, so each ForEach in the callers enumerates the
		/// kernel's identifiers again.
		/// </summary>
		private IEnumerable<PanelIdentifier> GetPanelIdentifiers(int? s101Identifier)
		{
			if (s101Identifier != null)
			{
				return Connector.Kernel.GetPanelIdentifiers().Where(id => id.S101Identifier == s101Identifier.Value);
			}

			return Connector.Kernel.GetPanelIdentifiers();
		}

		/// <summary>
		/// A null address never counts as connected, so hosts without an address are not excluded
		/// by this check.
		/// </summary>
		private bool IsConnectedTo(IPAddress address)
		{
			if (address == null)
			{
				return false;
			}

			if (!Equals(_activeConnection?.HostAddress, address) && !Equals(_backupConnection?.HostAddress, address))
			{
				return false;
			}

			return true;
		}

		private void FindNewConnection()
		{
			bool tryNext;

			do
			{
				tryNext = false;

				// Before each search, one offline, address-less eligible host is resolved by name,
				// so a host whose IP changed can be found again.
				UpdateFirstOfflineHost();

				if (FindHost())
				{
					// A new connection attempt has been started
					return;
				}

				lock (_sync)
				{
					// Example: at level 2 no primary is eligible, so the level drops to 1 and the
					// method returns. The next call also admits backup hosts; if that fails, the
					// level reaches 0 and, with no connection held, hosts with an address are
					// marked online and the loop retries at 2.
					_hostLevel--;

					if ((_zoneMap != null) && (_hostLevel <= 0) &&
					    (_activeConnection == null) && (_backupConnection == null))
					{
						tryNext = true;

						// mark all hosts as online so that we can continue couting down levels again
						_zoneMap.Hosts.ForEach(host => host.IsOnline = host.Address != null);
						_hostLevel = HostLevelAll;
					}
				}
			} while (tryNext);
		}

		/// <summary>
		/// Attempt to re-establish a connection to the configured primary server host
		/// </summary>
		/// <returns>true if a connection to the host is started</returns>
		private bool FindHost()
		{
			ZoneMember onlineHost = null;

			lock (_sync)
			{
				if (_zoneMap != null)
				{
					// Eligible hosts are online, held by neither slot, not mid-connect, and
					// primary unless the level equals HostLevelBackup. The first in zone-map order
					// wins.
					var onlineHosts = _zoneMap.Hosts.Where(host =>
															host.IsOnline &&
															!IsConnectedTo(host.Address) &&
															!host.IsConnecting &&
															(host.IsPrimary || (_hostLevel == HostLevelBackup)));

					onlineHost = onlineHosts.FirstOrDefault();
				}
			}

			if (onlineHost != null)
			{
				Log.Write("Connecting to {0}", onlineHost.Address);
				var tempConnection = new S101_Connection(Connector);
				// IsConnecting is set before Connect so a concurrent search skips this host; both
				// callbacks clear it.
				onlineHost.IsConnecting = true;
				tempConnection.Connect(onlineHost, () => OnConnected(tempConnection, onlineHost),
					() => OnConnectFailed(onlineHost));
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Attempt to update the first configured primary host such that
		/// it is possible that the host's IP address may not be stable,
		/// as might be the case when a host uses DHCP for their IP.
		/// </summary>
		private void UpdateFirstOfflineHost()
		{
			ZoneMember firstOfflineHost = null;

			// obtain the first offline primary from the zoneMap
			lock (_sync)
			{
				if (_zoneMap != null)
				{
					var offlineHostsToProcess = _zoneMap.Hosts.Where(
						host => !host.IsOnline && host.Address == null && (host.IsPrimary || (_hostLevel == HostLevelBackup)));

					firstOfflineHost = offlineHostsToProcess.FirstOrDefault();
				}
			}

			// attempt to update IP address from host name
			if (firstOfflineHost?.HostName != null)
			{
				Log.Write("Analyzing IP addresses for host '{0}'", firstOfflineHost.HostName);
				// The lookup is IPv4 only, runs outside the lock and blocks the caller; a failed
				// lookup throws to the caller.
				var addresses = Dns.GetHostEntry(firstOfflineHost.HostName, AddressFamily.InterNetwork).AddressList;
				if (addresses.Any()) _zoneMap.UpdateHost(firstOfflineHost.HostName, addresses);
			}
		}

		/// <summary>
		/// One host: Redundant if online, else NoConnection. Two hosts: Redundant only when both
		/// are online, else NotRedundant. Three or more: at least two must be online, and with some
		/// offline the result is Redundant when Connector is connected, else Recovering. Example: 3
		/// hosts, 2 online, not connected gives Recovering, details (2/3).
		/// </summary>
		private void UpdateRedundancyLevel()
		{
			var onlineCount = 0;
			var offlineCount = 0;
			var oldState = RedundancyState;

			var onlineHosts = new List<ZoneMember>();
			var offlineHosts = new List<ZoneMember>();

			lock (_sync)
			{
				if (_zoneMap != null)
				{
					onlineHosts = _zoneMap.Hosts.Where(host => host.IsOnline).ToList();
					offlineHosts = _zoneMap.Hosts.Where(host => !host.IsOnline).ToList();
				}
			}

			onlineCount = onlineHosts.Count();
			offlineCount = offlineHosts.Count();

			// now calculate new Redundancy state
			lock (_sync)
			{
				if (_zoneMap?.Hosts is { Count: > 0 })
				{
					RedundancyStateDetails = $"({onlineCount}/{_zoneMap.Hosts.Count})";

					switch (_zoneMap.Hosts.Count)
					{
						case 1:
							// only one entry in the zone map
							RedundancyState =
								(onlineCount == 1) ? Connector.RedundancyStates.Redundant : Connector.RedundancyStates
									.NoConnection;
							break;
						case 2:
							// only two entries in the zone map
							if (onlineCount <= 1)
							{
								RedundancyState = Connector.RedundancyStates.NotRedundant;
							}
							else
							{
								if (onlineCount == 2)
								{
									RedundancyState = Connector.RedundancyStates.Redundant;
								}
								else
								{
									RedundancyStateDetails = $"...waiting for zone map";
									RedundancyState = Connector.RedundancyStates.Unknown;
								}
							}

							break;
						default: // > 2
							RedundancyState = (onlineCount >= 2)
								? (offlineCount > 0)
									? this.Connector.Connected ? Connector.RedundancyStates.Redundant :
									Connector.RedundancyStates.Recovering
									: Connector.RedundancyStates.Redundant
								: Connector.RedundancyStates.NoConnection;
							break;
					}
				}
				else
				{
					RedundancyStateDetails = $"...waiting for zone map";
					RedundancyState = Connector.RedundancyStates.Unknown;
				}
			}

			// Only changes are logged, so repeated Pokes with a steady state stay quiet.
			if (oldState != RedundancyState)
			{
				Log.Write("RedundancyLevel changed ({0} --> {1})\n", oldState, RedundancyState);
			}
		}

		/// <summary>
		/// The active slot is filled first, a second connection becomes the backup in multi-server
		/// mode, and any extra one is shut down. A new active connection announces its state and
		/// sends a reset for each known panel; its connect time starts Poke's zone-map timeout.
		/// Only a new active connection is reported.
		/// </summary>
		private void OnConnected(S101_Connection connection, ZoneMember host)
		{
			var connectionMade = false;

			lock (_sync)
			{
				if (_activeConnection == null)
				{
					_activeConnection = connection;
					_activeConnection.Protocol = _activeProtocol;
					_activeProtocol.Connection = _activeConnection;
					_activeConnection.WriteConnectionStateMessage(true);
					GetPanelIdentifiers(null).ForEach(id => connection.WriteResetMessage(id.S101Identifier, id.PanelNumber));
					connectionMade = true;

					Log.Write("Active connection established to {0}", _activeConnection.HostAddress);

					_connectedTicks = Time.TickCount;
				}
				else if ((_backupConnection == null) && (!SingleServerMode))
				{
					_backupConnection = connection;
					_backupConnection.Protocol = _backupProtocol;
					_backupProtocol.Connection = _backupConnection;

					Log.Write("Backup connection established to {0}", _backupConnection.HostAddress);
				}
				else
				{
					connection.Shutdown();
				}

				// Cleared on every outcome, so the host becomes eligible again unless
				// IsConnectedTo now excludes it.
				host.IsConnecting = false;
			}

			if (connectionMade)
			{
				Connector.OnMultiServerClientConnected(false);
			}
		}

		/// <summary>
		/// The host stays offline until the level-0 reset in FindNewConnection marks it online
		/// again; the search restarts at once.
		/// </summary>
		private void OnConnectFailed(ZoneMember host)
		{
			lock (_sync)
			{
				host.IsOnline = false;
				host.IsConnecting = false;
			}

			FindNewConnection();
		}

		/// <summary>
		/// The old active connection is shut down, and the backup takes the active slot and the
		/// active protocol and announces its state. The backup slot is left empty for
		/// FindNewConnection to refill, and Connector is told whether a promotion happened, even
		/// when none did.
		/// </summary>
		private void PromoteBackupConnection()
		{
			var promote = false;

			lock (_sync)
			{
				Contract.IsFalse(SingleServerMode, () => new InvalidOperationException("SingleServerMode is on"));

				var active = _activeConnection;
				var backup = _backupConnection;

				if (backup != null)
				{
					promote = true;
					Log.Write("Promoting backup connection ({0}) to active connection", backup.HostAddress);
					active?.Shutdown();
					active = _activeConnection = backup;

					if (active != null)
					{
						active.Protocol = _activeProtocol;
						_activeProtocol.Connection = active;
						active.WriteConnectionStateMessage(true);
						Log.Write("Switched Master Connection to {0}", active.HostAddress);
					}
					_backupConnection = null;
				}
			}

			Connector.OnMultiServerClientConnected(promote);
		}

		/// <summary>
		/// The connection is shut down even when it holds neither slot; true means a slot became
		/// free.
		/// </summary>
		private bool RemoveConnection(S101_Connection connection)
		{
			var removed = false;

			connection.Shutdown();

			lock (_sync)
			{
				if (ReferenceEquals(connection, _activeConnection))
				{
					_activeConnection = null;
					removed = true;
				}

				if (ReferenceEquals(connection, _backupConnection))
				{
					_backupConnection = null;
					removed = true;
				}
			}
			return removed;
		}

		// updates the active and backup connections by comparing
		// those connections against the updated zoneMap.

		private int CheckConnectionsAgainstZoneMap()
		{
			// Runs with _sync held by ReadZoneMap. Example: both slots dropped returns 3, the
			// active slot alone returns 1.
			var result = 0; // used to notify caller which connection was removed, if any

			if (_activeConnection != null)
			{
				result |= CheckConnection(_activeConnection) ? CONNECTION_ACTIVE : 0;
			}

			if (_backupConnection != null)
			{
				result |= CheckConnection(_backupConnection) ? CONNECTION_BACKUP : 0;
			}

			return result;
		}

		/// <summary>
		/// A connection is kept while its address maps to an online host; true is returned only
		/// when removing it freed a slot.
		/// </summary>
		private bool CheckConnection(S101_Connection connection)
		{
			var host = _zoneMap[connection.HostAddress];

			if (host == null || !host.IsOnline)
			{
				if (RemoveConnection(connection))
				{
					Log.Write("Dropped connection to {0}", connection.HostAddress);
					return true;
				}
			}

			return false;
		}

		#endregion

		#region Member Variables

		private readonly object _sync = new object();

		private readonly S101_ActiveProtocol _activeProtocol;
		private readonly S101_Protocol _backupProtocol;

		private S101_Connection _activeConnection;

		private S101_Connection _backupConnection;

		private ZoneMap _zoneMap;

		private bool _started;

		/// <summary>
		/// Search stage: HostLevelAll (2) admits primaries, HostLevelBackup (1) admits any host,
		/// and 0 with no connection held resets host flags; Start and ReadZoneMap set it back to 2.
		/// </summary>
		private int _hostLevel;

		// This is used to support our ability to identify a connection has been established but that the
		// reported Zone map is incorrect; this will help us detect the scenario and will
		// initiate a more rapid scan for an alternative connection.  After closing the bad connection, it
		// is possible that a new and good connection could still come online within the 30 seconds
		// allowance.

		private int _connectedTicks;
		private bool _zoneMapReceived;

		/// <summary>
		/// Compared against Time.TickCount differences; Poke's log message reports it as 30
		/// seconds.
		/// </summary>
		private const int AllowableInitialZoneMapReceived = 30000;

		private const int CONNECTION_ACTIVE = (1 << 0);

		private const int CONNECTION_BACKUP = (1 << 1);

		private const int HostLevelAll = 2;
		private const int HostLevelBackup = 1;

		#endregion
	}
}
