/*
 * Outcomes of a license check, held by DorleZoClass.LicenseStatus.
 */
namespace DorleZo
{
	public enum LicenseStatus
	{
		UNDEFINED,
		VALID,
		INVALID,
		NOT_ACTIVATED,
		UNAUTHORISED,
		EXPIRED,
		MULTIPLE_LICENSE
	}
}
