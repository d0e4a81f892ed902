/*
 * Query for the dialog size kept under the given key.
 */
using Jalronor.Sdk.Application.Queries;

namespace Jalronor.Sdk.Desktop.Dialogs;

public sealed record GetDialogSize(string Key) : IQuery<DesktopDialogSize>;
