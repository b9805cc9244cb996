/*
 * Base for tutorial screens that ask the user to confirm the hearing aid connection. ValidateState
 * runs the checker's full Bluetooth, Incus and cable check and navigates by result, while
 * NoCommand goes straight to a screen chosen by the subclass. Subclasses supply the three target
 * types.
 */
using System;
using System.Windows.Input;

using DORRAVEL.IHearYou.Core.DataModel;
using DORRAVEL.IHearYou.Core.Helpers;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou4.Core.Models;

using MvvmCross.Core.ViewModels;
using DORRAVEL.IHearYou.Helpers;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
	public abstract class HearingAidStateValidationConnectionHelpViewModel : BaseConnectionHelpViewModel
	{
		private readonly IncusConnectionChecker ConnectionChecker;
		private ICommand _validateState;
		private ICommand noCommand;

		internal HearingAidStateValidationConnectionHelpViewModel(
			ConnectionModel connectionModel,
			IDialogPresenter dialogPresenter,
			IStringResources stringResources,
			int? progressPercentage) : base(stringResources, progressPercentage)
		{
			// Created in the constructor so the inherited loading properties follow the checker's
			// progress.
			this.ConnectionChecker = this.CreateAndBindConnectionChecker(
				connectionModel,
				dialogPresenter,
				stringResources);
		}

		protected abstract Type ViewModelForNoCommand { get; }

		protected abstract Type ViewModelForInstructionsRequired { get; }
		
		protected abstract Type ViewModelForConnectionComplete { get; }

		public ICommand ValidateState =>
			this._validateState ??
			(this._validateState = new MvxCommand(async () => await this.CheckIncusConnection()));


		private async System.Threading.Tasks.Task CheckIncusConnection()
		{
			var userState = await this.ConnectionChecker.CanHearingAidBeDetected();
			// Notified matches no case, so the user stays on this screen; it comes from a failed
			// Bluetooth or Incus check, the no-hearing-aid dialog, or more than two cables.
			switch (userState)
			{
				case UserState.InstructionsRequired:

					this.ShowViewModel(this.ViewModelForInstructionsRequired, PrimaryNavigation.ConnectionHelp);
					break;

				case UserState.ConnectionComplete:
					this.ShowViewModel(this.ViewModelForConnectionComplete, PrimaryNavigation.ConnectionHelp);
					break;
			}
		}

		public ICommand NoCommand =>
			this.noCommand ??
			(this.noCommand = new MvxCommand(() => this.ShowViewModel(this.ViewModelForNoCommand, PrimaryNavigation.ConnectionHelp)));
	}
}
