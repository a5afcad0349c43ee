/*
 * Follows the path from menu to game. Menu plays its music with the loading panel hidden. Play
 * shows the loading panel, and within half a second the Game scene plays its music, runs at normal
 * speed and shows the walking panel with the current money. After each load, including a return to
 * Menu, exactly one Location-tagged transform exists.
 */
using Managers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests
    {
        [Fact]
        public void MenuKeepsOneLocationAndPlayLoadsTheGameHud()
        {
            World.Reset();
            SceneManager.LoadScene("Menu");
            string menu = World.Run(0.1f);
            Assert.Contains("sound Menu", menu);
            Assert.False(World.Shown("LoadingPanel"));
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.CompareTag("Location"));

            Assert.True(World.Tap("Play"));
            Assert.True(World.Shown("LoadingPanel"));
            string game = World.Run(0.5f);
            Assert.Contains("sound Game", game);
            Assert.Equal(1, Time.timeScale);
            Assert.True(World.Shown("WalkingPanel"));
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.CompareTag("Location"));
            Assert.Equal(GameManager.Money.ToString(), World.Text("Money"));

            SceneManager.LoadScene("Menu");
            World.Run(0.1f);
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.CompareTag("Location"));
        }
    }
}
