/*
 * Collects a resource of known length one byte at a time. AddByte returns null until Length bytes
 * have arrived, then returns the filled buffer on that call and on every later call; bytes beyond
 * Length are dropped.
 */
namespace vsmPanel.Remote
{
	internal sealed class RawDataResourceDownload
	{
		private readonly byte[] _data;
		private int _receivedByteCount;

		#region Constructor

		public RawDataResourceDownload(int length, int resourceId)
		{
			Length = length;
			ResourceId = resourceId;
			_data = new byte[length];
		}

		#endregion

		#region Properties

		public int Length { get; }

		public int ResourceId { get; }

		#endregion

		#region Public Methods

		public byte[] AddByte(byte byteToAdd)
		{
			if (_receivedByteCount < Length)
			{
				_data[_receivedByteCount] = byteToAdd;
			}

			_receivedByteCount++;

			return _receivedByteCount < Length ? null : _data;
		}

		#endregion
	}
}
