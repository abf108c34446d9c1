using System.Text;

namespace UCAgent.Utils {
	/// <summary>
	/// Multi-byte values are big-endian: Insert(0x01020304) writes 01 02 03 04.
	/// </summary>
	public class ByteUtils {

		public static void Insert(bool value, byte[] array, int index, int position) {
			array[index] = BitFlagUtils.SetFlag(array[index], position, value);
		}

		public static void Insert(byte[] value, byte[] array, int startIndex) {
			for (int i = 0; i < value.Length; i++) {
				array[startIndex + i] = value[i];
			}
		}

		public static void Insert(short value, byte[] array, int startIndex) {
			array[startIndex + 1] = (byte)value;
			array[startIndex] = (byte)(((value) >> 8));
		}

		public static void Insert(int value, byte[] array, int startIndex) {
			array[startIndex + 3] = (byte) value;
			array[startIndex + 2] = (byte) ( value >> 8 );
			array[startIndex + 1] = (byte) ( value >> 16 );
			array[startIndex]	  = (byte) ( value >> 24 );
		}

		public static void Insert(long value, byte[] array, int startIndex) {
			array[startIndex + 7] = (byte)value;
			array[startIndex + 6] = (byte)(value >> 8);
			array[startIndex + 5] = (byte)(value >> 16);
			array[startIndex + 4] = (byte)(value >> 24);
			array[startIndex + 3] = (byte)(value >> 32);
			array[startIndex + 2] = (byte)(value >> 40);
			array[startIndex + 1] = (byte)(value >> 48);
			array[startIndex] = (byte)(value >> 56);
		}

		/// <summary>
		/// finishIndex is inclusive. A shorter string is ended by one byte of 10 that FetchString
		/// stops at; a longer one is cut off at finishIndex. If encoding fails, an empty string is
		/// written.
		/// </summary>
		public static void Insert(string value, byte[] array, int startIndex, int finishIndex) {
			byte[] buffer = null;
			try {
				buffer = new UTF8Encoding().GetBytes(value);
			} catch {
				buffer = new byte[0];
			}

			for (int i = startIndex; i <= finishIndex; i++) {
				if (i >= buffer.Length + startIndex) {
					// Padding
					array[i] = 10;
					return;
				}
				array[i] = buffer[i - startIndex];
			}
		}

		public static bool FetchBoolean(byte[] array, int index, int position) {
			return BitFlagUtils.IsFlagSet(array[index], position);
		}

		public static byte[] FetchByteArray(byte[] array, int startIndex, int length) {
			var result = new byte[length];
			for (int i = 0; i < length; i++) {
				result[i] = array[startIndex + i];
			}
			return result;
		}

		public static short FetchShort(byte[] array, int startIndex) {
			// The cast wraps values from 0x8000 up to negative numbers.
			return (short)((array[startIndex] << 8) + array[startIndex + 1]);
		}

		public static int FetchInt(byte[] array, int startIndex) {
			var retValue = 0;
			retValue += array[startIndex + 3];
			retValue += array[startIndex + 2] << 8;
			retValue += array[startIndex + 1] << 16;
			retValue += array[startIndex] << 24;
			return retValue;
		}

		public static long FetchLong(byte[] array, int startIndex) {
			// The low half is cast to uint so its sign bit is not extended: a low int of -1 adds
			// 0xFFFFFFFF rather than subtracting 1.
			return ((long)FetchInt(array, startIndex) << 32) + (uint)FetchInt(array, startIndex + 4);
		}

		/// <summary>
		/// Reads up to the first byte of 10 or to finishIndex, inclusive. If decoding fails, it
		/// returns an empty string.
		/// </summary>
		public static string FetchString(byte[] array, int startIndex, int finishIndex) {
			var bytes = new byte[finishIndex + 1 - startIndex];
			var j = 0;
			for (var i = 0; i < bytes.Length; i++) {
				if (array[startIndex + i] == 10) break;
				bytes[i] = array[startIndex + i];
				j++;
			}
			try {
				return new UTF8Encoding().GetString(bytes, 0, j);
			} catch{
			}
			return "";
		}
	}
}
