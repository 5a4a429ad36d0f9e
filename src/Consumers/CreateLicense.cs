/*
 * Turns a SubscriptionCreated notification into a new production license. Handle checks, in order,
 * that the plan loads, that it is a licensing plan and that the user exists. It then sends the
 * user's email, the subscription and billing data, and the plan's name and level to the license
 * service. Every failed check, and a failed service result, is logged and ends the handler with a
 * plain return instead of an exception.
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

/// <summary>
/// Implements INotificationHandler, so MediatR calls Handle for each SubscriptionCreated that is
/// published.
/// </summary>
internal class CreateLicense(
    IUserAccessorService userAccessorService,
    ILogger<CreateLicense> logger,
    ILicenseService licenseService,
    IPlanAccessorService planAccessorService)
    : INotificationHandler<SubscriptionCreated>
{
    public async Task Handle(SubscriptionCreated request, CancellationToken cancellationToken)
    {
        var getPlanResult = await planAccessorService.GetPlanById(request.PlanId);

        if (!getPlanResult.IsSuccess)
        {
            logger.LogError(
                "Creating license failed for subscription {SubscriptionId} because plan {PlanId} was not found!",
                request.SubscriptionId, request.PlanId);
            return;
        }

        var plan = getPlanResult.Value;
        // Plans of other types are not licensed, so they end here quietly, with no log, unlike the
        // error paths.
        if (plan.Type != PlanType.Licensing)
        {
            return;
        }

        var user = await userAccessorService.GetUserById(request.UserId);

        if (user is null)
        {
            logger.LogError(
                "Creating license failed for subscription {SubscriptionId} because user {UserId} was not found!",
                request.SubscriptionId, request.UserId);
            return;
        }

        // Mode is always Production here. Level and PlanSystemName come from the plan, and Email
        // and UserId come from the loaded user record.
        var result = await licenseService.CreateLicense(new CreateLicenseDto
        {
            Email = user.Email,
            Mode = LicenseMode.Production,
            SubscriptionId = request.SubscriptionId,
            PlanId = request.PlanId,
            UserId = user.Id,
            BillingCycle = request.BillingCycle,
            PlanSystemName = plan.SystemName,
            Level = plan.Level
        });

        // The service reports failure through its Result. This log keeps only the subscription id
        // and points to earlier logs for the cause.
        if (!result.IsSuccess)
        {
            logger.LogError(
                "Creating license failed for subscription {SubscriptionId} because of server errors! " +
                "Please check previous logs for more details.",
                request.SubscriptionId);

            return;
        }

        logger.LogInformation("Created license for subscription {SubscriptionId}", request.SubscriptionId);
    }
}
