/*
 * Cursor over a byte buffer of length-prefixed records, all fields read in machine byte order
 * through pointer casts. Each record starts with a ten-byte header: total record length (int),
 * flags (ushort), content id (short) and value type (ushort). Value getters decode the data after
 * the header at DataPosition, returning zero or empty when the record has no data. A container's
 * data begins with its extent including children, then an identifier type and identifier. The copy
 * constructor scopes a new reader to that extent; Next steps over one record into the children,
 * and NextSibling skips a whole container or leaf.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Transport
{
  public class ExpressReader
  {
    protected const int HeaderLength = 10;
    protected byte[] _data;
    /// <summary>
    /// Absolute end offset of this reader's window in _data, not a count: the start index plus the
    /// length.
    /// </summary>
    protected int _dataLength;
    /// <summary>
    /// -1 means no marker has been set, and RewindToMarker then does nothing.
    /// </summary>
    protected int _markerPosition = -1;
    protected int _position;

    public ExpressReader(byte[] aData, int nIndex, int nLength)
    {
      _data = aData;
      _position = nIndex;
      _dataLength = nIndex + nLength;
    }

    /// <summary>
    /// Shares the buffer and starts on the peer's current record, normally a container header. The
    /// window ends at that position plus ContentLength, so a container at 40 with content length 60
    /// gives a window up to 100. The marker is not copied.
    /// </summary>
    public ExpressReader(ExpressReader oPeer)
    {
      _data = oPeer._data;
      _position = oPeer._position;
      _dataLength = _position + oPeer.ContentLength;
    }

    public unsafe int Length
    {
      get
      {
        CheckRange(_position, sizeof(int));
        fixed (byte* pData = &_data[_position])
          return *(int*)pData;
      }
    }

    public unsafe ushort Flags
    {
      get
      {
        CheckRange(_position + 4, sizeof(ushort));
        fixed (byte* pData = &_data[_position + 4])
          return *(ushort*)pData;
      }
    }

    public unsafe EExpress ContentId
    {
      get
      {
        CheckRange(_position + 6, sizeof(short));
        fixed (byte* pData = &_data[_position + 6])
          return (EExpress)(*(short*)pData);
      }
    }

    public unsafe EExpress Type
    {
      get
      {
        CheckRange(_position + 8, sizeof(ushort));
        fixed (byte* pData = &_data[_position + 8])
          return (EExpress)(*(ushort*)pData);
      }
    }

    public int DataPosition => _position + HeaderLength;

    /// <summary>
    /// True once fewer than a full ten-byte header remains in the window, for example position 95
    /// with window end 100.
    /// </summary>
    public bool Eof => (_dataLength - _position) < HeaderLength;

    public bool IsContainer => Type == EExpress.eeExpressType_Container;

    /// <summary>
    /// Zero for leaves and for containers whose record is only a header. NextSibling relies on this
    /// zero to fall back to Length.
    /// </summary>
    public unsafe int ContentLength
    {
      get
      {
        if (IsContainer && HasData)
        {
          CheckRange(_position + HeaderLength, sizeof(int));
          fixed (byte* pData = &_data[_position + HeaderLength])
            return *(int*)pData;
        }
        return 0;
      }
    }

    /// <summary>
    /// Length counts the header, so a record of exactly ten bytes carries no value.
    /// </summary>
    public bool HasData => Length > HeaderLength;

    public int Position
    {
      get => _position;
      set => _position = value;
    }

    /// <summary>
    /// The identifier follows the four-byte content length in the data: its type is at offset 4 and
    /// its value, an int or 64-bit number, at offset 6.
    /// </summary>
    public unsafe EExpress IdentifierType
    {
      get
      {
        CheckRange(DataPosition + 4, sizeof(ushort));
        fixed (byte* pData = &_data[DataPosition + 4])
          return (EExpress)(*(ushort*)pData);
      }
    }

    public unsafe int IdentifierAsInteger
    {
      get
      {
        CheckRange(DataPosition + 6, sizeof(int));
        fixed (byte* pData = &_data[DataPosition + 6])
          return *(int*)pData;
      }
    }

    public unsafe ulong IdentifierAsLong
    {
      get
      {
        CheckRange(DataPosition + 6, sizeof(long));
        fixed (byte* pData = &_data[DataPosition + 6])
          return (ulong)(*(long*)pData);
      }
    }

    public void SetMarker() => _markerPosition = _position;

    public void RewindToMarker()
    {
      if (_markerPosition >= 0)
        _position = _markerPosition;
    }

    /// <summary>
    /// Bounds are checked against the whole array rather than _dataLength. The test is written as
    /// offset &gt; Length - count so that a large offset plus count cannot overflow int.
    /// </summary>
    private void CheckRange(int offset, int count)
    {
      if (_data == null || offset < 0 || count < 0 || offset > _data.Length - count)
        throw new IndexOutOfRangeException();
    }

    /// <summary>
    /// Calls are only compiled in DEBUG builds. It breaks into the debugger when the current
    /// record's Type differs from the expected one.
    /// </summary>
    [Conditional("DEBUG")]
    private void AssertType(EExpress eType)
    {
      if (Type != eType)
        Debugger.Break();
    }

    /// <summary>
    /// Decodes Length - 10 - 1 bytes, leaving out the last data byte, with the encoding chosen by
    /// the low two flag bits. For example, Length 16 decodes 5 bytes, and Length 11 or less gives
    /// an empty string.
    /// </summary>
    public unsafe string GetString()
    {
      var numOfBytes = Length - HeaderLength - 1;
      if (numOfBytes > 0)
      {
        CheckRange(DataPosition, numOfBytes);
        fixed (byte* pData = &_data[DataPosition])
        {
          System.Text.Encoding oEncoding = TransportParameters.GetEncoding((Flags & 3));
          var aData = new byte[numOfBytes];
          Marshal.Copy((IntPtr)pData, aData, 0, numOfBytes);
          return oEncoding.GetString(aData);
        }
      }
      else
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Like the other scalar getters, returns 0 for a header-only record instead of reading past
    /// it.
    /// </summary>
    public unsafe sbyte GetByte()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(sbyte));
        fixed (byte* pData = &_data[DataPosition])
          return *(sbyte*)pData;
      }

      return 0;
    }

    public unsafe byte GetUnsignedByte()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(byte));
        fixed (byte* pData = &_data[DataPosition])
          return *pData;
      }

      return 0;
    }

    public unsafe short GetShort()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(short));
        fixed (byte* pData = &_data[DataPosition])
          return *(short*)pData;
      }

      return 0;
    }

    public unsafe ushort GetUnsignedShort()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(ushort));
        fixed (byte* pData = &_data[DataPosition])
          return *(ushort*)pData;
      }

      return 0;
    }

    public unsafe int GetInteger()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(int));
        fixed (byte* pData = &_data[DataPosition])
          return *(int*)pData;
      }

      return 0;
    }

    public unsafe uint GetUnsignedInteger()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(uint));
        fixed (byte* pData = &_data[DataPosition])
          return *(uint*)pData;
      }

      return 0;
    }

    public unsafe long GetLong()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(long));
        fixed (byte* pData = &_data[DataPosition])
          return *(long*)pData;
      }

      return 0;
    }

    public unsafe ulong GetUnsignedLong()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(long));
        fixed (byte* pData = &_data[DataPosition])
          return (ulong)(*(long*)pData);
      }

      return 0;
    }

    /// <summary>
    /// Any non-zero first data byte counts as true.
    /// </summary>
    public unsafe bool GetBool()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(byte));
        fixed (byte* pData = &_data[DataPosition])
          return !(pData[0] == 0);
      }

      return false;
    }

    public unsafe ulong GetObjectSerialNumber()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(long));
        fixed (byte* pData = &_data[DataPosition]) 
          return (ulong)(*(long*)pData);
      }

      return 0;
    }

    /// <summary>
    /// Copies 16 bytes into the Guid(byte[]) layout, whose first three fields are little-endian.
    /// </summary>
    public unsafe Guid GetGuid()
    {
      if (HasData)
      {
        CheckRange(DataPosition, 16);
        fixed (byte* pData = &_data[DataPosition])
        {
          var b = new byte[16];
          Marshal.Copy(new IntPtr(pData), b, 0, 16);
          return new Guid(b);
        }
      }

      return Guid.Empty;
    }

    /// <summary>
    /// Unlike GetString, takes all Length - 10 data bytes. A new array is returned on every call,
    /// and it is empty when there is no data.
    /// </summary>
    public unsafe byte[] GetByteArray()
    {
      if (HasData)
      {
        var length = Length - HeaderLength;
        if (length > 0)
        {
          CheckRange(DataPosition, length);
          fixed (byte* pData = &_data[DataPosition])
          {
            var b = new byte[length];
            Marshal.Copy(new IntPtr(pData), b, 0, length);
            return b;
          }
        }
      }

      return new byte[0];
    }

    public unsafe double GetDouble()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(double));
        fixed (byte* pData = &_data[DataPosition])
          return *(double*)pData;
      }

      return 0;
    }

    /// <summary>
    /// The data is a Windows COLORREF (0x00BBGGRR): red, green, blue and one unused byte. The
    /// record carries no alpha, so the colour is opaque.
    /// </summary>
    public unsafe ColorArgb GetRgb()
    {
      if (HasData)
      {
        CheckRange(DataPosition, sizeof(uint));
        fixed (byte* pData = &_data[DataPosition])
          return ColorArgb.FromRgb(pData[0], pData[1], pData[2]);
      }

      return default(ColorArgb);
    }

    /// <summary>
    /// A Windows POINT: x and y as two 32-bit integers.
    /// </summary>
    public unsafe IntegerPoint GetPoint()
    {
      if (HasData)
      {
        CheckRange(DataPosition, 2 * sizeof(int));
        fixed (byte* pData = &_data[DataPosition])
          return new IntegerPoint(((int*)pData)[0], ((int*)pData)[1]);
      }

      return IntegerPoint.Zero;
    }

    /// <summary>
    /// A Windows SIZE: width and height as two 32-bit integers.
    /// </summary>
    public unsafe IntegerSize GetSize()
    {
      if (HasData)
      {
        CheckRange(DataPosition, 2 * sizeof(int));
        fixed (byte* pData = &_data[DataPosition])
          return new IntegerSize(((int*)pData)[0], ((int*)pData)[1]);
      }

      return IntegerSize.Zero;
    }

    /// <summary>
    /// A Windows RECT: left, top, right and bottom as four 32-bit integers, so (10, 20, 110, 70)
    /// gives X 10, Y 20, Width 100 and Height 50.
    /// </summary>
    public unsafe IntegerRect GetRectangle()
    {
      if (HasData)
      {
        CheckRange(DataPosition, 4 * sizeof(int));
        fixed (byte* pData = &_data[DataPosition])
        {
          var p = (int*)pData;
          return IntegerRect.FromLTRB(p[0], p[1], p[2], p[3]);
        }
      }

      return IntegerRect.Zero;
    }

    /// <summary>
    /// Steps over the current record by its own Length, which for a container means past its header
    /// into its first child. Returns false and stays put when Length is not positive or when less
    /// than one header would remain before the window end. For example, with window end 100,
    /// position 80 and Length 15, only 5 bytes would remain, so it fails.
    /// </summary>
    public bool Next()
    {
      var length = Length;
      if (length <= 0)
        return false;

      if ((_dataLength - (_position + length)) < HeaderLength)
        return false;

      _position += length;
      return true;
    }

    /// <summary>
    /// Skips a container by ContentLength, which covers all its children, and a leaf (ContentLength
    /// 0) by Length. For example, a container at 40 with Length 20 and content length 60 moves to
    /// 100, where Next would move to 60.
    /// </summary>
    public bool NextSibling()
    {
      var length = ContentLength;
      if (length == 0)
        length = Length;

      if (length <= 0)
        return false;

      if ((_dataLength - (_position + length)) < HeaderLength)
        return false;

      _position += length;
      return true;
    }
  }
}
