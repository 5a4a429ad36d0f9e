/*
 * Domain event carrying only the id of a license whose key was replaced.
 */
using MediatR;
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Licensing.Domain;

public record LicenseKeyRegenerated(string LicenseId) : IDomainEvent, INotification
{
}
