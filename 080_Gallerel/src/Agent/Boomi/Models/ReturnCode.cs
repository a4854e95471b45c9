namespace Gallerel.Agent.Boomi.Models;

/// <summary>
/// The message of an action's answer.
/// </summary>
public class ReturnCode<TMessage>(TMessage message)
{
    public TMessage Message { get; } = message;
}

/// <summary>
/// An action's answer: its status code, title and message.
/// </summary>
public class ReturnCode<TCode, TTitle, TMessage>(TCode code, TTitle title, TMessage message)
{
    public TCode Code { get; } = code;

    public TTitle Title { get; } = title;

    public TMessage Message { get; } = message;
}
