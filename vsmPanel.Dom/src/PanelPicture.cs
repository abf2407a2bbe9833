/*
 * Holds one panel picture. The constructor checks the arguments and stores number, format, size
 * and raw bits, and the private setters are not called anywhere in this class.
 */
using System.Collections.Immutable;
using vsmPanel.Base;
using vsmPanel.Lib.Base;
using vsmPanel.Lib.Drawing;

namespace vsmPanel.Dom;

public class PanelPicture : BaseObject
{
	public PanelPicture(int number, PanelPictureFormat format, int width, int height, byte[] bits)
	{
		Lanrotor.Common.Validation.Contract.ArgumentNotNull(bits, nameof(bits));
		// && binds tighter than ||, so only format None is checked. It must then be exactly 64 by
		// 32 with 256 bytes, while any other format is accepted with any size and length.
		Lanrotor.Common.Validation.Contract.IsTrue<ArgumentException>(format != PanelPictureFormat.None || width == 64 && height == 32 && bits.Length == 256,
			() => new ArgumentException("format does not match width, height or bits length"));

		_number = number;
		_format = format;
		_bits = bits;
		_width = width;
		_height = height;
	}

	private int _number;
	public int Number { get => _number; private set => SetProperty(ref _number, value); }

	private PanelPictureFormat _format;
	public PanelPictureFormat Format { get => _format; private set => SetProperty(ref _format, value); }

	private byte[] _bits;
	public byte[] Bits { get => _bits; private set => SetProperty(ref _bits, value); }

	private int _width;
	public int Width { get => _width; private set => SetProperty(ref _width, value); }

	private int _height;
	public int Height { get => _height; private set => SetProperty(ref _height, value); }
}
