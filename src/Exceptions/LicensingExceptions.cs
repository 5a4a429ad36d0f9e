/*
 * Factory methods that build localized application exceptions for licensing failures, each passing
 * a resource key and the resource type holding its text. LicenseNotFound uses the shared
 * record-not-found message and fills its placeholders with the localized license noun and the
 * searched key as plain text.
 */
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Licensing.Resources;

using System.Resources;
using SeldeLia.DevKit.Application.Exceptions;

namespace SeldeLia.DevKit.Licensing.Exceptions;

internal static class LicensingExceptions
{
	public static ApplicationException LicenseNotFound(string searchedKey)
	{
		return new ApplicationException(
			"Record_Not_Found",
			typeof(CoreResource),
			[MessagePlaceholder.CreateResource(LicensingResource.License, typeof(LicensingResource)), MessagePlaceholder.CreatePlainText(searchedKey)]);
	}

	public static ApplicationException LicenseIdIsInvalid()
	{
		return new ApplicationException("LicenseId_Is_Invalid", typeof(LicensingResource));
	}

	public static ApplicationException LicenseKeyIsInvalid()
	{
		return new ApplicationException("License_Key_Is_Invalid", typeof(LicensingResource));
	}

	public static ApplicationException LicenseUsageIdIsInvalid()
	{
		return new ApplicationException("License_Usage_Id_Is_Invalid", typeof(LicensingResource));
	}
}
