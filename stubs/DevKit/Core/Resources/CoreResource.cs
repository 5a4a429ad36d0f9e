// Stand-in for the DevKit framework: the framework's own messages (CoreResource.resx).
namespace SeldeLia.DevKit.Core.Resources;

public class CoreResource
{
    private static global::System.Resources.ResourceManager? resourceMan;

    internal CoreResource()
    {
    }

    public static global::System.Resources.ResourceManager ResourceManager =>
        resourceMan ??= new global::System.Resources.ResourceManager("SeldeLia.DevKit.Core.Resources.CoreResource", typeof(CoreResource).Assembly);

    public static global::System.Globalization.CultureInfo? Culture { get; set; }

    public static string Required => ResourceManager.GetString("Required", Culture)!;

    public static string Invalid => ResourceManager.GetString("Invalid", Culture)!;

    public static string Record_Not_Found => ResourceManager.GetString("Record_Not_Found", Culture)!;

    public static string Unknown_Exception_Error => ResourceManager.GetString("Unknown_Exception_Error", Culture)!;

    public static string Access_Denied => ResourceManager.GetString("Access_Denied", Culture)!;

    public static string Concurrent_Change => ResourceManager.GetString("Concurrent_Change", Culture)!;
}
