// The benches of a battle map, each with its menu: the weapon market, the turret bench and the barracks.
using UnityEngine;

namespace GameHost
{
    internal static class Benches
    {
        /// <summary>
        /// Builds the three menus first, then a bench object for each at its fixed spot, and
        /// returns them in market, barracks, turret order. Hud takes each bench's Menu in the same
        /// order.
        /// </summary>
        public static Bench[] Build(Battle b)
        {
            WeaponMarketMenu market = MarketUi.Build(b);
            BarracksMenu barracks = BarracksUi.Build(b);
            TurretMenu turret = TurretUi.Build(b);
            return new[]
            {
                Bench("MarketBench", "Silah Tezgahı", new Vector3(-6f, 0f, -4f), market),
                Bench("BarracksBench", "Kışla", new Vector3(6f, 0f, -4f), barracks),
                Bench("TurretBench", "Taret Tezgahı", new Vector3(0f, 0f, -8f), turret),
            };
        }

        /// <summary>
        /// Each bench is a brown 1.5 x 1 x 0.8 box resting on the ground, with a Bench component
        /// that carries its shown title and its menu.
        /// </summary>
        private static Bench Bench(string name, string title, Vector3 at, BenchMenu menu)
        {
            GameObject go = Parts.Node(name, null, at);
            Parts.Visual("Model", go.transform, new Vector3(0f, 0.5f, 0f), new Vector3(1.5f, 1f, 0.8f), new Color(0.45f, 0.35f, 0.25f));
            return go.AddComponent<Bench>().Set("displayName", title).Set("menu", menu);
        }
    }
}
