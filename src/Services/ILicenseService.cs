/*
 * Declares the license operations callers use: recording a usage and returning check info,
 * creating and renewing licenses from subscriptions, regenerating keys, and reading or searching
 * licenses and usages. Every method returns a Result, and callers check IsSuccess, as the
 * consumers do.
 */
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Domain;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Contracts.Dtos;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeldeLia.DevKit.Licensing.Services;

public interface ILicenseService
{
    /// <summary>
    /// Records the usage and returns the check info in one call, keyed by license key rather than
    /// by license id.
    /// </summary>
    public Task<Result<GetUsageCheckInfoDto>> AddUsageAndGetUsageCheckInfo(
        string licenseKey,
        ApplicationEnvironment environment,
        string ip);

    public Task<Result<CommandResult>> CreateLicense(CreateLicenseDto input);

    public Task<Result<CommandResult>> RenewLicense(RenewLicenseDto input);

    public Task<Result<CommandResult>> RegenerateLicenseKey(string licenseId);

    public Task<Result<GetLicenseDto>> GetLicense(string licenseId);

    public Task<Result<GetLicenseDto>> GetLicenseBySubscriptionId(string subscriptionId);

    public Task<Result<IEnumerable<GetLicenseDto>>> GetUserLicenses(string userId);

    public Task<Result<SearchOutputDto<GetLicenseDto>>> SearchLicenses(SearchLicensesInputDto input);

    public Task<Result<SearchOutputDto<GetUsageDto>>> SearchUsages(SearchUsagesInputDto input);
}
