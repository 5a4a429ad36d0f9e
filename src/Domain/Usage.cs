/*
 * Entity for one recorded use of a license: the environment and IP it came from. Instances are
 * made only through the static Add factory, because the constructor is private.
 */
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Licensing.Domain;

public sealed class Usage : Entity
{
    private Usage(ApplicationEnvironment environment, string ip)
    {
        Environment = environment;
        Ip = ip;

        CheckPolicies();
    }

    public ApplicationEnvironment Environment { get; set; }
    public string Ip { get; set; }

    public static Usage Add(ApplicationEnvironment environment, string ip)
    {
        return new Usage(environment, ip);
    }

    private void CheckPolicies()
    {
    }
}
