/*
 * Rebuilds a string from groups of four characters, one output character per group. Characters
 * left over after the last full group are dropped.
 */
namespace DalroNia.Kernel.Helpers
{
	/// <summary>
	/// 字符串解码类
	/// </summary>
	public class StringDecoder
	{
		public StringDecoder()
		{ }
		public static string Decode(string str, int seed)
		{
			char[] code = new char[str.Length / 4];
			for (int j = 0; j < str.Length / 4; j++)
			{
				unchecked
				{
					// Each character's offset from 'a' is one 4-bit digit, lowest first. The seed,
					// raised by 1789 per group, is then subtracted with 16-bit wraparound.
					ushort value = (ushort)(str[4 * j] - 97 + ((str[4 * j + 1] - 97) << 4)
					+ ((str[4 * j + 2] - 97) << 8) + ((str[4 * j + 3] - 97) << 12));
					value -= (ushort)seed; code[j] = (char)value; seed += 1789;
				}
			}
			return new string(code);
		}
	}
}
