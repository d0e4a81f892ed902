using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>
/// The command that forgets the last welcome kept, keeping none in its place.
/// </summary>
public sealed record ForgetLastWelcome : ICommand;
