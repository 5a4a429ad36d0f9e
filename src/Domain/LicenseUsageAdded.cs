/*
 * Domain event, also a MediatR notification, recording a license usage's environment and IP.
 */
using MediatR;
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Licensing.Domain;

public record LicenseUsageAdded(string LicenseId, ApplicationEnvironment Environment, string Ip)
    : IDomainEvent, INotification;
