using System.ComponentModel;

namespace DORRAVEL.IHearYou.Core.Helpers
{
    /// <summary>
    /// Marks an object whose PropertyChanged notices are raised through <see cref="ChainPropertyChanged"/>;
    /// the implementer needs a field-like PropertyChanged event, which that helper finds by reflection.
    /// </summary>
    public interface IChainPropertyChanged : INotifyPropertyChanged
    {
    }
}
