// The three benches of a battle map, each with its menu.
using UnityEngine;

namespace GameHost
{
    internal static class Benches
    {
        public static BenchMenu[] Build(Battle b) => new BenchMenu[0];

        public static Bench[] All(BenchMenu[] menus)
        {
            var benches = new Bench[menus.Length];
            return benches;
        }
    }
}
