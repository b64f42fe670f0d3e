/*
 * Converts between a byte and an eight-character '0'/'1' string written most significant bit
 * first, and joins such strings for a byte array (null gives an empty string).
 */
namespace terminalCommunication
{
	public static class GlobalFunctions
	{
		public static byte StringToByte(string str)
		{
			byte cStr = 0;

			// Each '1' adds one and every step but the last shifts left, so "101" gives 5.
			for(int i=0; i < str.Length; i++)
			{
				if (str[i] == '1') 
				{
					cStr++;
				}
				if (i < str.Length - 1 )
				{
					cStr <<= 1;
				}
			}
			return cStr;
		}

		public static string ByteToString(byte by)
		{
			string cStr = "";
            
			byte data = 0x01;

			for(int i=0; i < 8; i++)
			{
				data = 0x01;
				data <<= i;

				if ((by	& data ) == data)
				{
					cStr = '1' + cStr;
				}
				else
				{
					cStr = '0' + cStr;
				}
			}
			return cStr;
		}

		static public string ByteArrayToString(byte[] _byteArray)
		{
			if (_byteArray != null)
			{
				string cStr = "";
				for(int i=0; i < _byteArray.Length; i++)
				{
					cStr = cStr + GlobalFunctions.ByteToString(_byteArray[i]);
				}
				return cStr;
			}
			return "";
		}
	}
}
