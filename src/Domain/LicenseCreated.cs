/*
 * Domain event carrying the identifiers and email of a newly created license.
 */
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Licensing.Domain;

public record LicenseCreated(string LicenseId, string UserId, string SubscriptionId, string PlanId, string Email) : IDomainEvent;
