/*
 * Command asking that the size kept under the key be dropped.
 */
using Jalronor.Sdk.Application.Commands;

namespace Jalronor.Sdk.Desktop.Dialogs;

public sealed record ForgetDialogSize(string Key) : ICommand;
