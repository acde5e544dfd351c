namespace SerenityCompanion.Models.Pipe;

/// <summary>
/// One call on the device pipe: the action (the route name after serenity/) and the request's
/// own JSON as text.
/// </summary>
public class DevicePipeRequest
{
    public string action { get; set; }

    public string body { get; set; }
}
