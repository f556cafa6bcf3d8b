// The project's build settings: the scenes in build order, each built in code.
using UnityEngine;

namespace GameHost
{
    internal static class Scenes
    {
        public static void Register()
        {
            Parts.NameLayers();
            Engine.RegisterScene("MainMenu", MenuScene.Build);
            BattleScene.Register();
            Engine.RegisterScene("Samples", SampleScene.Build);
        }
    }
}
