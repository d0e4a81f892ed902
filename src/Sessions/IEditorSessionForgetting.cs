namespace Jalronor.Sdk.Desktop.Sessions;

/// <summary>Forgets the session of a scope, whatever the session's type.</summary>
internal interface IEditorSessionForgetting
{
    /// <summary>Forgets the session of <paramref name="scope"/>.</summary>
    ValueTask ForgetAsync(string scope, CancellationToken cancellationToken);
}
