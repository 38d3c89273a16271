using System.Text;

namespace FENDANIX.SMS
{
	/// <summary>
	/// An ESME session with an SMSC.
	/// </summary>
	public partial class SmppClient
	{
		/// <summary>
		/// Decodes short message bytes: UCS-2 big-endian for UCS2 (8 and 24), code page 1251 for
		/// 4, otherwise ASCII.
		/// </summary>
		public static string GetMessageText(byte[] bytes, DataCodings coding)
		{
			if (bytes == null)
				return null;
			return GetEncoding(coding).GetString(bytes);
		}

		public static byte[] GetMessageBytes(string text, DataCodings coding)
		{
			if (text == null)
				return null;
			return GetEncoding(coding).GetBytes(text);
		}

		private static Encoding GetEncoding(DataCodings coding)
		{
			switch (coding)
			{
				case DataCodings.UCS2:
				case DataCodings.UCS2Class0:
					return Encoding.BigEndianUnicode;
				case DataCodings.Octets8bit:
					return Encoding.GetEncoding(1251);
				default:
					return Encoding.ASCII;
			}
		}
	}
}
