/*
 * Dialog presenter: plain messages, a Bluetooth settings prompt, yes/no, two-button and choice
 * dialogs, most of them awaited.
 */
using DORRAVEL.IHearYou.Core.ViewModel.Base;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DORRAVEL.IHearYou.Helpers
{
    public interface IDialogPresenter
    {
        void ShowDialog(string msg);
        void ShowDialog(string title, string msg);
        void ShowDialogTurnOnBluetoothSettings(string title, string message);

        /// <summary>
        /// Returns bool?, so callers must handle null as well as true and false.
        /// </summary>
        Task<bool?> ShowYesNoDialog(string msg);

        /// <summary>
        /// Each button tuple pairs a label with the TResult value the task yields when that button
        /// is chosen.
        /// </summary>
        Task<TResult> ShowDialog<TResult>(string title, string body, Tuple<string, TResult> positiveButton,
            Tuple<string, TResult> negativeButton);

        Task<string> ShowChoiceDialog(string title, IEnumerable<string> options);
    }
}
