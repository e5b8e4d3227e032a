// CRC-32 (polynomial 0xEDB88320) of the battle state, compared between clients to catch desyncs.
global using IdolCrc32 = P31.IdolCrc32;

namespace P31
{
	public class IdolCrc32
	{
		static uint[] s_table;
		uint m_crc = 0xFFFFFFFF;

		public IdolCrc32()
		{
			if (s_table != null)
				return;
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			s_table = table;
		}

		public uint CrcValue { get { return ~m_crc; } }

		public void Initialize() { m_crc = 0xFFFFFFFF; }

		public void Add(byte b) { m_crc = s_table[(m_crc ^ b) & 0xFF] ^ (m_crc >> 8); }

		// Little-endian bytes of v: 4 for an int, 8 for a long.
		public void Add(int v)
		{
			for (int i = 0; i < 4; i++)
				Add((byte)(v >> (8 * i)));
		}

		public void Add(long v)
		{
			Add((int)v);
			Add((int)(v >> 32));
		}
	}
}
