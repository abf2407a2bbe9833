using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

using vsmPanel.Lib.Drawing;

namespace vsmPanel.Discovery
{
	public class DiscoverableHost : IDisposable
	{
		private static DiscoverableHost[] s_instances;

		private IDataExchange _backingStore;
		private ITextSink _debugOut;
		private ITextSink _logOut;
		private Socket _socket;
		private object _sync = new object();
		private NicInformation _nicInfo;
		private byte[] _txBuffer;
		private GCHandle _txBufferHandle;
		unsafe private byte* _pTxBuffer;
		private byte[] _rxBuffer;
		private GCHandle _rxBufferHandle;
		unsafe private byte* _pRxBuffer;
		private byte[] _categoryBuffer;
		private Timer _timer;

		public readonly Lib.WeakEvent<ErrorArgs> ErrorWeakEvent = new Lib.WeakEvent<ErrorArgs>();

		unsafe private DiscoverableHost(NicInformation nicInfo, IDataExchange backingStore, ITextSink debugOut, ITextSink logOut)
		{
			Lib.Tools.ThrowIfNull(nicInfo, "nicInfo");
			Lib.Tools.ThrowIfNull(backingStore, "backingStore");
			_debugOut = debugOut;
			_logOut = logOut;
			_nicInfo = nicInfo;
			_backingStore = backingStore;

			_txBuffer = new byte[1024];
			_txBufferHandle = GCHandle.Alloc(_txBuffer, GCHandleType.Pinned);
			_pTxBuffer = (byte*)_txBufferHandle.AddrOfPinnedObject();

			_rxBuffer = new byte[2048];
			_rxBufferHandle = GCHandle.Alloc(_rxBuffer, GCHandleType.Pinned);
			_pRxBuffer = (byte*)_rxBufferHandle.AddrOfPinnedObject();
		}

		~DiscoverableHost()
		{
			Dispose();
		}

		public event EventHandler<ErrorArgs> Error
		{
			add { ErrorWeakEvent.Add(value); }
			remove { ErrorWeakEvent.Remove(value); }
		}

		protected virtual void OnError(ErrorArgs oArgs)
		{
			ErrorWeakEvent.Raise(this, oArgs);
		}

		public static void Create(IDataExchange backingStore, EventHandler<ErrorArgs> errorHandler, ITextSink debugOut, ITextSink logOut)
		{
			try
			{
				// get all NICs eligible for discovery
				s_instances = GatherNicInformation()
					.Where(nicInfo => nicInfo.MacAddress.Length == 6)
					.Select(nicInfo => new DiscoverableHost(nicInfo, backingStore, debugOut, logOut))
					.ToArray();
				// initialize the UDP sockets on each NIC
				foreach (DiscoverableHost discoverableHost in s_instances)
				{
					discoverableHost.Error += errorHandler;
					lock (discoverableHost._sync)
					{
						if (discoverableHost.Initialize())
						{
							// be nice and announce
							discoverableHost.DefaultResponse(0xff);
							discoverableHost.SendDatagram(IPAddress.Broadcast, false);
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (debugOut != null)
					debugOut.Print("Error in DiscoverableHost.Create: {0}", ex);
			}
		}

		/// <remarks>Not thread safe.</remarks>
		public static void Release()
		{
			if (s_instances != null)
			{
				foreach (DiscoverableHost discoverableHost in s_instances)
				{
					lock (discoverableHost._sync)
					{
						discoverableHost.Dispose();
					}
				}
				s_instances = null;
			}
		}

		public static void SendUpdate(IEnumerable<CategorizedFieldInfos> fieldCategories)
		{
			if (s_instances != null)
			{
				Lib.Tools.ThrowIfNull(fieldCategories, "fieldCategories");
				// put fields in discovery packages, send 'em
				foreach (DiscoverableHost discoverableHost in s_instances)
				{
					lock (discoverableHost._sync)
					{
						discoverableHost.SendDifferentialPackage(fieldCategories);
					}
				}
			}
		}

		private bool Initialize()
		{
			// dispose old socket
			if (_socket != null)
			{
				Lib.Tools.Try(() => _socket.Shutdown(SocketShutdown.Both));
				Lib.Tools.Try(() => _socket.Close());
				_socket = null;
			}
			// get matching NIC
			NicInformation nicInfo = GatherNicInformation(_nicInfo);
			if (nicInfo != null)
			{
				// bind to NIC address and discovery port
				IPEndPoint localEP = new IPEndPoint(nicInfo.Address, 50233);

				try
				{
					_socket = new Socket(localEP.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
					_socket.EnableBroadcast = true;
					_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 0x10000);
					_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
					_socket.Bind(localEP);

					// go read
					EndPoint remoteEP = new IPEndPoint(nicInfo.Address, 0);
					_socket.BeginReceiveFrom(_rxBuffer, 0, _rxBuffer.Length, SocketFlags.None, ref remoteEP, ReceiveCallback, _socket);
					_nicInfo = nicInfo;
					return true;
				}
				catch (SocketException ex)
				{
					OnError(new ErrorArgs(ex));
				}
			}
			return false;
		}

		/// <summary>
		/// When e.g. a static IP address is changed, we can no longer receive discovery requests for the old address,
		/// so we need to re-initialze the socket for the new address.
		/// </summary>
		private void InitializeTimer_Tick(object state)
		{
			lock (_sync)
			{
				if (Initialize())
				{
					Tuple<byte, IPAddress, bool> args = (Tuple<byte, IPAddress, bool>)state;
					// ok, got it
					DefaultResponse(args.Item1);
					SendDatagram(args.Item2, args.Item3);
					SendTypeInfos(args.Item1, args.Item2, args.Item3);
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
					}
				}
			}
		}

		unsafe private void ReceiveCallback(IAsyncResult result)
		{
			EndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
			Socket socket = (Socket)result.AsyncState;
			try
			{
				int length = socket.EndReceiveFrom(result, ref remoteEP);
				if (length > 0 && ValidateRequest(length))
				{
					IPAddress remoteAddress = ((IPEndPoint)remoteEP).Address;
					ushort flags = *(ushort*)(_pRxBuffer + 14);
					if ((flags & 1) == 0)
						remoteAddress = IPAddress.Broadcast;
					bool bothPortsFlag = (flags & 2) == 0;
					bool bRespond = false;

					switch ((Message)_rxBuffer[7])
					{
						case Message.GetProperties:
							lock (_sync) // avoid sending a response while we may be installing a new IP address
							{
								if (_nicInfo != null)
								{
									DefaultResponse(_rxBuffer[2]);
									SendDatagram(remoteAddress, bothPortsFlag);
									bRespond = true;
								}
							}
							break;
						case Message.SetProperties:
							IEnumerable<FieldInfo> fields = ReadFields(_pRxBuffer + 20);
							NicInformation nicInfo2 = _nicInfo.Clone() as NicInformation;
							bool bConfigureIP = false;
							foreach (FieldInfo field in fields)
							{
								switch (field.Id)
								{
									case FieldId.MSHNET_DHCP:
										nicInfo2.IsDhcpEnabled = (bool)field.Value;
										bConfigureIP = true;
										break;
									case FieldId.MSHNET_IPADDR:
										nicInfo2.Address = (IPAddress)field.Value;
										bConfigureIP = true;
										break;
									case FieldId.MSHNET_IPMASK:
										nicInfo2.AddressMask = (IPAddress)field.Value;
										bConfigureIP = true;
										break;
									case FieldId.MSHNET_GATEWAY:
										nicInfo2.GatewayAddress = (IPAddress)field.Value;
										bConfigureIP = true;
										break;
								}
							}
							lock (_sync) // avoid sending a response while we may be installing a new IP address
							{
								// change IP address?
								if (bConfigureIP)
								{
									try
									{
										if (NetworkInterfaceConfiguration.ConfigureNic(nicInfo2, _logOut) == NicResult.RebootRequired)
											SystemTools.Reboot();
									}
									catch (Exception ex)
									{
										OnError(new ErrorArgs(ex));
									}
									if (!Initialize())
									{
										// Only 1 per second until we get the new IP address
										_timer = new Timer(InitializeTimer_Tick, Tuple.Create<byte, IPAddress, bool>(_rxBuffer[2], remoteAddress, bothPortsFlag), 500, 1000);
									}
									socket = null; // don't start receiving on this socket
								}
							}
							// update corresponding fields
							_backingStore.NotifyFields(fields);
							// respond
							lock (_sync) // avoid sending a response while we may be installing a new IP address
							{
								if (_nicInfo != null && socket != null)
								{
									DefaultResponse(_rxBuffer[2]);
									SendDatagram(remoteAddress, bothPortsFlag);
									bRespond = true;
								}
							}
							break;
						case Message.RequestTypeInfo:
							lock (_sync) // avoid sending a response while we may be installing a new IP address
							{
								SendTypeInfos(_pRxBuffer[2], remoteAddress, bothPortsFlag);
							}
							break;
						case Message.ResetDevice:
							_backingStore.ResetDevice();
							break;
					}
					if (bRespond)
					{
						lock (_sync) // avoid sending a response while we may be installing a new IP address
						{
							SendTypeInfos(_pRxBuffer[2], remoteAddress, bothPortsFlag);
						}
					}
				}
			}
			catch (SocketException ex)
			{
				OnError(new ErrorArgs(ex));
			}
			catch (ObjectDisposedException)
			{
			}
			if (socket != null)
			{
				try
				{
					// get next request
					socket.BeginReceiveFrom(_rxBuffer, 0, _rxBuffer.Length, SocketFlags.None, ref remoteEP, ReceiveCallback, socket);
				}
				catch (ObjectDisposedException)
				{
					// this socket has been disposed off, so we're done
				}
			}
		}

		unsafe private void SendTypeInfos(byte transactionId, IPAddress remoteAddress, bool bothPortsFlag)
		{
			// request for info about the fields we have
			IEnumerable<FieldTypeInfo> typeInfos = _backingStore.EnquireTypes();
			if (typeInfos != null)
			{
				_categoryBuffer = null;
				byte* ptr = NewPackage(transactionId, PackageFlags.TypeInfo);
				ptr = WriteTypeInfo(ptr, typeInfos);
				FinishPackage(ptr, false);
				SendDatagram(remoteAddress, bothPortsFlag);
			}
		}

		unsafe private bool ValidateRequest(int length)
		{
			// { 0xAC 0xDC t<1..255> (t^0x23) length:16 flags CC*6 00H }
			if (_pRxBuffer[0] == 0xAC && _pRxBuffer[1] == 0xDC && _pRxBuffer[2] > 0 && _pRxBuffer[3] == (_pRxBuffer[2] ^ 0x23)
					&& *((ushort*)(_pRxBuffer+4)) == length && _pRxBuffer[6] >= 16)
			{
				if (_pRxBuffer[8] == 0xff && _pRxBuffer[9] == 0xff && _pRxBuffer[10] == 0xff
					&& _pRxBuffer[11] == 0xff && _pRxBuffer[12] == 0xff && _pRxBuffer[13] == 0xff || CompareBytes(_nicInfo.MacAddress, _pRxBuffer + 8) == 0)
				{
					byte checksum = 0;
					for (int i = 0; i < length - 1; ++i)
						checksum += _pRxBuffer[i];
					if (checksum == _pRxBuffer[length - 1])
						return true;
				}
			}
			return false;
		}

		unsafe private byte* NewPackage(byte uTransactionID, PackageFlags fFlags)
		{
			if ((fFlags & PackageFlags.Complete) != 0)
			{
				_categoryBuffer = null;
			}

			// init tx buffer with header: 0xBC 0xEC t<0..255> (t^0x43) length:16 flags
			Array.Clear(_txBuffer, 0, _txBuffer.Length);
			_pTxBuffer[0] = 0xBC;
			_pTxBuffer[1] = 0xEC;
			_pTxBuffer[2] = uTransactionID;
			_pTxBuffer[3] = (byte)(uTransactionID ^ 0x43);
			*((short*)(_pTxBuffer+4)) = 0;
			_pTxBuffer[6] = 19; // header+main field = 19 bytes
			*((PackageFlags*)(_pTxBuffer+7)) = fFlags;
			
			if ((fFlags & PackageFlags.Complete) != 0)
			{
				return _pTxBuffer + 9; // return ptr after method/flags
			}
			else
			{
				// { 0x0 0x7 0x0 0x2 CC CC CC CC CC CC } -> mac address

				return EnterMacAddress(_pTxBuffer + 9, FieldId.MSHNET_MACADDR, FieldFlags.ReadOnly, _nicInfo.MacAddress, null);
			}
		}

		unsafe private void FinishPackage(byte* pPosition, bool bSend)
		{
			*pPosition++ = 0;
			ushort uPackageLength = (ushort)(pPosition - _pTxBuffer);
			*((ushort*)(_pTxBuffer+4)) = (ushort)(uPackageLength+1);
			byte checksum = 0;
			for (int i = 0; i < uPackageLength; ++i)
			{
				checksum += _pTxBuffer[i];
			}
			*pPosition = checksum; // checksum (1 byte)

			if (bSend)
			{
				SendDatagram(IPAddress.Broadcast, false); // always non-directional discovery message
			}
		}

		unsafe private void SendDatagram(IPAddress address, bool bBothPorts)
		{
			int nLength = *((ushort*)(_pTxBuffer + 4));
			Socket socket = _socket;
			if (nLength > 0 && socket != null)
			{
				try
				{
					// send to data exchange port
					if (bBothPorts)
					{
						socket.SendTo(_txBuffer, nLength, SocketFlags.None, new IPEndPoint(address, 50233));
					}
					// always send to discovery host port
					socket.SendTo(_txBuffer, nLength, SocketFlags.None, new IPEndPoint(address, 50232));
				}
				catch (SocketException ex)
				{
					OnError(new ErrorArgs(ex));
				}
			}
		}

		unsafe private byte* CheckPackage(byte* pBuffer, FieldFlags nextFlags)
		{
			// is the buffer full half-way and next field is not a child field and not literal?
			if (pBuffer - _pTxBuffer >= _txBuffer.Length/2 && (nextFlags & FieldFlags.Child) == 0 && (nextFlags & FieldFlags.Literal) == 0)
			{
				// flush buffer by starting a new package, same transaction id
				FinishPackage(pBuffer, true); // pBuffer points at missing checksum byte now

				// .. and add a new package header, repeated flags
				pBuffer = NewPackage(_pTxBuffer[2], (PackageFlags)(_pTxBuffer[7] & ~(int)PackageFlags.Complete));
				// repeat last custom metadata field (category)
				if (_categoryBuffer != null && (_pTxBuffer[7] & (int)PackageFlags.TypeInfo) == 0)
				{
					Marshal.Copy(_categoryBuffer, 0, (IntPtr)pBuffer, _categoryBuffer.Length);
					pBuffer += _categoryBuffer.Length;
				}
			}
			return pBuffer;
		}

		unsafe private byte* EnterByte(byte* pBuffer, byte uFieldId, FieldFlags flags, byte uData, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, data:1 }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.Byte);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data:
			*p = uData;
			p++;

			byte uFieldLength = (byte)(p - pBuffer);
			pBuffer[2] = uFieldLength;

			if (uFieldId == FieldId.MSHNET_CATEGORY)
			{
				_categoryBuffer = TakeBytes(pBuffer, uFieldLength); // remember last category metadata field
			}
			return p;
		}

		unsafe private byte* EnterWord(byte* pBuffer, byte uFieldId, FieldFlags flags, ushort uData, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, data:2 }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.Word);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data:
			*((ushort*)p) = uData;
			p += 2;

			pBuffer[2] = (byte)(p - pBuffer);
			return p;
		}

		unsafe private byte* EnterDword(byte* pBuffer, byte uFieldId, FieldFlags flags, uint uData, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, data:4 }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.Dword);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data:
			*((int*)p) = (int)uData;
			p += 4;

			pBuffer[2] = (byte)(p - pBuffer);
			return p;
		}

		// field type 4, byte encoding in tx buffer:
		//  { { i, BSTR, 0, f, n:s, { length: c, chars: c[length] } } }
		unsafe private byte* EnterString(byte* pBuffer, byte uFieldId, FieldFlags flags, string data, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, data:str }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.String);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data field, no longer than the one-byte field length can still count:
			p = EnterString(p, data, Math.Max(0, byte.MaxValue - 1 - (int)(p - pBuffer)));

			byte uFieldLength = (byte)(p - pBuffer);
			pBuffer[2] = uFieldLength;

			if (uFieldId == FieldId.MSHNET_CATEGORY)
			{
				_categoryBuffer = TakeBytes(pBuffer, uFieldLength); // remember last category metadata field
			}
			return p;
		}

		// field type 5, byte encoding in tx buffer:
		//  { { i, IP, 0, f, n:s, { byte x 4 } } }
		unsafe private byte* EnterIPAddress(byte* pBuffer, byte uFieldId, FieldFlags flags, IPAddress data, string fieldName)
		{
			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.IPAddress);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data:
			int i;
			if (data != null)
			{
				byte[] adr = data.GetAddressBytes();
				i = (adr[3] << 24) | (adr[2] << 16) | (adr[1] << 8) | (adr[0]);
			}
			else
			{
				i = 0;
			}
			*((int*)p) = i;
			p += 4;

			pBuffer[2] = (byte)(p - pBuffer);
			return p;
		}

		// field type 6, byte encoding in tx buffer:
		//  { { i, MAC, 0, f, n:s, { byte x 6 } } }
		unsafe private byte* EnterMacAddress(byte* pBuffer, byte uFieldId, FieldFlags flags, byte[] data, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, 6 bytes }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.MacAddress);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			Marshal.Copy(data, 0, (IntPtr)p, 6);
			p += 6;

			pBuffer[2] = (byte)(p - pBuffer);
			return p;
		}

		// field type 7, byte encoding in tx buffer:
		//  { { i, BOOL, 0, f, n:s, flag:1 } } }
		unsafe private byte* EnterBool(byte* pBuffer, byte uFieldId, FieldFlags flags, bool bData, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, data:1 }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.Bool);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data:
			*p = (byte)(bData ? 1 : 0);
			p++;

			pBuffer[2] = (byte)(p - pBuffer);
			return p;
		}

		// field type 8, byte encoding in tx buffer:
		//  { { i, ENUM, 0, f, n:s, data:1 } }
		unsafe private byte* EnterEnum(byte* pBuffer, byte uFieldId, FieldFlags flags, byte uData, string fieldName)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, data:1 }

			pBuffer = CheckPackage(pBuffer, flags);

			byte* p = pBuffer;
			*p++ = uFieldId;
			*p++ = (byte)(FieldType.Enum);
			*p++ = 0; // field length will be entered later
			*p++ = (byte)flags;
			if (FieldId.IsCustom(uFieldId)) // fields with names
			{
				p = EnterString(p, fieldName);
			}
			// data:
			*p = uData;
			p++;

			pBuffer[2] = (byte)(p - pBuffer);
			return p;
		}

		// color as dword field, argb:4
		unsafe private byte* EnterColor32bpp(byte* pBuffer, byte uFieldId, FieldFlags flags, ColorArgb data, string fieldName)
		{
			// will be traeted as dword and rendered as color swatch
			return EnterDword(pBuffer, uFieldId, FieldFlags.Button | flags, (uint)data.Argb, fieldName);
		}

		// zero argument: reference (field can be deleted or changed completely)
		unsafe private byte* EnterFieldRef(byte* pBuffer, byte uFieldId)
		{
			return EnterByte(pBuffer, uFieldId, 0, 0, string.Empty);
		}

		// non-zero argument: reference-like (field cannot be deleted from control panel, may or may not be changed completely)
		unsafe private byte* EnterFieldRefLike(byte* pBuffer, byte uFieldId, byte uArchetypeFieldId)
		{
			// uArchetypeFieldId nonzero -> looks like uArchetypeFieldId, but it's different
			return EnterByte(pBuffer, uFieldId, 0, uArchetypeFieldId, string.Empty);
		}

		// field id 0xfd, byte encoding in tx buffer:
		//  { { LITERAL, 1, c, n:s } }
		unsafe private byte* EnterLiteral(byte* pBuffer, byte uValue, string name)
		{
			// byte arrangement: { id, type, length:8, flags, name:str, number_value:1 }
			return EnterByte(pBuffer, 0xfd, FieldFlags.Literal, uValue, name);
		}

		// read field encoding in rx buffer:
		//  { { i, data:n } }
		unsafe private byte* ReadField(byte* pBuffer, out FieldInfo fieldInfo)
		{
			FieldType fieldType = (FieldType)pBuffer[1];
			byte* p = pBuffer + 4;
			object obj;

			// the value must fit within the field length
			int dataLength = pBuffer[2] - 4;
			int minLength;
			switch (fieldType)
			{
				case FieldType.Bool:
				case FieldType.Byte:
				case FieldType.Enum:
					minLength = 1;
					break;
				case FieldType.Word:
					minLength = 2;
					break;
				case FieldType.Dword:
				case FieldType.IPAddress:
					minLength = 4;
					break;
				case FieldType.MacAddress:
					minLength = 6;
					break;
				case FieldType.String:
					minLength = dataLength > 0 ? 1 + *p : 1;
					break;
				default:
					minLength = 0;
					break;
			}
			if (dataLength < minLength)
			{
				fieldInfo = null;
				return pBuffer + pBuffer[2]; // advance to next field
			}

			switch (fieldType)
			{
				case FieldType.Bool:
					obj = *p != 0;
					break;
				case FieldType.Byte:
					obj = *p;
					break;
				case FieldType.Dword:
					obj = *((uint*)p);
					break;
				case FieldType.Enum:
					obj = *p;
					break;
				case FieldType.IPAddress:
					obj = IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", *p, p[1], p[2], p[3]));
					break;
				case FieldType.MacAddress:
					obj = TakeBytes(p, 6);
					break;
				case FieldType.String:
					obj = CopyBSTR(p);
					break;
				case FieldType.Word:
					obj = *((ushort*)p);
					break;
				default:
					obj = null;
					OnError(new ErrorArgs(new Exception(String.Format("Unknown Discovery field type: {0}!", fieldType))));
					break;
			}

			fieldInfo = obj != null ? new FieldInfo((FieldType)pBuffer[1], *pBuffer, (FieldFlags)pBuffer[3], null, obj) : null;

			return pBuffer + pBuffer[2]; // advance to next field
		}

		unsafe private IEnumerable<FieldInfo> ReadFields(byte* pBuffer)
		{
			List<FieldInfo> fields = new List<FieldInfo>();
			byte* pEnd = _pRxBuffer + *((ushort*)(_pRxBuffer + 4)) - 1; // checksum byte ends the fields
			byte* p = pBuffer;
			while (p < pEnd && *p != 0)
			{
				// field header is 4 bytes, and the whole field must lie within the received package
				if (pEnd - p < 4 || p[2] < 4 || p[2] > pEnd - p)
					break;
				FieldInfo field;
				p = ReadField(p, out field);
				if (field != null)
					fields.Add(field);
			}
			return fields;
		}

		// write fields
		unsafe private byte* WriteFields(byte* pBuffer, CategorizedFieldInfos fieldInfos)
		{
			byte* p = pBuffer;

			// Category can be called out by either name or ID.
			if (fieldInfos.CategoryName != null)
				p = EnterString(p, FieldId.MSHNET_CATEGORY, 0, fieldInfos.CategoryName, null);
			else
				p = EnterByte(p, FieldId.MSHNET_CATEGORY, 0, fieldInfos.CategoryId, null);
			foreach (FieldInfo field in fieldInfos.Fields)
			{
				if (FieldId.IsCustom(field.Id) && String.IsNullOrEmpty(field.Name)) // fields with names
				{
					throw new ArgumentException("name must not be null or empty for a custom field id");
				}
				switch (field.Type)
				{
					case FieldType.Bool:
						p = EnterBool(p, field.Id, field.Flags, (bool)field.Value, field.Name);
						break;
					case FieldType.Byte:
						p = EnterByte(p, field.Id, field.Flags, (byte)field.Value, field.Name);
						break;
					case FieldType.Dword:
						p = EnterDword(p, field.Id, field.Flags, (uint)field.Value, field.Name);
						break;
					case FieldType.Enum:
						p = EnterEnum(p, field.Id, field.Flags, (byte)field.Value, field.Name);
						break;
					case FieldType.IPAddress:
						p = EnterIPAddress(p, field.Id, field.Flags, (IPAddress)field.Value, field.Name);
						break;
					case FieldType.MacAddress:
						p = EnterMacAddress(p, field.Id, field.Flags, (byte[])field.Value, field.Name);
						break;
					case FieldType.String:
						p = EnterString(p, field.Id, field.Flags, (string)field.Value, field.Name);
						break;
					case FieldType.Word:
						p = EnterWord(p, field.Id, field.Flags, (ushort)field.Value, field.Name);
						break;
					default:
						throw new Exception("Unknown Discovery field type!");
				}
			}

			return p;
		}

		// write type infos
		unsafe private byte* WriteTypeInfo(byte* pBuffer, IEnumerable<FieldTypeInfo> typeInfos)
		{
			byte* p = pBuffer;

			foreach (FieldTypeInfo typeInfo in typeInfos)
			{
				p = EnterFieldRef(p, typeInfo.FieldId);
				foreach (var pair in typeInfo.Literals)
				{
					p = EnterLiteral(p, pair.Item2, pair.Item1);
				}
			}

			return p;
		}

		unsafe private void DefaultResponse(byte transactionId)
		{
			byte* p = NewPackage(transactionId, PackageFlags.Complete); // first invalidate all fields

			// { 255, 1, .., 01H }  -> device class category
			p = EnterByte(p, FieldId.MSHNET_CATEGORY, 0, 1, null);

			// { 1, 1, 128, 4, 128 }  "class id" -> dev class
			p = EnterByte(p, FieldId.MSHNET_CLASSID, FieldFlags.ReadOnly, 128, null);

			// { 2, 1, 128, 4, 4 }  "class version" -> dev prot.v
			p = EnterByte(p, FieldId.MSHNET_CLASSVERSION, FieldFlags.ReadOnly, 4, null);

			// { 3, 1, 128, 4, 128 }  "product id" -> manufacturer
			p = EnterByte(p, FieldId.MSHNET_PRODUCTID, FieldFlags.ReadOnly, _backingStore.SoftwareId, null);

			// { 4, 2, 128, 4, 0 }  "product version" -> sw rev
			p = EnterWord(p, FieldId.MSHNET_PRODUCTVERSION, FieldFlags.ReadOnly, 0, null);

			// "product name" -> device moniker
			p = EnterString(p, FieldId.MSHNET_PRODUCTNAME, (FieldFlags)1, _backingStore.Moniker, null);

			// software version
			p = EnterWord(p, FieldId.MSHNET_PRODUCTREVISION, FieldFlags.ReadOnly | FieldFlags.Hex, _backingStore.SoftwareVersion, null);

			// ip fields are read-only in DHCP mode
			FieldFlags ipFlags = (_nicInfo.IsDhcpEnabled ? FieldFlags.ReadOnly : 0);

			// { 255, 1, 02H, .. } -> network category
			p = EnterByte(p, FieldId.MSHNET_CATEGORY, 0, 2, null);

			// -> mac address
			p = EnterMacAddress(p, FieldId.MSHNET_MACADDR, FieldFlags.ReadOnly, _nicInfo.MacAddress, null);

			// -> ip address
			p = EnterIPAddress(p, FieldId.MSHNET_IPADDR, ipFlags, _nicInfo.Address, null);

			// -> ip address subnet mask
			p = EnterIPAddress(p, FieldId.MSHNET_IPMASK, ipFlags, _nicInfo.AddressMask, null);

			// -> ip address name
			p = EnterString(p, FieldId.MSHNET_DNSNAME, (FieldFlags)1, Dns.GetHostName(), null);

			// -> DHCP flag
			p = EnterBool(p, FieldId.MSHNET_DHCP, 0, _nicInfo.IsDhcpEnabled, null);

			// -> ip address gateway
			p = EnterIPAddress(p, FieldId.MSHNET_GATEWAY, ipFlags, _nicInfo.GatewayAddress, null);

			// { 255, 1, 03H, .. } -> software category
			p = EnterByte(p, FieldId.MSHNET_CATEGORY, 0, 3, null);

			// -> location
			p = EnterString(p, FieldId.MSHNET_LOCATION, 0, _backingStore.Location, null);

			// -> comment
			p = EnterString(p, FieldId.MSHNET_COMMENT, 0, _backingStore.Comment, null);

			// server-specific fields
			IEnumerable<CategorizedFieldInfos> fields = _backingStore.EnquireFields();
			if (fields != null)
			{
				foreach (CategorizedFieldInfos fieldCategory in fields)
				{
					p = WriteFields(p, fieldCategory);
				}
			}

			// done
			FinishPackage(p, false);
			_categoryBuffer = null;
		}

		unsafe private void SendDifferentialPackage(IEnumerable<CategorizedFieldInfos> fieldCategories)
		{
			if (_nicInfo != null)
			{
				byte* p = NewPackage(255, 0);

				foreach (CategorizedFieldInfos fieldCategory in fieldCategories)
				{
					p = WriteFields(p, fieldCategory);
				}

				FinishPackage(p, true);
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		void DebugOut(string str)
		{
			if (_debugOut != null)
				_debugOut.Print(str);
		}

		[System.Diagnostics.Conditional("DEBUG")]
		void DebugOut(string format, params object[] args)
		{
			if (_debugOut != null)
				_debugOut.Print(format, args);
		}

		unsafe private static byte* EnterString(byte* pBuffer, string str, int maxLength = byte.MaxValue)
		{
			if (str != null)
			{
				byte uLength = (byte)Math.Min(str.Length, maxLength);
				*pBuffer++ = uLength;
				for (int i = 0; i < uLength; ++i)
				{
					*pBuffer++ = (byte)str[i];
				}
			}
			else
			{
				*pBuffer = 0;
				++pBuffer;
			}
			return pBuffer;
		}

		unsafe private static byte[] TakeBytes(byte* pBuffer, int count)
		{
			byte[] bData = new byte[count];
			for (int i = 0; i < count; ++i)
			{
				bData[i] = *pBuffer++;
			}
			return bData;
		}

		unsafe private static int CompareBytes(byte[] bytes, byte* ptr)
		{
			for (int i = 0; i < bytes.Length; ++i)
			{
				if (bytes[i] != *ptr)
					return bytes[i] - *ptr;
				++ptr;
			}
			return 0;
		}
		
		unsafe private static string CopyBSTR(byte* pBSTR)
		{
			byte uLength = *pBSTR++;
			byte[] bytes = TakeBytes(pBSTR, uLength);
			return Encoding.ASCII.GetString(bytes);
		}
		
		static private NicInformation GatherNicInformation(NicInformation nicInfo)
		{
			return GatherNicInformation().Where(info => Lib.Tools.ArrayCompareDeep(info.MacAddress, nicInfo.MacAddress) == 0).FirstOrDefault();
		}

		static private IEnumerable<NicInformation> GatherNicInformation()
		{
			NetworkInterface[] nifs = NetworkInterface.GetAllNetworkInterfaces();
			foreach (NetworkInterface nif in nifs)
			{
				NicInformation nicInfo = null;
				try
				{
					IPInterfaceProperties properties = nif.GetIPProperties();
					IPv4InterfaceProperties ipv4Config = properties.GetIPv4Properties();
					UnicastIPAddressInformation address = properties.UnicastAddresses.Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork)
						.Where(addr => addr.IPv4Mask != null && addr.IPv4Mask != IPAddress.Any).FirstOrDefault();
					if (address != null && ipv4Config != null)
					{
						byte[] mac = nif.GetPhysicalAddress().GetAddressBytes();
						if (mac.Length == 6)
						{
							nicInfo = new NicInformation(mac)
							{
								Address = address.Address,
								AddressMask = address.IPv4Mask,
								GatewayAddress = properties.GatewayAddresses.Select(gatewayAddress => gatewayAddress.Address).FirstOrDefault(),
								// only Windows tells the DHCP state; elsewhere reading it throws and the NIC would be skipped
								IsDhcpEnabled = OperatingSystem.IsWindows() && ipv4Config.IsDhcpEnabled
							};
						}
					}
				}
				catch
				{ }
				if (nicInfo != null)
					yield return nicInfo;
			}
		}

		unsafe public void Dispose()
		{
			if (_timer != null)
			{
				_timer.Dispose();
				_timer = null;
			}
			if (_socket != null)
			{
				Lib.Tools.Try(() => _socket.Shutdown(SocketShutdown.Both));
				Lib.Tools.Try(() => _socket.Close());
				_socket = null;
			}
			if (_pTxBuffer != null)
			{
				_txBufferHandle.Free();
				_pTxBuffer = null;
			}
			if (_pRxBuffer != null)
			{
				_rxBufferHandle.Free();
				_pRxBuffer = null;
			}
		}

		public class ErrorArgs : EventArgs
		{
			public ErrorArgs(Exception exception)
			{
				Exception = exception;
			}

			public Exception Exception { get; private set; }
		}
	}
}
