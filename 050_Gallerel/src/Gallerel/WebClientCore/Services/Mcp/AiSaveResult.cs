namespace Gallerel.WebClientCore.Services.Mcp;

/// <summary>
/// The outcome of saving the assistant's settings.
/// </summary>
/// <param name="Saved">True when the settings were saved.</param>
/// <param name="Message">What the administrator sees: a fixed phrase, or the Web API's error.</param>
public sealed record AiSaveResult(bool Saved, string? Message);
