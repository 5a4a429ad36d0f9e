// Stand-in for the DevKit framework: enums shared between modules.
namespace SeldeLia.DevKit.Contracts.Domain;

public enum LicenseMode
{
    Production
}

public enum BillingCycle
{
    Monthly,
    Annual,
    Lifetime
}

public enum PlanType
{
    Licensing,
    Service
}
