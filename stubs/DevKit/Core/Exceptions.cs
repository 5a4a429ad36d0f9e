// Stand-in for the DevKit framework: message placeholders and the resource message text of an error.
using System.Resources;

namespace SeldeLia.DevKit.Core.Exceptions;

public class MessagePlaceholder
{
    private readonly string _text;
    private readonly Type? _resourceType;

    private MessagePlaceholder(string text, Type? resourceType)
    {
        _text = text;
        _resourceType = resourceType;
    }

    public static MessagePlaceholder CreateResource(string text, Type resourceType) => new(text, resourceType);

    public static MessagePlaceholder CreatePlainText(string text) => new(text, null);

    /// <summary>
    /// A resource placeholder shows the resource's text for its key, or the text itself when it is no key.
    /// </summary>
    internal string GetText() => _resourceType is null ? _text : GetResourceText(_text, _resourceType) ?? _text;

    /// <summary>
    /// The text of <paramref name="key"/> in <paramref name="resourceType"/>, formatted with the placeholders' texts.
    /// </summary>
    internal static string FormatMessage(string key, Type resourceType, IEnumerable<MessagePlaceholder>? placeholders)
    {
        var text = GetResourceText(key, resourceType) ?? key;
        return placeholders is null ? text : string.Format(text, placeholders.Select(p => p.GetText()).ToArray<object>());
    }

    // The resource class's own cached ResourceManager, as the Designer-style classes expose it.
    private static string? GetResourceText(string key, Type resourceType) =>
        ((ResourceManager)resourceType.GetProperty(nameof(ResourceManager))!.GetValue(null)!).GetString(key);
}
