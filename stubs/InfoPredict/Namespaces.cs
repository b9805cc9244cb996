// Stand-in for the maker's DORRAVEL.InfoPredict library (not served): namespaces the app imports without using
// anything from them, declared empty.
namespace DORRAVEL.InfoPredict.Core
{
}

namespace DORRAVEL.InfoPredict.Creation
{
}

namespace DORRAVEL.InfoPredict.Platform.Core
{
}

namespace DORRAVEL.InfoPredict.Platform.Core.Actions
{
}

namespace DORRAVEL.InfoPredict.Platform.Core.GraphHelpers
{
}

namespace DORRAVEL.InfoPredict.Platform.DataSyncers
{
}

namespace DORRAVEL.InfoPredict.Platform.EulearCore
{
}

namespace DORRAVEL.InfoPredict.Platform.UserDetectionOfProfiles
{
}

namespace DORRAVEL.InfoPredict.Platform.Audiograms
{
}
