// Stand-in for the Plugin.Connectivity package (not served here): the phone's network state.
// Connected unless a test sets IsConnected to false.
namespace Plugin.Connectivity
{
    public class Connectivity
    {
        public bool IsConnected { get; set; } = true;
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}
