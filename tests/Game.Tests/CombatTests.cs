// B1, B2, B3, B9, B11, B18 (JOBS.md): the battle's combat and its HUD, played through the host by typed commands.
// Zombies come from the south; the camera looks north, so the pointer low on the screen aims south.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CombatTests
    {
        private const string NewGame = "button NewGame\nbutton Map1\nbutton Start\nwait 1\n";
        // Admin mode (F12 in the main menu) keeps the player alive; the game goes on from save slot 1.
        private const string AdminContinue = "press f12\nbutton Continue\nbutton Save1\nwait 0.5\n";

        /// <summary>Each position that `objects` printed for the object at that path, in order.</summary>
        private static List<Vector3> At(string output, string path)
            => output.Split('\n').Select(l => Regex.Match(l, @"^(.+) \((-?[\d.]+), (-?[\d.]+), (-?[\d.]+)\)"))
                .Where(m => m.Success && m.Groups[1].Value == path)
                .Select(m => new Vector3(F(m.Groups[2].Value), F(m.Groups[3].Value), F(m.Groups[4].Value))).ToList();

        private static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>Commands that print the screen and then `what` every `step` seconds, `count` times.</summary>
        private static string Sample(int count, float step, string what = "objects Zombie(Clone)\n")
            => string.Concat(Enumerable.Repeat($"wait {step.ToString(CultureInfo.InvariantCulture)}\nscreen\n{what}", count));

        /// <summary>What each `screen` and the commands after it printed, from the first screen on.</summary>
        private static string[] Screens(string output) => output.Split("HUD/Hud/HealthBar/Fill").Skip(1).ToArray();

        [Fact]
        public void B1_MoveSprintWithStaminaTurnToThePointerAndTheCameraFollows()
        {
            string output = HostRun.Run(NewGame + "mouse 960 150\nkey d down\nwait 1\nkey d up\nwait 1\n"
                + "objects Player\nobjects Muzzle\nobjects Main\n"
                + "mouse 1800 540\nwait 0.1\nobjects Muzzle\n"
                + "key w down\nkey leftShift down\nwait 2\nscreen\nobjects Player\nwait 3\nscreen\nobjects Player\n");

            List<Vector3> player = At(output, "Player"), muzzle = At(output, "Player/Weapon_Pistol/Muzzle");
            Assert.Equal(6f, player[0].x, 1); // walking: 6 units a second
            Assert.True(muzzle[0].z < player[0].z - 0.5f); // faces the pointer, south
            Assert.True(muzzle[1].x > player[0].x + 0.5f); // then east
            Vector3 camera = At(output, "Main Camera")[0];
            Assert.Equal(6f, camera.x, 1);
            Assert.Equal(-14f, camera.z, 1); // 20 units back along its 60° pitch

            // Sprinting: 9 units a second while the 4 s of stamina last, then walking.
            Assert.Equal(14f, player[1].z, 0);
            Assert.Equal(38f, player[2].z, 0);
            Assert.Equal(new[] { "[bar 50%]", "[bar 0%]" }, HostRun.Texts(output, "HUD/Stamina/StaminaBar/Fill"));
        }

        [Fact]
        public void B2_FireReloadSwitchSlotsAndEveryFireType()
        {
            // A rifle (automatic, with a laser sight) in slot 2 and the pistol in slot 1.
            string guns = HostRun.Run(AdminContinue + "mouse 960 150\nscreen\nobjects LaserSight\n"
                + "key leftButton down\nwait 0.5\nkey leftButton up\nobjects Bullet\nscreen\n"
                + "press digit1\nobjects LaserSight\nkey leftButton down\nwait 0.5\nkey leftButton up\nscreen\n"
                + "press r\nscreen\nwait 1.3\nscreen\npress digit2\nscreen\n", BattleBot.Saved(BattleBot.Save("Arena", 0, "Rifle")));
            Assert.Equal(new[] { "TÜFEK", "TÜFEK", "TABANCA", "TABANCA", "TABANCA", "TÜFEK" }, HostRun.Texts(guns, "HUD/Hud/WeaponName"));
            // Held half a second: ten rifle shots a second, one pistol shot; R reloads; each slot keeps its magazine.
            Assert.Equal(new[] { "30 / 30", "25 / 30", "11 / 12", "DOLDURULUYOR...", "12 / 12", "25 / 30" },
                HostRun.Texts(guns, "HUD/Hud/Ammo"));
            Assert.Single(At(guns, "LaserSight")); // shown with the rifle only
            List<Vector3> bullets = At(guns, "Bullet(Clone)");
            Assert.Equal(5, bullets.Count);
            Assert.All(bullets, b => Assert.True(b.z < -5f && Math.Abs(b.x) < 0.5f)); // flying south from the muzzle

            // The flamethrower and the sword clear the first wave as it reaches the player.
            string flame = HostRun.Run(AdminContinue + "mouse 960 150\npress g\nwait 5\nkey leftButton down\nwait 6\n"
                + "key leftButton up\nscreen\n", BattleBot.Saved(BattleBot.Save("Arena", 0, "Flamethrower")));
            Assert.StartsWith("Dalga 1 temizlendi", HostRun.Texts(flame, "HUD/Hud/Wave").Single());
            Assert.Equal("40 / 100", HostRun.Texts(flame, "HUD/Hud/Ammo").Single()); // ten a second while burning

            string sword = HostRun.Run(AdminContinue + "mouse 960 150\npress g\nwait 7\n"
                + string.Concat(Enumerable.Repeat("press leftButton\nwait 0.45\n", 16)) + "screen\n", BattleBot.Saved(BattleBot.Save("Arena", 0, "Sword")));
            Assert.StartsWith("Dalga 1 temizlendi", HostRun.Texts(sword, "HUD/Hud/Wave").Single());
            Assert.Equal("YAKIN DÖVÜŞ", HostRun.Texts(sword, "HUD/Hud/Ammo").Single());
        }

        [Fact]
        public void B3_GrenadeFuseKnockbackAndShakeThenLauncherShellChainsAnExploder()
        {
            // A grenade thrown 3 units ahead as the first zombie comes: it lies there until its 2.5 s fuse.
            string output = HostRun.Run(NewGame + "mouse 960 409\npress g\nwait 4.5\npress q\nwait 2.3\n"
                + "objects Grenade(Clone)\nobjects Explosion\nscreen\n"
                + Sample(8, 0.0333f, "objects Zombie(Clone)\nobjects Explosion\nobjects Main\n"));
            Vector3 grenade = At(output, "Grenade(Clone)").Single();
            Assert.Equal(-7f, grenade.z, 0);
            Assert.DoesNotContain("Explosion(Clone)", output.Split("HUD/Hud/HealthBar/Fill")[0]);
            List<string> stock = HostRun.Texts(output, "HUD/Grenades/GrenadeCount");
            Assert.Equal("x1", stock[0]);
            List<string> waves = HostRun.Texts(output, "HUD/Hud/Wave");
            Assert.Equal("DALGA 1 | Kalan zombi: 5", waves[0]);
            Assert.Equal("DALGA 1 | Kalan zombi: 4", waves.Last());

            // Frames after the blast: the camera shakes off its rest, and a zombie that lived moves away from the blast.
            string[] frames = Screens(output).Skip(1).ToArray();
            int blast = Array.FindIndex(frames, f => f.Contains("Explosion(Clone)"));
            Assert.True(blast > 0);
            Vector3 center = At(frames[blast], "Explosion(Clone)").Single();
            Assert.NotEqual(new Vector3(0f, 17.4f, -14f), At(frames[blast], "Main Camera").Single());
            List<Vector3> before = At(frames[blast], "Zombie(Clone)"), after = At(frames[blast + 2], "Zombie(Clone)");
            Assert.Contains(Enumerable.Range(0, before.Count), i =>
                Vector3.Distance(after[i], center) < 3.15f && Vector3.Distance(after[i], center) > Vector3.Distance(before[i], center) + 0.05f);

            // A launcher shell (right button) at the player's feet as an exploder closes in: it dies and blows up in turn.
            string launcher = HostRun.Run(AdminContinue + "mouse 960 540\npress g\nwait 11.8\nscreen\npress rightButton\nwait 0.5\n"
                + "objects Explosion\nscreen\n", BattleBot.Saved(BattleBot.Save("Arena", 4, "GrenadeRifle")));
            Assert.Equal(new[] { "x2", "x1" }, HostRun.Texts(launcher, "HUD/Grenades/GrenadeCount"));
            Assert.Equal(2, At(launcher, "Explosion(Clone)").Count);
            List<string> wave5 = HostRun.Texts(launcher, "HUD/Hud/Wave");
            Assert.Equal("DALGA 5 | Kalan zombi: 21", wave5[0]);
            Assert.True(int.Parse(wave5[1].Split(' ').Last()) < 10);
        }

        [Theory]
        [InlineData(TurretWeapon.MachineGun, "TurretBullet(Clone)", true)]
        [InlineData(TurretWeapon.Shotgun, "ShotgunBullet(Clone)")]
        [InlineData(TurretWeapon.Flame, null)]
        [InlineData(TurretWeapon.Rocket, "Rocket(Clone)")]
        [InlineData(TurretWeapon.Tesla, "LightningArc")]
        public void B9_TurretKillsTheWaveWithItsWeapon(TurretWeapon weapon, string shot, bool laser = false)
        {
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 0, "", s => s.turrets.Add(new TurretSave { z = -10f, weapon = (int)weapon, health = 150f, placed = true, laser = laser })));
            string output = HostRun.Run(AdminContinue + "press g\n" + Sample(16, 0.5f, "objects " + (shot ?? "_") + "\n"), dir);

            Assert.Equal("DALGA 1 | Kalan zombi: 5", HostRun.Texts(output, "HUD/Hud/Wave")[0]);
            Assert.True(int.Parse(HostRun.Texts(output, "HUD/Hud/Wave").Last().Split(' ').Last()) < 5);
            if (shot != null) Assert.NotEmpty(At(output, shot));
        }

        [Theory]
        [InlineData("freeze turret")]
        [InlineData("barbed wire")]
        public void B9_FreezeTurretAndBarbedWireSlowTheWave(string setup)
        {
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 0, "", s =>
            {
                if (setup == "freeze turret")
                    s.turrets.Add(new TurretSave { z = -10f, weapon = (int)TurretWeapon.Freeze, health = 150f, placed = true });
                else
                    for (int i = 0; i < 10; i++)
                        s.barricades.Add(new BarricadeSave { type = (int)BarricadeType.BarbedWire, x = -6f + 2f * (i % 5), z = -14f - 0.6f * (i / 5), health = 300f });
            }));
            string output = HostRun.Run(AdminContinue + "press g\n" + Sample(40, 0.2f), dir);

            // The first zombie's steps: 0.7 units a fifth of a second in the open, about half that in the cold or the wire.
            List<Vector3> first = Screens(output).Select(f => At(f, "Zombie(Clone)")).Where(z => z.Count > 0)
                .Select(z => z[0]).Where(p => p.z < -12f).ToList();
            List<float> steps = first.Zip(first.Skip(1), (a, b) => Vector3.Distance(a, b)).ToList();
            Assert.Contains(steps, s => s > 0.65f);
            Assert.Contains(steps, s => s > 0.25f && s < 0.4f);
        }

        [Fact]
        public void B11_DronesFollowThePlayerAndShootTheWave()
        {
            string dir = BattleBot.Saved(BattleBot.Save("Arena", 0, "", s => { s.droneHealths.Add(120f); s.advancedDroneHealths.Add(250f); }));
            string output = HostRun.Run(AdminContinue + "objects Drone(Clone)\nkey d down\nwait 1\nkey d up\nwait 1\n"
                + "objects Drone(Clone)\nkey a down\nwait 1\nkey a up\npress g\n" + Sample(360, 0.0333f, "objects Bullet\n") + "objects Drone(Clone)\n", dir);

            // Hovering beside and above the player at (0, -4), and along when it walks 6 units east.
            List<Vector3> drones = At(output, "Drone(Clone)");
            Assert.Equal(0.9f, drones[0].x, 1);
            Assert.Equal(3.3f, drones[0].y, 0);
            Assert.InRange(drones[1].x, 6.8f, 6.95f);
            // The advanced drone flies over the left shoulder, the combat drone over the right; shots leave each one.
            Vector3 combat = drones.Last(), advanced = At(output, "AdvancedDrone(Clone)").Last();
            Assert.Equal(-1.8f, advanced.x - combat.x, 1);
            foreach (Vector3 drone in new[] { combat, advanced })
                Assert.Contains(At(output, "Bullet(Clone)"), b => b.y > 3f && Math.Abs(b.x - drone.x) < 0.4f);
            Assert.StartsWith("Dalga 1 temizlendi", HostRun.Texts(output, "HUD/Hud/Wave").Last());
        }

        [Fact]
        public void B18_HudMinimapCrosshairFpsAndFloatingText()
        {
            string output = HostRun.Run(NewGame + "mouse 300 200\nwait 0.1\nobjects Crosshair\nobjects Visual\nobjects Generator\nscreen\n"
                + "press g\nwait 4\nobjects Dot\n");

            Assert.Equal(new Vector3(300f, 200f, 0f), At(output, "HUD/Crosshair").Single()); // follows the pointer
            Assert.Single(At(output, "HUD/Crosshair/Visual"));
            Assert.Equal("30 FPS  33.3 ms", HostRun.Texts(output, "HUD/Fps")[0]);
            // The minimap is centred on the player at (0, -4): the generator 4 units north, the zombies south.
            Assert.Contains("HUD/Minimap/Dots/Generator (0.00, 0.00, 0.00) anchored (0.00, 20.00)", output);
            Assert.Equal(5, Regex.Matches(output, @"HUD/Minimap/Dots/Dot \(.*\) anchored \(-?[\d.]+, -[\d.]+\)").Count);
            Assert.DoesNotContain("BossBar", output);

            // Floating text: each kill's reward rises over the zombie for a moment.
            string kills = HostRun.Run(AdminContinue + "mouse 960 150\npress g\nwait 5\nkey leftButton down\n"
                + string.Concat(Enumerable.Repeat("wait 0.3\nscreen\n", 20)), BattleBot.Saved(BattleBot.Save("Arena", 0, "Flamethrower")));
            Assert.Contains("RewardText(Clone): +$10", kills);
        }

        [Fact]
        public void B18_DebugViewKeySwitchesTheCameraToThePlayersEyesAndBack()
        {
            // F1: the camera at the player's eyes; the mouse turns the view (750 px: a quarter turn) and W walks along it.
            string output = HostRun.Run(NewGame + "mouse 960 540\nwait 0.1\npress f1\nobjects Main\nmouse 1710 540\nwait 0.1\n"
                + "key w down\nwait 1\nkey w up\nobjects Main\npress f1\nwait 0.5\nobjects Main\n");

            List<Vector3> camera = At(output, "Main Camera");
            Assert.Equal(new Vector3(0f, 1.73f, -4f), camera[0]);
            Assert.Equal(new Vector3(6f, 1.73f, -4f), camera[1]);
            // F1 again: the top-down camera, 20 units back along its 60° pitch.
            Assert.Equal(17.4f, camera[2].y, 1);
            Assert.Equal(-14f, camera[2].z, 1);
        }
    }
}
