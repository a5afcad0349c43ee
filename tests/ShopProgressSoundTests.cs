/*
 * Drives the Game and Menu scenes through World and FrameLoop and checks the shop, saved progress,
 * the audio manager and the test activator. Each test judges the game by what the player sees, by
 * the `sound <name>` lines printed to the console and by private fields read through reflection.
 * The helpers below capture the console around an action and count those sound lines. Every test
 * first rebuilds the scene with World.Game or World.Reset, so state from one test does not carry
 * into the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Example;
using Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class ShopProgressSoundTests
    {
        /// <summary>
        /// Reads a field by name through World.Field. When o is null, `o ?? t` passes the Type
        /// itself, so a null object with a type reads a static field of that type.
        /// </summary>
        static object Get(object o, string field, Type t = null)
        {
            return World.Field(o ?? t, field);
        }

        /// <summary>The Game scene after its first frame.</summary>
        static GameScene Game()
        {
            // World.Game has already run one frame after loading, so the test acts on a scene that
            // has had two frames.
            var g = World.Game();
            FrameLoop.RunFrames(1);
            return g;
        }

        /// <summary>
        /// The shop's private items array. As these tests use it, index 1 is the revolver and index
        /// 7 is the fuel entry.
        /// </summary>
        static ShopItem[] Items { get { return (ShopItem[])Get(ShopManager.Instance, "items"); } }

        /// <summary>
        /// The music AudioSource, reached in two reflection steps: first the static instance field
        /// of AudioManager, then that instance's musicSource field.
        /// </summary>
        static AudioSource Music { get { return (AudioSource)Get(Get(null, "instance", typeof(AudioManager)), "musicSource"); } }

        /// <summary>What the action printed, then '|' and what it logged as errors.</summary>
        static string Out(Action a)
        {
            // Output and errors are swapped into separate buffers. The finally restores both
            // streams even when the action throws, so a failing assertion inside the action cannot
            // leave the console redirected.
            TextWriter o = Console.Out, e = Console.Error;
            StringWriter so = new StringWriter(), se = new StringWriter();
            Console.SetOut(so);
            Console.SetError(se);
            try { a(); }
            finally { Console.SetOut(o); Console.SetError(e); }
            // StringWriter's ToString gives its text, so the result is the printed text, then a
            // bar, then the error text. An action that only logs an error returns a string that
            // starts with the bar.
            return so + "|" + se;
        }

        static int Sounds(string printed, string name)
        {
            // The name is used as a regex, so a pattern such as Kick[12] also works. The \b stops
            // a longer name from counting: "sound Coin" is found in "sound Coin\n" but not in
            // "sound Coins".
            return Regex.Matches(printed, "sound " + name + "\\b").Count;
        }

        [Fact]
        public void ShopAreaOpensTheShopThatSellsWeaponsAmmoAndFuel()
        {
            Game();
            // Walking left for three seconds reaches the shop area, and 960 money covers every
            // purchase below.
            CrossPlatformInputManager.SetAxis("Horizontal", -1);
            World.Run(3);
            Assert.True(World.Shown("Shop"));
            GameManager.Money = 960;
            Assert.True(World.Tap("Shop"));
            // An open shop pauses the game with timeScale 0. Closing it sets timeScale back to 1.
            Assert.Equal(0, Time.timeScale);
            var slot = Items[1].slot;
            // The shop list holds eight slots under one parent, one for each shop item.
            Assert.Equal(8, slot.transform.parent.childCount);
            Assert.Equal(new[] { "Revolver", "300" }, new[] { slot.nameText.text, slot.priceText.text });
            Assert.Equal("BUY FUEL", Items[7].slot.buyAmmoText.GetComponent<UnityEngine.UI.Text>().text);

            // "Buy 2" is item index 1. The first purchase costs the full price, 960 - 300 = 660.
            // Afterwards the slot shows the ammo price, 60, and 12 rounds.
            Assert.Equal(1, Sounds(Out(() => Program.Run("tap Buy 2")), "Buy"));
            Assert.Equal(new[] { "660", "60", "12" }, new[] { World.Text("ShopMoney"), slot.priceText.text, slot.ammoText.text });
            Assert.True(ShopManager.Instance.IsItemOwned(1));
            // The item is owned now, so a second tap charges only the ammo price: 660 - 60 = 600,
            // and stored ammo goes from 12 to 24.
            Program.Run("tap Buy 2");
            Assert.Equal(600, GameManager.Money);
            Assert.Equal(24, Items[1].weapon.StoredAmmo);
            // "Buy 8" is the fuel item 7: 600 - 500 = 100, which leaves one fuel tank.
            Program.Run("tap Buy 8");
            Assert.Equal(new[] { "100", "1" }, new[] { World.Text("ShopMoney"), Items[7].slot.ammoText.text });

            Assert.True(World.Tap("CloseShop"));
            Assert.Equal(1, Time.timeScale);
            Assert.True(World.Shown("Fly"));
            Assert.Equal("1", World.Text("FuelTanks"));
            // Walking right for two seconds leaves the area, so the Shop button is no longer
            // shown.
            CrossPlatformInputManager.SetAxis("Horizontal", 1);
            World.Run(2);
            Assert.False(World.Shown("Shop"));
        }

        /// <summary>
        /// Each row gives the item, whether it is already owned, the starting money, the money left
        /// and the stock gained. Having exactly the price is enough to buy. One less changes
        /// nothing: no money is taken, no stock is added, ownership stays as it was and no Buy
        /// sound plays. Owned rows charge the ammo price instead of the full price, 60 for item 1
        /// and 100 for item 7.
        /// </summary>
        [Theory]
        [InlineData(1, false, 300, 0, 12)]
        [InlineData(1, false, 299, 299, 0)]
        [InlineData(1, true, 60, 0, 12)]
        [InlineData(1, true, 59, 59, 0)]
        [InlineData(7, false, 500, 0, 1)]
        [InlineData(7, false, 499, 499, 0)]
        [InlineData(7, true, 100, 0, 1)]
        public void ShopChargesThePriceFirstThenTheAmmoPriceWhileTheMoneyCovers(int item, bool owned, int money, int left, int gained)
        {
            var g = Game();
            if (owned)
            {
                // Marks the item as owned through its saved preference, so the purchase below
                // charges only the ammo price.
                PlayerPrefs.SetInt("Owned" + item, 1);
            }
            GameManager.Money = money;
            // For fuel the stock is the player's tank count. For any other item it is that
            // weapon's stored ammo.
            Func<int> stock = () => item == 7 ? g.player.JetpackTanks : Items[item].weapon.StoredAmmo;
            int before = stock();
            string said = Out(() => ShopManager.Instance.ButtonBuyItem(item));
            Assert.Equal(left, GameManager.Money);
            Assert.Equal(gained, stock() - before);
            // The item becomes owned only through a purchase that succeeded. An owned item stays
            // owned whatever happens.
            Assert.Equal(owned || gained > 0, ShopManager.Instance.IsItemOwned(item));
            Assert.Equal(gained > 0 ? 1 : 0, Sounds(said, "Buy"));
        }

        [Fact]
        public void MoneyItemsAmmoFuelAndMissionSurviveARestart()
        {
            // The PLAYERPREFS variable points saved values at a temporary file so they outlive the
            // reload below. The finally clears the variable and deletes the file.
            string file = Path.GetTempFileName();
            Environment.SetEnvironmentVariable("PLAYERPREFS", file);
            try
            {
                var g = Game();
                PlayerPrefs.SetInt("CurrentMission", 3);
                // 1000 money pays for item 1 at 300, then fuel at 500, then fuel again at its ammo
                // price of 100, leaving 100 for the check after the restart.
                GameManager.Instance.AddMoney(1000);
                foreach (int item in new[] { 1, 7, 7 })
                {
                    ShopManager.Instance.ButtonBuyItem(item);
                }
                // Switches to the revolver through weapon slot 3, attacks twice and flies for one
                // second, so ammo and fuel differ from their starting values.
                World.Tap("ChangeWeapon");
                Program.Run("tap WeaponSlot 3");
                World.Run(1);
                World.Tap("Attack");
                World.Run(1);
                World.Tap("Attack");
                World.Run(1);
                World.Tap("Fly");
                World.Run(1);
                var revolver = Items[1].weapon;
                var saved = new[] { revolver.LoadedAmmo, revolver.StoredAmmo, (int)g.player.JetpackFuel, g.player.JetpackTanks };
                // The snapshot must show 11 loaded rounds, 0 stored rounds and one tank. Fuel only
                // has to be partly used, between 1 and 19.
                Assert.Equal(new[] { 11, 0, 1 }, new[] { saved[0], saved[1], saved[3] });
                Assert.InRange(saved[2], 1, 19);
                // Saved mission 3 makes the next generated mission number 4. It is accepted before
                // quitting, yet after the restart the mission number is still 3.
                MissionManager.Instance.GenerateMission();
                Assert.Equal("Mission: 4", World.Text("MissionTitle"));
                World.Tap("Accept");
                Application.Quit();

                // Loads the scene again from the same prefs file and compares every saved value:
                // money, ownership, ammo, fuel, tanks and mission number.
                g = Game();
                Assert.Equal("100", World.Text("Money"));
                Assert.True(ShopManager.Instance.IsItemOwned(1));
                revolver = Items[1].weapon;
                Assert.Equal(saved, new[] { revolver.LoadedAmmo, revolver.StoredAmmo, (int)g.player.JetpackFuel, g.player.JetpackTanks });
                Assert.Equal(3, MissionManager.Instance.MissionNumber);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PLAYERPREFS", null);
                File.Delete(file);
            }
        }

        [Fact]
        public void GameSoundsPlayByNameFromTheSoundsFolderLoadedOnce()
        {
            // Loads Game without the extra frame, so the music line printed right at the start is
            // captured by the run below.
            World.Reset();
            SceneManager.LoadScene("Game");
            Assert.Equal(1, Sounds(World.Run(0.1f), "Game"));
            var clips = (Dictionary<string, AudioClip>)Get(null, "audioClips", typeof(AudioManager));
            // The clip dictionary's keys must equal the names of the .wav files in
            // Resources/Sounds. Every file is loaded, and nothing else is.
            var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources", "Sounds"), "*.wav");
            Assert.Equal(files.Select(Path.GetFileNameWithoutExtension).OrderBy(n => n), clips.Keys.OrderBy(n => n));
            // One attack plays either Kick1 or Kick2, exactly once.
            Assert.Equal(1, Sounds(Out(() => World.Tap("Attack")), "Kick[12]"));

            SceneManager.LoadScene("Menu");
            Assert.Equal(1, Sounds(World.Run(0.1f), "Menu"));
            // Loading Menu keeps the same dictionary object, so the clips are loaded only once,
            // and the music source now holds the Menu clip.
            Assert.Same(clips, Get(null, "audioClips", typeof(AudioManager)));
            Assert.Same(clips["Menu"], Music.clip);
        }

        [Fact]
        public void MusicRestartsOnlyForAnotherOrAStoppedClipAndAlwaysTakesTheVolume()
        {
            Game();
            // Game music is already playing, so asking for it again prints nothing. The volume
            // still changes to 0.2.
            Assert.Equal(0, Sounds(Out(() => AudioManager.PlayMusic("Game", 0.2f)), "Game"));
            Assert.Equal(0.2f, Music.volume);
            // A different clip restarts the music.
            Assert.Equal(1, Sounds(Out(() => AudioManager.PlayMusic("Menu", 0.3f)), "Menu"));
            AudioManager.StopMusic();
            // After StopMusic, the same clip starts again and takes the new volume.
            Assert.Equal(1, Sounds(Out(() => AudioManager.PlayMusic("Menu", 0.7f)), "Menu"));
            Assert.Equal(0.7f, Music.volume);
            Assert.True(Music.isPlaying);
        }

        [Fact]
        public void EightTwoDSoundsPlayAtOnceAndANinthIsDropped()
        {
            Game();
            World.Run(1);
            Action nine = () => { for (int i = 0; i < 9; i++) AudioManager.PlaySound("Coin"); };
            // Nine plays in one moment print only eight. The ninth is dropped.
            Assert.Equal(8, Sounds(Out(nine), "Coin"));
            // While all eight are still playing, one more call prints nothing.
            Assert.Equal(0, Sounds(Out(() => AudioManager.PlaySound("Coin")), "Coin"));
            // After 0.55 s the eight have ended, so another nine calls again print eight.
            World.Run(0.55f);
            Assert.Equal(8, Sounds(Out(nine), "Coin"));
        }

        [Fact]
        public void AManagerPlacedInTheSceneIsSetUpOnItsFirstCall()
        {
            World.Reset();
            // An AudioManager added by hand, with no scene loaded. The first PlaySound call must
            // play the sound and keep this component as the static instance.
            var placed = new GameObject("Speaker").AddComponent<AudioManager>();
            Assert.Equal(1, Sounds(Out(() => AudioManager.PlaySound("Coin")), "Coin"));
            Assert.Same(placed, Get(null, "instance", typeof(AudioManager)));
        }

        /// <summary>
        /// With duration 0 the clip plays once and its source is removed after 0.5 s, the clip
        /// length these rows assume. A positive duration loops the clip and removes it after that
        /// duration.
        /// </summary>
        [Theory]
        [InlineData(0f, 0.5f)]
        [InlineData(2f, 2f)]
        public void AThreeDSoundIsAddedToItsObjectAndRemovedAfterTheClipOrItsDuration(float duration, float lasts)
        {
            var g = Game();
            AudioSource source = null;
            // The object overload adds the AudioSource to the crate itself and returns it.
            Assert.Equal(1, Sounds(Out(() => source = AudioManager.PlaySound("Whip", g.crate, duration)), "Whip"));
            Assert.Same(source, g.crate.GetComponent<AudioSource>());
            // spatialBlend 1 makes the sound fully 3D. Looping is on only when the duration is
            // positive.
            Assert.Equal(new[] { 1f, duration > 0 ? 1 : 0 }, new[] { source.spatialBlend, source.loop ? 1 : 0 });
            // The source must still exist 0.05 s before the expected end and be gone 0.05 s after
            // it. The crate itself stays active.
            World.Run(lasts - 0.05f);
            Assert.NotNull(g.crate.GetComponent<AudioSource>());
            World.Run(0.1f);
            Assert.Null(g.crate.GetComponent<AudioSource>());
            Assert.True(g.crate.activeSelf);
        }

        [Fact]
        public void AnUnknownNameLogsItsErrorAndPlaysNothing()
        {
            var g = Game();
            // All four play overloads are called with an unknown name. Each must print nothing and
            // log the same one error line, and the object overload must return null.
            var calls = new Action[]
            {
                () => AudioManager.PlayMusic("Nope"),
                () => AudioManager.PlaySound("Nope"),
                () => AudioManager.PlaySound("Nope", Vector3.zero),
                () => Assert.Null(AudioManager.PlaySound("Nope", g.crate, 0)),
            };
            foreach (var call in calls)
            {
                Assert.Equal("|Не загружен аудио клип \"Nope\"\n", Out(call));
            }
            // None of the calls left an AudioSource on the crate.
            Assert.Null(g.crate.GetComponent<AudioSource>());
        }

        [Fact]
        public void HoldingFire1FiresTheLauncherAtItsRateAndEachRoundMarksTheTargetOnce()
        {
            Game();
            // Holding Fire1 for one second makes five hit marks, all within 0.01 of the point (20,
            // 1, -0.5).
            Input.SetButton("Fire1", true);
            World.Run(1);
            Func<Transform[]> marks = () => Object.FindObjectsOfType<Transform>().Where(t => t.name == "HitMark").ToArray();
            Assert.Equal(5, marks().Length);
            Assert.All(marks(), m => Assert.True(Vector3.Distance(new Vector3(20, 1, -0.5f), m.position) < 0.01f));
            // Two more seconds add only five marks, ten in total. After pressing R, one more
            // second adds five again.
            World.Run(2);
            Assert.Equal(10, marks().Length);
            Input.PressKey(KeyCode.R);
            World.Run(1);
            Assert.Equal(15, marks().Length);
        }

        [Fact]
        public void TestActivatorHidesItsObjectsOnTheFirstFrame()
        {
            var g = Game();
            // Reads the TestActivator's private testObjects list. It must include the scene's test
            // object, and every object in it must be inactive.
            var listed = (GameObject[])Get(Object.FindObjectOfType<TestActivator>(), "testObjects");
            Assert.Contains(g.testObject, listed);
            Assert.All(listed, o => Assert.False(o.activeSelf));
        }
    }
}
