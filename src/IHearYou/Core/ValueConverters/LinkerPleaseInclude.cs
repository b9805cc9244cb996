/*
 * Holds methods that refer to two converter types and to the members of ICommand.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using System.Windows.Input;

    public class LinkerPleaseInclude
    {
        private StringLinesConverter Include(StringLinesConverter type)
        {
            return type;
        }

        private BooleanNegationConverter Include(BooleanNegationConverter type)
        {
            return type;
        }

        public void Include(ICommand command)
        {
            // Runs Execute(null) whenever CanExecuteChanged fires and CanExecute(null) returns
            // true.
            command.CanExecuteChanged += (s, e) => { if (command.CanExecute(null)) { command.Execute(null); } };
        }
    }
}
