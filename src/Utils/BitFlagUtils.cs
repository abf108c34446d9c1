namespace UCAgent.Utils {
	public class BitFlagUtils {

		/// <summary>
		/// Positions count from the least significant bit, e.g. SetFlag(0, 2, true) gives 4.
		/// </summary>
		public static byte SetFlag(byte value, int position, bool flag) {
			if (flag)
				return (byte)(value | (1 << position));
			return (byte)(value & ~(1 << position));
		}

		public static bool IsFlagSet(byte value, int position) {
			return (value & (1 << position)) != 0;
		}
	}
}
