/*
 * Lists license check outcomes; None, the zero default, means no error.
 */
namespace Matrix.License
{
	public enum LicenseError
	{
		None = 0,
		UpdateExpired = 1,
		InvalidSignature = 2,
		InvalidProduct = 3,
		EvaluationExpired = 4,
		Revoked = 5
	}
}
