namespace Jalronor.Sdk.Desktop.Welcome;

/// <summary>The last welcome, read at start up, then handed out once.</summary>
public interface ILastWelcomeAtStart
{
    /// <summary>Keeps the welcome read at start up; dropped once it was asked for.</summary>
    void Read(LastWelcome welcome);

    /// <summary>The welcome read at start up the first time; null after that, or when none was read.</summary>
    LastWelcome? Take();
}
