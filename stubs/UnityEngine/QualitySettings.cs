// Stand-in for UnityEngine.QualitySettings: the quality levels and the chosen one, held only.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static int level = 3;

        /// <summary>Unity's default quality levels.</summary>
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel() => level;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
            => level = Mathf.Clamp(index, 0, names.Length - 1);
    }
}
