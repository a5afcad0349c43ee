// The Menu scene, built in code as its scene file would be.
using Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using static Example.SceneKit;

namespace Example
{
    public static class MenuScene
    {
        /// <summary>
        /// Creates an EventSystem, a Location prefab tagged Location for MenuManager, and a canvas
        /// with a loading panel that both managers share. Play calls LoadSceneAsync("Game") on the
        /// LoadingManager, and Open runs only once everything exists.
        /// </summary>
        public static void Build()
        {
            Obj("EventSystem").AddComponent<EventSystem>();
            Obj("GameCenterInit").AddComponent<GameCenterInit>();

            var location = Prefab("Location");
            location.tag = "Location";

            var canvas = Obj("MenuCanvas");
            canvas.AddComponent<Canvas>();
            var loadingPanel = Obj("LoadingPanel", canvas.transform);
            Label("LoadingText", loadingPanel.transform, "Loading...");

            var loading = Obj("LoadingManager").AddComponent<LoadingManager>().With("loadingPanel", loadingPanel);
            Press("Play", canvas.transform, loading, "LoadSceneAsync", "Game");

            Obj("MenuManager").AddComponent<MenuManager>()
                .With("loadingPanel", loadingPanel)
                .With("locationPrefab", location);
            Open();
        }
    }
}
