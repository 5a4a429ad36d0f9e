/*
 * Handles a SubscriptionRenewed notification by asking the license service to renew the license
 * for that subscription. It runs the same checks as the create handler: the plan must load and be
 * a licensing plan, and the user must exist. Only the subscription id and billing cycle go into
 * the renewal request. Each failure is logged and ends the handler without throwing.
 */
using MediatR;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Services;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Licensing.Consumers;

internal class RenewLicense(
    IUserAccessorService userAccessorService,
    ILogger<RenewLicense> logger,
    ILicenseService licenseService,
    IPlanAccessorService planAccessorService)
    : INotificationHandler<SubscriptionRenewed>
{
    public async Task Handle(SubscriptionRenewed request, CancellationToken cancellationToken)
    {
        var planResult = await planAccessorService.GetPlanById(request.PlanId);

        if (!planResult.IsSuccess)
        {
            logger.LogError(
                "License renewal failed for subscription {SubscriptionId} because plan {PlanId} was not found!",
                request.SubscriptionId, request.PlanId);
            return;
        }

        // Non-licensing plans return silently, without logging.
        if (planResult.Value.Type != PlanType.Licensing)
        {
            return;
        }

        // The user is loaded only as a check. None of its fields are passed to RenewLicense.
        var user = await userAccessorService.GetUserById(request.UserId);

        if (user is null)
        {
            logger.LogError(
                "License renewal failed for subscription {SubscriptionId} because user {UserId} was not found!",
                request.SubscriptionId, request.UserId);
            return;
        }

        // No plan or user data is sent here, so the service has only the subscription id to find
        // the license it renews.
        var result = await licenseService.RenewLicense(new RenewLicenseDto
        {
            SubscriptionId = request.SubscriptionId,
            BillingCycle = request.BillingCycle
        });

        if (!result.IsSuccess)
        {
            logger.LogError(
                "License renewal failed for subscription {SubscriptionId} because of server errors! " +
                "Please check previous logs for more details.",
                request.SubscriptionId);

            return;
        }

        logger.LogInformation("Renewed license for subscription {SubscriptionId}", request.SubscriptionId);
    }
}
