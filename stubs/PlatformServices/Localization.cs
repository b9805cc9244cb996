// Stand-in for the maker's DORRAVEL.PlatformServices library (not served): the app only imports the
// Localization namespace and uses nothing from it, so the namespace is declared empty.
namespace DORRAVEL.PlatformServices.Localization
{
}
