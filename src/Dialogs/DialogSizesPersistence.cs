/*
 * Keeps per-key dialog sizes in a JSON file and answers get, keep and forget requests against it.
 * One handler serves the query and both commands through a shared DesktopJsonFile of
 * DialogSizesRecord. A get reads the record and looks the key up in its Sizes map. A keep or
 * forget passes UpdateAsync a function that maps the stored record to a new one built with With or
 * Without. The JSON context uses web defaults and writes indented output.
 */
namespace Jalronor.Sdk.Desktop.Dialogs
{
	using System;
	using System.Collections.Generic;
	using System.Text.Json;
	using System.Text.Json.Serialization;
	using System.Threading;
	using System.Threading.Tasks;
	using Jalronor.Sdk.Application.Handlers;
	using Jalronor.Sdk.Desktop.Storage;

	[JsonSourceGenerationOptions(
		JsonSerializerDefaults.Web,
		WriteIndented = true
	)]
	[JsonSerializable(typeof(DialogSizesRecord))]
	internal sealed partial class DialogSizesJsonContext : JsonSerializerContext
	{
	}

	public sealed record DesktopDialogSize
	{
		public required int Width
		{
			get; init;
		}

		public required int Height
		{
			get; init;
		}
	}

	internal sealed class DialogSizesHandler :
		IQueryHandler<
			GetDialogSize,
			DesktopDialogSize
		>
	,
		ICommandHandler<KeepDialogSize>
	,
		ICommandHandler<ForgetDialogSize>
	{
		public DialogSizesHandler(
			DesktopJsonFile<
				DialogSizesRecord
			> file
		)
		{
			_file = file;
		}

		public async Task<
			DesktopDialogSize?
		> HandleAsync(
			GetDialogSize query,
			CancellationToken cancellationToken

		)
		{
			ArgumentNullException.ThrowIfNull(
				query
			);
			ArgumentException.ThrowIfNullOrWhiteSpace(
				query.Key
			);

			var handle = await _file.ReadAsync(
				cancellationToken: cancellationToken
			).ConfigureAwait(
				false
			);

			// A key with no stored entry yields null rather than throwing.
			return handle.Value.Sizes.GetValueOrDefault(
				query.Key
			);
		}

		public async Task
		HandleAsync(
			KeepDialogSize command,
			CancellationToken cancellationToken

		)
		{
			ArgumentNullException.ThrowIfNull(
				command
			);
			ArgumentException.ThrowIfNullOrWhiteSpace(
				command.Key
			);
			ArgumentNullException.ThrowIfNull(
				command.Size
			);
			// Width and height must each be at least 1, so a size of 0 or below throws; the
			// reported parameter name is command, not the size.
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(
				command.Size.Width,
				nameof(command)
			);
			ArgumentOutOfRangeException.ThrowIfNegativeOrZero(
				command.Size.Height,
				nameof(command)
			);

			// The new size is applied through With on the stored record, whether or not the key
			// already had one.
			await _file
				.UpdateAsync(
					record => record
						.With(
							command.Key,
							command.Size
						),
					cancellationToken: cancellationToken
				).ConfigureAwait(
					false
				);
		}

		public async Task
		HandleAsync(
			ForgetDialogSize command,
			CancellationToken cancellationToken

		)
		{
			ArgumentNullException.ThrowIfNull(
				command
			);
			ArgumentException.ThrowIfNullOrWhiteSpace(
				command.Key
			);

			var handle = await _file.ReadAsync(
				cancellationToken: cancellationToken
			).ConfigureAwait(
				false
			);

			// An unknown key returns before UpdateAsync, so forgetting a size never stored causes
			// no write.
			if (
				!
				handle.Value.Sizes.ContainsKey(
					command.Key
				)
			)
			{
				return;
			}

			await _file
				.UpdateAsync(
					record => record
						.Without(
							command.Key
					),
					cancellationToken: cancellationToken
				).ConfigureAwait(
					false
				);
		}

		private readonly
		DesktopJsonFile<
			DialogSizesRecord
		> _file;

		public const string FileName = "dialog-sizes.json";
	}
}
