/*
 * Command asking that a dialog's size be kept under its key.
 */
using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Dialogs;

public sealed record KeepDialogSize(string Key, DesktopDialogSize Size) : ICommand;
