/*
 * Ear sides; Left is zero, and UndoStacks treats any other value as Right.
 */
namespace DORRAVEL
{
    public enum audEar
    {
        Left,
        Right
    }
}
