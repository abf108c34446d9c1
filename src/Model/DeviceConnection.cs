using System;
using System.Collections.Generic;
using UCAgent.Model.Messaging;
using UCAgent.Utils;

namespace UCAgent.Model {
	public abstract class DeviceConnection {
		private bool running;
		/// <summary>
		/// Also set at construction, so ElapsedTime has a value before Start.
		/// </summary>
		private DateTime startTime = DateTime.Now;

		public bool Running {
			get { return running; }
			set {
				// Setting the current value again does nothing. Only the base Start and Stop
				// change running, so overrides must call them.
				if (value == running) return;
				if (value)
					Start();
				else
					Stop();
			}
		}

		public TimeSpan ElapsedTime {
			get { return DateTime.Now - startTime; }
		}

		protected virtual void Start() {
			startTime = DateTime.Now;
			running = true;
		}

		protected virtual void Stop() {
			running = false;
		}

		/// <summary>
		/// Acts on the message and returns the reply to send, or null.
		/// </summary>
		protected UMessage handleMessage(UMessage message) {
			if (message is KeyInputMessage) {
				var keyMessage = (KeyInputMessage)message;
				SendKey(keyMessage, (ushort)keyMessage.KeyCode, Modifiers(keyMessage, false));
			} else if (message is CharInputMessage) {
				var charMessage = (CharInputMessage)message;
				// VkKeyScan gives the virtual key in the low byte and shift state in the high
				// byte, and -1 when no key types the character. Only the Shift bit is used, e.g.
				// 0x0137 gives key 0x37 with Shift.
				short scan = InputUtils.VkKeyScan(charMessage.Character);
				if (scan != -1)
					SendKey(charMessage, (ushort)(scan & 0xFF), Modifiers(charMessage, (scan & 0x100) != 0));
			} else if (message is TypeCharMessage) {
				InputUtils.TypeUnicode(((TypeCharMessage)message).Character);
			} else if (message is MediaActionMessage) {
				switch (((MediaActionMessage)message).Action) {
					case MediaActionMessage.ActionType.VolumeUp: InputUtils.KeyTap(InputUtils.VK_VOLUME_UP, new ushort[0]); break;
					case MediaActionMessage.ActionType.VolumeDown: InputUtils.KeyTap(InputUtils.VK_VOLUME_DOWN, new ushort[0]); break;
					case MediaActionMessage.ActionType.VolumeMuteToggle: InputUtils.KeyTap(InputUtils.VK_VOLUME_MUTE, new ushort[0]); break;
				}
			} else if (message is ScreenInfoMessage) {
				// This is the only message that gets a reply; other types, and null from an
				// unknown code, return null.
				return MessageManager.getScreenInfoMessage();
			}
			return null;
		}

		/// <summary>
		/// Press order is Ctrl, Shift, Alt, Win; KeyUp releases them in reverse.
		/// </summary>
		private static ushort[] Modifiers(InputMessage message, bool shift) {
			var modifiers = new List<ushort>();
			if (message.ControlPressed) modifiers.Add(InputUtils.VK_CONTROL);
			// Shift is added once even when both the message and the character ask for it.
			if (message.ShiftPressed || shift) modifiers.Add(InputUtils.VK_SHIFT);
			if (message.AltPressed) modifiers.Add(InputUtils.VK_MENU);
			if (message.CommandPressed) modifiers.Add(InputUtils.VK_LWIN);
			return modifiers.ToArray();
		}

		private static void SendKey(InputMessage message, ushort keyCode, ushort[] modifiers) {
			switch (message.InputType) {
				case InputMessage.KeyInputType.Tap: InputUtils.KeyTap(keyCode, modifiers); break;
				case InputMessage.KeyInputType.Down: InputUtils.KeyDown(keyCode, modifiers); break;
				case InputMessage.KeyInputType.Up: InputUtils.KeyUp(keyCode, modifiers); break;
			}
		}
	}
}
