// Stand-in for DarkTonic's Master Audio: the game only imports its namespace, so nothing of it is needed.
namespace DarkTonic.MasterAudio
{
    internal static class Placeholder
    {
    }
}
