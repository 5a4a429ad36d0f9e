/*
 * Models a license as an aggregate root. A static factory gives it a random GUID key, an expiry
 * derived from a billing cycle and a signature over its pipe-separated content, then validates the
 * required fields before raising a creation event. Later calls regenerate the key, extend the
 * expiry or record usages, and each raises its own domain event and tracks a named change. Expiry
 * checks compare against UTC now.
 */
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.ValueObjects;

using System;
using System.Collections.Generic;

namespace SeldeLia.DevKit.Licensing.Domain;

public sealed class License : AggregateRoot
{
    /// <summary>
    /// Days before expiry in which callers are warned; exposed only through
    /// GetExpirationWarningThresholdDays.
    /// </summary>
    private const int EXPIRATION_WARNING_THRESHOLD_DAYS = 30;

    private License(
		IEncryptionService encryptionService,
		string userId,
        string email,
        LicenseMode mode,
		string subscriptionId,
		string planId,
        BillingCycle billingCycle,
		string planSystemName,
        int level)
        : base()
    {
        Usages = [];

        UserId = userId;
        Mode = mode;
        Email = email;
        SubscriptionId = subscriptionId;
        PlanId = planId;
        Key = Guid.NewGuid().ToString();
        Level = level;
        ExpireDateTime = Timestamp.Create(GetExpirationTimeByBillingCycle(billingCycle));
        // Key, Email and Mode must be assigned before this line because GetUnsignedContent reads
        // them from the properties, while the level comes from the argument.
        Signature = encryptionService.Sign(GetUnsignedContent(planSystemName, level));

        // Validation runs after every field is set, so Signature and Key are checked too; a
        // failure throws before the creation event is added.
        CheckPolicies();

        AddDomainEvent(new LicenseCreated(Id, UserId, SubscriptionId, PlanId, Email));
        TrackChange("LicenseCreated");
    }

	public string Key { get; private set; }

	public string UserId { get; private set; }

    public string SubscriptionId { get; private set; }

    public string PlanId { get; private set; }

    public int Level { get; private set; }

	public LicenseMode Mode { get; private set; }

	public string Email { get; private set; }

	public string Signature { get; private set; }

    public Timestamp ExpireDateTime { get; private set; }

	public List<Usage> Usages { get; private set; }

	public static License CreateLicense(
		IEncryptionService encryptionService,
        string userId,
        string email,
        LicenseMode mode,
        string subscriptionId,
		string planId,
        BillingCycle billingCycle,
        string planSystemName,
        int level)
    {
        return new License(encryptionService, userId, email, mode, subscriptionId, planId, billingCycle, planSystemName, level);
    }

    /// <summary>
    /// Rebuilds the unsigned text with the current Level and the given plan name and appends
    /// Signature, giving Email|planName|Level|Key|Mode|Signature; the plan name is not stored, so
    /// callers must pass the one used at creation to reproduce what was signed.
    /// </summary>
    public string GetSignedContent(string planSystemName)
    {
        return $"{Email}|{planSystemName}|{Level}|{Key}|{Mode}|{Signature}";
    }

    public void RegenerateKey()
    {
        // Replaces the key with a new GUID string; no other field is touched here.
        Key = Guid.NewGuid().ToString();

        AddDomainEvent(new LicenseKeyRegenerated(Id));
        TrackChange("LicenseKeyRegenerated");
    }

    public void Renew(BillingCycle billingCycle)
    {
        // Extends from the current expiry, not from now: a license with 10 days left renewed
        // Annually ends one year plus 10 days from now, and an expired one is extended from its
        // past expiry.
        ExpireDateTime = Timestamp.Create(GetRenewedExpirationTimeByBillingCycle(billingCycle));

        AddDomainEvent(new LicenseRenewed(Id, UserId, SubscriptionId, PlanId, Email, ExpireDateTime.DateTime));
        TrackChange("LicenseRenewed");
    }

    private DateTime GetExpirationTimeByBillingCycle(BillingCycle billingCycle)
    {
        // Any value other than the three listed falls back to one month; Lifetime lands 100 years
        // ahead, which ExpirationIsUnlimited treats as unlimited.
        return billingCycle switch
        {
            BillingCycle.Monthly => DateTime.UtcNow.AddMonths(1),
            BillingCycle.Annual => DateTime.UtcNow.AddYears(1),
            BillingCycle.Lifetime => DateTime.UtcNow.AddYears(100),
            _ => DateTime.UtcNow.AddMonths(1),
        };
    }

    private DateTime GetRenewedExpirationTimeByBillingCycle(BillingCycle billingCycle)
    {
        return billingCycle switch
        {
            BillingCycle.Monthly => ExpireDateTime.DateTime.AddMonths(1),
            BillingCycle.Annual => ExpireDateTime.DateTime.AddYears(1),
            BillingCycle.Lifetime => ExpireDateTime.DateTime.AddYears(100),
            _ => ExpireDateTime.DateTime.AddMonths(1),
        };
    }

	public Usage AddUsage(ApplicationEnvironment environment, string ip)
	{
		Usage newUsage = Usage.Add(environment, ip);

		// There is no check for an existing usage with the same environment and IP, so repeated
		// calls add duplicate entries.
		Usages.Add(newUsage);

		AddDomainEvent(new LicenseUsageAdded(Id, environment, ip));
		TrackChange("LicenseUsageAdded");

		return newUsage;
	}

	public int GetExpirationWarningThresholdDays()
	{
		return EXPIRATION_WARNING_THRESHOLD_DAYS;
	}

	public bool ExpirationIsUnlimited()
	{
		// A null expiry or one whose year is past 2100 counts as unlimited; a Lifetime license
		// created now ends beyond that year.
		return ExpireDateTime == null || ExpireDateTime.DateTime.Year > 2100;
	}

	protected override void CheckInvariants()
    {
        if (IsExpired())
        {
            throw LicenseExceptions.LicenseIsExpired();
        }
    }

    private void CheckPolicies()
    {
        // Checks run in this order and the first failure throws, so an empty email reports
        // EmailIsRequired rather than EmailIsNotValid.
        if (UserId.IsNullOrEmptyOrWhiteSpace())
        {
            throw LicenseExceptions.UserIdIsRequired();
        }

        if (SubscriptionId.IsNullOrEmptyOrWhiteSpace())
        {
            throw LicenseExceptions.SubscriptionIdIsRequired();
        }

        if (PlanId.IsNullOrEmptyOrWhiteSpace())
        {
            throw LicenseExceptions.PlanIdIsRequired();
        }

        if (Email.IsNullOrEmptyOrWhiteSpace())
        {
            throw LicenseExceptions.EmailIsRequired();
        }

        if (!InputValidator.IsValidEmail(Email))
        {
            throw LicenseExceptions.EmailIsNotValid();
        }

        if (Signature.IsNullOrEmptyOrWhiteSpace())
        {
            throw LicenseExceptions.SignatureIsRequired();
        }

        if (Key.IsNullOrEmptyOrWhiteSpace())
        {
            throw LicenseExceptions.KeyIsRequired();
        }
    }

    public bool IsExpired()
    {
        return ExpireDateTime.DateTime < DateTime.UtcNow;
    }

    private string GetUnsignedContent(string planSystemName, int level)
    {
        return $"{Email}|{planSystemName}|{level}|{Key}|{Mode}";
    }
}
