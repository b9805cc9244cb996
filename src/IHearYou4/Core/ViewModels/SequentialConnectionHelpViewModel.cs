/*
 * Base for the linear tutorial steps: MoveNext opens the type named by NextViewModelInSequence in
 * the host from HostForNextViewModel. That host is ConnectionHelp unless a subclass overrides it,
 * as the on-head screen does with Sidebar.
 */
using System;
using System.Windows.Input;
using DORRAVEL.IHearYou.Core.Enums;
using DORRAVEL.IHearYou.Core.Helpers;

using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.ViewModels
{
    public abstract class SequentialConnectionHelpViewModel : BaseConnectionHelpViewModel
    {
        private ICommand _moveNext;

        internal SequentialConnectionHelpViewModel(
            IStringResources stringResources,
            int? progressPercentage) : base(stringResources, progressPercentage)
        {
        }

        /// <summary>
        /// Built on first read and cached, with no can-execute check.
        /// </summary>
        public ICommand MoveNext =>
            this._moveNext ??
            (this._moveNext = new MvxCommand(() => this.ShowViewModel(this.NextViewModelInSequence, this.HostForNextViewModel)));

        protected abstract Type NextViewModelInSequence { get; }

        protected virtual PrimaryNavigation HostForNextViewModel => PrimaryNavigation.ConnectionHelp;

    }
}
