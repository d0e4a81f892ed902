using System.Diagnostics.CodeAnalysis;

namespace Jalronor.Sdk.Desktop.Reopening;
