/*
 * Keeps process-wide license state in static fields. SetLicense checks the string with
 * RevocationList, then Base64-decodes, zlib-decompresses and parses it as XML. Only a
 * LicenseElement is validated and stored, and a None result sets the licensed flag. EnsureLicensed
 * shows the evaluation dialog at most once while unlicensed.
 */
using System;
using System.Text;


namespace Matrix.License
{
	public class LicenseManager
	{
		public static string RawLicense
		{ 

			get
			{
				return LicenseManager.rawLicense;
			}
			set
			{
				LicenseManager.rawLicense = value;
			}
		}

		public static void SetLicense(string lic)
		{
			if (RevocationList.smethod_0(lic))
			{
				LicenseManager.licenseError = LicenseError.Revoked;
				LicenseManager.licensed = false;
				return;
			}
			// RawLicense is stored before decoding, so a string that fails to decode or parse is
			// still kept, while the licensed flag and the error keep their previous values.
			LicenseManager.RawLicense = lic;
			byte[] bytes;
			try
			{
				bytes = ZlibCodec.Decompress(Convert.FromBase64String(lic));
			}
			catch (Exception)
			{
				return;
			}
			string @string = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			Matrix.Xml.XmppXElement xmppXElement;
			try
			{
				xmppXElement = Matrix.Xml.XmppXElement.LoadXml(@string, true);
			}
			catch (Exception)
			{
				return;
			}
			if (!(xmppXElement is LicenseElement))
			{
				return;
			}
			LicenseManager.licenseElement = (xmppXElement as LicenseElement);
			LicenseManager.licenseError = LicenseManager.licenseElement.ValidateLicense();
			LicenseManager.licensed = (LicenseManager.licenseError == LicenseError.None);
		}

		internal static bool IsLicensed()
		{
			return LicenseManager.licensed;
		}

		public static LicenseError LicenseError
		{
			get
			{
				return LicenseManager.licenseError;
			}
		}

		internal static LicenseElement GetLicenseDocument()
		{
			return LicenseManager.licenseElement;
		}

		internal bool EnsureLicensed()
		{
			if (!LicenseManager.IsLicensed() && !LicenseManager.licenseDialogShown)
			{
				new EvaluationForm().ShowDialog();
				LicenseManager.licenseDialogShown = true;
			}
			return LicenseManager.licensed;
		}

		private static bool licensed;

		private static LicenseElement licenseElement;

		private static bool licenseDialogShown;

		private static string rawLicense;

		/// <summary>
		/// This starts as None while licensed starts false, so None alone does not show that a
		/// license was accepted.
		/// </summary>
		private static LicenseError licenseError = LicenseError.None;
	}
}
