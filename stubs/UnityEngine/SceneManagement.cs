// Stand-in for UnityEngine.SceneManagement: only imported by the scripts; the host builds scenes itself.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
