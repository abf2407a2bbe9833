/*
 * Holds the text encodings used on the wire: Windows code page 1252 and UTF-8. GetEncoding maps a
 * record's flag value to one of them. The defaults start as UTF-8 for receiving and code page 1252
 * for sending, and only the send default can be changed from outside.
 */
using System;
using System.Text;
using Lanrotor.Common.Validation;
using Contract = Lanrotor.Common.Validation.Contract;

namespace vsmPanel.Transport
{
  public static class TransportParameters
  {
    private static readonly Encoding AnsiEncoding = CodePagesEncodingProvider.Instance.GetEncoding(1252);
    private static readonly Encoding Utf8Encoding = Encoding.UTF8;
    private static Encoding _defaultRxEncoding;
    private static Encoding _defaultTxEncoding;

    static TransportParameters()
    {
      _defaultRxEncoding = Utf8Encoding;
      _defaultTxEncoding = AnsiEncoding;
    }

    /// <summary>
    /// Only 1 selects UTF-8. 0, 2, 3 and any other value fall back to code page 1252.
    /// </summary>
    public static Encoding GetEncoding(int encodingFlags)
    {
      return encodingFlags switch
      {
        1 => Utf8Encoding,
        _ => AnsiEncoding,
      };
    }

    public static Encoding DefaultRxEncoding
    {
      get => _defaultRxEncoding;
      private set => _defaultRxEncoding = value;
    }

    public static Encoding DefaultTxEncoding
    {
      get => _defaultTxEncoding;
      set
      {
        Contract.NotNull<NullReferenceException>(value, () => new NullReferenceException(nameof(DefaultTxEncoding)));
        _defaultTxEncoding = value;
      }
    }
  }
}
