// Stand-in for the device's signature scheme, which no package serves: an HMAC-SHA1 of the file hash
// keyed with the serial number's bytes.
using System.Security.Cryptography;
using System.Text;

internal static class ChecksumCalculator
{
	internal static byte[] CalculateSignature(byte[] fileHash, string serial)
	{
		using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(serial)))
		{
			return hmac.ComputeHash(fileHash);
		}
	}
}
