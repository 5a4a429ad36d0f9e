/*
 * Exposes the licensing operations as one service that turns each call's arguments or input DTO
 * into a use-case request and hands it to the dispatcher inherited from ApplicationService.
 * Changes go through SendCommand and come back as a CommandResult, while reads go through
 * SendQuery and come back as the query's DTO, both wrapped in Result. Only
 * AddUsageAndGetUsageCheckInfo chains two requests; every other method builds one request and
 * returns the dispatcher's result as is.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.UseCases.Usages.AddUsage;

namespace SeldeLia.DevKit.Licensing.Services;
internal class LicenseService : ApplicationService, ILicenseService
{
    public LicenseService(IRequestDispatcher requestDispatcher) : base(requestDispatcher)
    {
    }

    /// <summary>
    /// Records a usage and then reads back its check info, in that order, because the query needs
    /// the id that the command returns.
    /// </summary>
    public async Task<Result<GetUsageCheckInfoDto>> AddUsageAndGetUsageCheckInfo(string licenseKey, ApplicationEnvironment environment, string ip)
    {
        var addUsageRequest = new AddUsageRequest(licenseKey, environment, ip);

        var result = await _requestDispatcher.SendCommand(addUsageRequest);

        // If recording the usage fails, its errors are carried into a failed result of the query's
        // type, and the check-info query is never sent.
        if (!result.IsSuccess)
        {
            return Result.Failure<GetUsageCheckInfoDto>(result.Errors);
        }

        // The command result's EntityId is what the check-info query is keyed on, together with
        // the same license key the usage was recorded under.
        var usageId = result.Value.EntityId;

        var usageCheckInfoRequest = 
            new UseCases.Usages.GetUsageCheckInfo.GetUsageCheckInfoRequest(usageId, licenseKey);

        return await _requestDispatcher.SendQuery(usageCheckInfoRequest);
    }

    public async Task<Result<CommandResult>> CreateLicense(CreateLicenseDto input)
    {
        // Arguments are positional, and PlanId, Email, SubscriptionId, UserId and PlanSystemName
        // are all strings, so a swapped pair would still compile; keep this order matched to the
        // request constructor.
        var request = new UseCases.Licenses.CreateLicense.CreateLicenseRequest(
            input.PlanId,
            input.Mode,
            input.Email,
            input.SubscriptionId,
            input.UserId,
            input.BillingCycle,
            input.Level,
            input.PlanSystemName);

        return await _requestDispatcher.SendCommand(request);
    }

    public async Task<Result<CommandResult>> RenewLicense(RenewLicenseDto input)
    {
        var request =
            new UseCases.Licenses.RenewLicense.RenewLicenseRequest(input.SubscriptionId,
                input.BillingCycle);

        return await _requestDispatcher.SendCommand(request);
    }

    public async Task<Result<GetLicenseDto>> GetLicense(string licenseId)
    {
        var request = new UseCases.Licenses.GetLicense.GetLicenseRequest(licenseId);

        return await _requestDispatcher.SendQuery(request);
    }

    public async Task<Result<GetLicenseDto>> GetLicenseBySubscriptionId(string subscriptionId)
    {
        var request = new UseCases.Licenses.GetLicenseBySubscriptionId.GetLicenseBySubscriptionIdRequest(subscriptionId);

        return await _requestDispatcher.SendQuery(request);
    }
    public async Task<Result<SearchOutputDto<GetUsageDto>>> SearchUsages(SearchUsagesInputDto input)
    {
        // Paging, sort order, term and the date range are copied unchanged; no defaults are filled
        // in here.
        var request = new UseCases.Usages.SearchUsages.SearchUsagesRequest(input.LicenseId,
            input.Environment,
            input.Term,
            input.RecordsPerPage,
            input.PageNumber,
            input.SortOrder,
            input.FromDateTime,
            input.ToDateTime);

        return await _requestDispatcher.SendQuery(request);
    }

    public async Task<Result<IEnumerable<GetLicenseDto>>> GetUserLicenses(string userId)
    {
        var request = new UseCases.Licenses.GetUserLicenses.GetUserLicensesRequest(userId);

        return await _requestDispatcher.SendQuery(request);
    }

    public async Task<Result<CommandResult>> RegenerateLicenseKey(string licenseId)
    {
        var request = new UseCases.Licenses.RegenerateLicenseKey.RegenerateLicenseKeyRequest(licenseId);

        return await _requestDispatcher.SendCommand(request);
    }

    public async Task<Result<SearchOutputDto<GetLicenseDto>>> SearchLicenses(SearchLicensesInputDto input)
    {
        var request =
            new UseCases.Licenses.SearchLicenses.SearchLicensesRequest(input.UserId,
                input.Term,
                input.PlanId,
                input.RecordsPerPage,
                input.PageNumber,
                input.SortOrder,
                input.FromDateTime,
                input.ToDateTime);

        return await _requestDispatcher.SendQuery(request);
    }
}
