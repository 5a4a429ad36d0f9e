// Stand-in for the DevKit framework: result types, sort order and input checks.
using System.Net.Mail;

namespace SeldeLia.DevKit.Core.Helpers;

public class Result<T>
{
    internal Result(bool isSuccess, T? value, IEnumerable<string> errors)
    {
        IsSuccess = isSuccess;
        Value = value!;
        Errors = errors.ToList();
    }

    public bool IsSuccess { get; }
    public T Value { get; }
    public List<string> Errors { get; }
}

public static class Result
{
    public static Result<T> Success<T>(T value) => new(true, value, []);

    public static Result<T> Failure<T>(IEnumerable<string> errors) => new(false, default, errors);
}

public class CommandResult
{
    public string Message { get; private init; } = "";
    public string EntityId { get; private init; } = "";

    public static CommandResult Create(string message, string entityId) =>
        new() { Message = message, EntityId = entityId };
}

public enum SortOrder
{
    Ascending,
    Descending
}

public static class InputValidator
{
    public static bool IsValidEmail(string email) =>
        MailAddress.TryCreate(email, out var address) && address.Address == email;
}
