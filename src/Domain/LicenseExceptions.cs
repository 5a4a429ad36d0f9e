/*
 * Builds the domain exceptions for license data that is missing, invalid or expired. Each factory
 * pairs a message key with the resource type that holds it. The required and invalid cases reuse
 * the generic Required and Invalid keys from CoreResource and pass the localized field name as a
 * placeholder. The expiry case uses its own LicensingResource key and has no placeholders. Each
 * call returns a new exception, and throwing it is left to the caller.
 */
using System.Collections.Generic;
using SeldeLia.DevKit.Licensing.Resources;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Core.Exceptions;

namespace SeldeLia.DevKit.Licensing.Domain;

internal static class LicenseExceptions
{
    /// <summary>
    /// Yields the generic Required message from CoreResource, filled with the License_Key field
    /// name taken from LicensingResource.
    /// </summary>
    public static DomainException KeyIsRequired()
    {
        return new DomainException("Required", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_Key, typeof(LicensingResource))
            });
    }

    public static DomainException EmailIsRequired()
    {
        return new DomainException("Required", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_Email, typeof(LicensingResource))
            });
    }

    public static DomainException SignatureIsRequired()
    {
        return new DomainException("Required", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_Signature, typeof(LicensingResource))
            });
    }

    /// <summary>
    /// Uses the same field placeholder as EmailIsRequired with the Invalid key, so a missing email
    /// and a malformed one give different messages.
    /// </summary>
    public static DomainException EmailIsNotValid()
    {
        return new DomainException("Invalid", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_Email, typeof(LicensingResource))
            });
    }

    public static DomainException UserIdIsRequired()
    {
        return new DomainException("Required", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_UserId, typeof(LicensingResource))
            });
    }

    public static DomainException SubscriptionIdIsRequired()
    {
        return new DomainException("Required", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_SubscriptionId, typeof(LicensingResource))
            });
    }

    public static DomainException PlanIdIsRequired()
    {
        return new DomainException("Required", typeof(CoreResource),
            new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(LicensingResource.License_PlanId, typeof(LicensingResource))
            });
    }

    /// <summary>
    /// Placeholders are null because the message names no field.
    /// </summary>
    public static DomainException LicenseIsExpired()
    {
        return new DomainException("License_Is_Expired", typeof(LicensingResource), null);
    }
}
