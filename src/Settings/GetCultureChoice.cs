using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Settings;

/// <summary>
/// Reads the culture choice the control center runs by.
/// </summary>
public sealed record GetCultureChoice : IQuery<CultureChoice>;
