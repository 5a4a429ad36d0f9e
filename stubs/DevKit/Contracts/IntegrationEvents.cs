// Stand-in for the DevKit framework: events that the Subscriptions module publishes.
using MediatR;
using SeldeLia.DevKit.Contracts.Domain;

namespace SeldeLia.DevKit.Contracts.IntegrationEvents;

public record SubscriptionCreated(string SubscriptionId, string PlanId, string UserId, BillingCycle BillingCycle) : INotification;

public record SubscriptionRenewed(string SubscriptionId, string PlanId, string UserId, BillingCycle BillingCycle) : INotification;
