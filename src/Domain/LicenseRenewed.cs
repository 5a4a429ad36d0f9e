/*
 * Domain event, also a MediatR notification, describing a renewed license: its ids, email and new
 * UTC expiry time.
 */
using System;
using MediatR;
using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Licensing.Domain;

public record LicenseRenewed(
        string LicenseId,
        string UserId,
        string SubscriptionId,
        string PlanId,
        string Email,
        DateTime ExpireUtcDateTime)
    : IDomainEvent, INotification;
