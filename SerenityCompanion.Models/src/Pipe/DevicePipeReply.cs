namespace SerenityCompanion.Models.Pipe;

/// <summary>
/// The answer to one call: ok with the reply's JSON as text, or not ok with an error; the error
/// "refused" turns the client away for good.
/// </summary>
public class DevicePipeReply
{
    public bool ok { get; set; }

    public string error { get; set; }

    public string body { get; set; }
}
