using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace UCAgent.Utils {
	/// <summary>
	/// Keyboard input through user32.
	/// </summary>
	public static class InputUtils {
		public const ushort VK_SHIFT = 0x10;
		public const ushort VK_CONTROL = 0x11;
		public const ushort VK_MENU = 0x12;
		public const ushort VK_LWIN = 0x5B;
		public const ushort VK_VOLUME_MUTE = 0xAD;
		public const ushort VK_VOLUME_DOWN = 0xAE;
		public const ushort VK_VOLUME_UP = 0xAF;

		private const uint INPUT_KEYBOARD = 1;
		private const uint KEYEVENTF_KEYUP = 0x0002;
		private const uint KEYEVENTF_UNICODE = 0x0004;

		[StructLayout(LayoutKind.Sequential)]
		private struct KEYBDINPUT {
			public ushort wVk;
			public ushort wScan;
			public uint dwFlags;
			public uint time;
			public IntPtr dwExtraInfo;
		}

		// INPUT with its union sized as MOUSEINPUT, the largest member.
		[StructLayout(LayoutKind.Sequential)]
		private struct INPUT {
			public uint type;
			public KEYBDINPUT ki;
			/// <summary>
			/// On 64-bit KEYBDINPUT takes 24 bytes and MOUSEINPUT 32. These 8 bytes make up the
			/// gap, and on 32-bit 16 against 24.
			/// </summary>
			private long padding;
		}

		[DllImport("User32.dll", SetLastError = true)]
		private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

		[DllImport("User32.dll", CharSet = CharSet.Unicode)]
		public static extern short VkKeyScan(char ch);

		/// <summary>
		/// Presses the modifiers, then the key; a Tap releases them again.
		/// </summary>
		public static void KeyDown(ushort keyCode, ushort[] modifiers) {
			var inputs = new List<INPUT>();
			foreach (ushort modifier in modifiers)
				inputs.Add(KeyInput(modifier, 0, 0));
			// All events go in one SendInput call, so no other input lands between modifiers and
			// key.
			inputs.Add(KeyInput(keyCode, 0, 0));
			Send(inputs);
		}

		/// <summary>
		/// Releases the key, then the modifiers in reverse order.
		/// </summary>
		public static void KeyUp(ushort keyCode, ushort[] modifiers) {
			var inputs = new List<INPUT> { KeyInput(keyCode, 0, KEYEVENTF_KEYUP) };
			for (int i = modifiers.Length - 1; i >= 0; i--)
				inputs.Add(KeyInput(modifiers[i], 0, KEYEVENTF_KEYUP));
			Send(inputs);
		}

		public static void KeyTap(ushort keyCode, ushort[] modifiers) {
			KeyDown(keyCode, modifiers);
			KeyUp(keyCode, modifiers);
		}

		public static void TypeUnicode(char character) {
			// With KEYEVENTF_UNICODE the character travels in wScan and wVk is 0, so no key of the
			// current layout is needed.
			Send(new List<INPUT> { KeyInput(0, character, KEYEVENTF_UNICODE),
				KeyInput(0, character, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP) });
		}

		private static INPUT KeyInput(ushort keyCode, ushort scan, uint flags) {
			var input = new INPUT { type = INPUT_KEYBOARD };
			input.ki.wVk = keyCode;
			input.ki.wScan = scan;
			input.ki.dwFlags = flags;
			return input;
		}

		private static void Send(List<INPUT> inputs) {
			// SendInput fails unless cbSize equals the system's INPUT size, 40 bytes on 64-bit,
			// which depends on the padding above.
			SendInput((uint)inputs.Count, inputs.ToArray(), Marshal.SizeOf(typeof(INPUT)));
		}
	}
}
