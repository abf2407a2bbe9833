using System.Text;
using System.Windows.Input;
using vsmPanel.Lib.Interop;

namespace vsmPanel.Presentation.XamlHelpers
{
	internal static class Keyboard
	{
		/// <summary>
		/// Determines if the pressed key(s) result in a character being placed into a text box or similar.
		/// This doesn't consider what the "Enter" key is doing, because that is not a character in that sense.
		/// In a multiline text box "Enter" results in an character, though if used to close a popup it isn't.
		/// </summary>
		public static bool IsCharacterKey(this Key key)
		{
			// Only keys that produce a printable character are listed; keys not listed, such as
			// Enter, Tab, arrows and function keys, return false.
			switch (key)
			{
				case Key.D0:
				case Key.D1:
				case Key.D2:
				case Key.D3:
				case Key.D4:
				case Key.D5:
				case Key.D6:
				case Key.D7:
				case Key.D8:
				case Key.D9:

				case Key.A:
				case Key.B:
				case Key.C:
				case Key.D:
				case Key.E:
				case Key.F:
				case Key.G:
				case Key.H:
				case Key.I:
				case Key.J:
				case Key.K:
				case Key.L:
				case Key.M:
				case Key.N:
				case Key.O:
				case Key.P:
				case Key.Q:
				case Key.R:
				case Key.S:
				case Key.T:
				case Key.U:
				case Key.V:
				case Key.W:
				case Key.X:
				case Key.Y:
				case Key.Z:

				case Key.NumPad0:
				case Key.NumPad1:
				case Key.NumPad2:
				case Key.NumPad3:
				case Key.NumPad4:
				case Key.NumPad5:
				case Key.NumPad6:
				case Key.NumPad7:
				case Key.NumPad8:
				case Key.NumPad9:

				case Key.Add:
				case Key.Separator:
				case Key.Subtract:
				case Key.Decimal:
				case Key.Divide:

				case Key.OemSemicolon:
				case Key.OemPlus:
				case Key.OemComma:
				case Key.OemMinus:
				case Key.OemPeriod:
				case Key.OemQuestion:
				case Key.OemTilde:
				case Key.OemOpenBrackets:
				case Key.OemPipe:
				case Key.OemCloseBrackets:
				case Key.OemQuotes:
				case Key.OemBackslash:
				case Key.OemEnlw:

				case Key.Space:
					return true;
			}

			return false;
		}

		public static char GetCharFromKey(this Key key)
		{
			// Avoid NUL char unless he key really represents uninitialized memory.
			// We use a space here because it's the best fallback for keys on a
			// keyboard that we are uninformed about.
			char result = ' ';

			int virtualKey = KeyInterop.VirtualKeyFromKey(key);
			// Receives the current modifier state (Shift, AltGr and so on) so that ToUnicode picks
			// the character for the layout and modifiers actually in use.
			byte[] keyboardState = new byte[256];
			PInvoke.GetKeyboardState(keyboardState);

			uint scanCode = PInvoke.MapVirtualKey((uint)virtualKey, VirtualKeyMapType.MapVkToVsc);
			StringBuilder stringBuilder = new StringBuilder(2);
			// The buffer holds two chars because one key can yield a dead-key pair or a surrogate
			// pair; only the first char is used.
			int convertResult = PInvoke.ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0);

			// -1 means a dead key and 0 means no translation, so both keep the space fallback.
			if (convertResult is not (-1 or 0))
			{
				result = stringBuilder[0];
			}

			return result;
		}
	}
}
