// Stand-in for UnityEngine.GUIUtility: the system clipboard, kept in the process (host/ may read it).
namespace UnityEngine
{
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}
