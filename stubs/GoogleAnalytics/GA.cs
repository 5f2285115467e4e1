// Stand-in for the Google Analytics plug-in (SA.Analytics.Google): the client's calls do nothing and send nothing.
namespace SA.Analytics.Google
{
    public static class GA_Manager
    {
        public static Client Client { get; } = new Client();
    }

    public class Client
    {
        public void SendEventHit(string category, string action, string label = null, int value = -1, bool nonInteraction = false)
        {
        }
    }
}
