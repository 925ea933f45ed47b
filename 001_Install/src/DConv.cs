using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Install
{
	/// <summary>
	/// The conversions the installer uses, as the add-on installer's DConv and SumoConverter do them.
	/// </summary>
	internal static class DConv
	{
		public static string ToSafeString(this object o, string fallback = "")
		{
			if (o == null)
				return fallback;
			return o.ToString();
		}

		/// <summary>
		/// 32 lowercase hex characters; any failure gives an empty string.
		/// </summary>
		public static string MD5ofFile(string filename)
		{
			try
			{
				using (MD5 md5 = MD5.Create())
				using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// True only when the text starts with 't', 'T' or a digit from 1 to 9.
		/// </summary>
		public static bool ToBool(string data)
		{
			if (string.IsNullOrEmpty(data))
				return false;
			return (data[0] == 't') || (data[0] == 'T') || ((data[0] > '0') && (data[0] <= '9'));
		}

		/// <summary>
		/// A comma counts as the decimal point; "nan" and anything unreadable give NaN.
		/// </summary>
		public static double ToDouble(string data)
		{
			if (string.IsNullOrEmpty(data))
				return double.NaN;

			data = data.Replace(',', '.').Trim();
			double parsed;
			if (double.TryParse(data, NumberStyles.Any, CultureInfo.InvariantCulture, out parsed))
				return parsed;
			if (double.TryParse(data, out parsed))
				return parsed;
			return double.NaN;
		}
	}
}
