internal static class PayloadDecoder
{
	public static byte[] Decode(byte[] header, byte[] payload)
	{
		byte key = header[1];
		int length = payload.Length;
		byte previous = (byte)(length + 11 ^ (key + 7));
		uint seed = (uint)((header[0] | (header[2] << 8)) + (previous << 3));
		ushort random = 0;
		for (int i = 0; i < length; i++)
		{
			if ((i & 1) == 0)
			{
				seed = seed * 214013 + 2531011;
				random = (ushort)(seed >> 16);
			}
			byte mask = (byte)random;
			random = (ushort)(random >> 8);
			byte current = payload[i];
			payload[i] = (byte)(current ^ key ^ (previous + 3) ^ mask);
			previous = current;
		}
		return payload;
	}
}
