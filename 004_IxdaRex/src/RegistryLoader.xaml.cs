/*
 * Window that reports the outcome of a legacy migration. The constructor shows one message. Errors
 * come first if any option recorded an exception, then warnings with a feedback prompt if any note
 * is a warning, and success otherwise. The ticket button and the feedback link both open the same
 * migration failure dialog with the stored options, client sets and result, owned by this window's
 * owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using System.Windows.Threading;
using IxdaRex.WPF.LegacyMigrations;

namespace IxdaRex;

public partial class RegistryLoader : Window
{
	private MigrationResult migrationResult;

	private IEnumerable<MigrationOption> migrationOptions;

	private IEnumerable<ClientSet> clientSets;

	public RegistryLoader(MigrationResult migrationResult, IEnumerable<MigrationOption> migrationOptions, IEnumerable<ClientSet> clientSets)
	{
		this.migrationResult = migrationResult;
		this.migrationOptions = migrationOptions;
		this.clientSets = clientSets;
		// The text blocks and button toggled below are created here, so this call must come before
		// the visibility changes.
		InitializeComponent();
		if (migrationResult.MigrationExceptions.SelectMany((KeyValuePair<MigrationOption, List<Exception>> o) => o.Value).Any())
		{
			errorTextBlock.Visibility = Visibility.Visible;
			submitTicketButton.Visibility = Visibility.Visible;
		}
		else if (migrationResult.MigrationNotes.SelectMany((KeyValuePair<MigrationOption, List<MigrationNote>> o) => o.Value).Any((MigrationNote o) => o.NoteType == MigrationNoteType.Warning))
		{
			warningTextBlock.Visibility = Visibility.Visible;
			feedbackTextBlock.Visibility = Visibility.Visible;
		}
		else
		{
			successTextBlock.Visibility = Visibility.Visible;
		}
	}

	private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
	{
		// The link's own target is ignored, and a file explorer is opened at this path instead.
		GardeDor.Windows.OpenFileExplorer.Open(QueueCollection.PublishGroup);
	}

	private void submitTicketButton_Click(object sender, RoutedEventArgs e)
	{
		DatabaseTable.ShowMigrationFailure(base.Owner, clientSets, migrationOptions, migrationResult);
	}

	private void SubmitFeedback_Clicked(object sender, RequestNavigateEventArgs e)
	{
		DatabaseTable.ShowMigrationFailure(base.Owner, clientSets, migrationOptions, migrationResult);
	}

	private void closeButton_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}
}
