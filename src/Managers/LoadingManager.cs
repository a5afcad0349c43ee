/*
 * Scene singleton that starts an asynchronous scene load and shows a loading panel.
 */
namespace Managers
{
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.SceneManagement;

    public class LoadingManager : MonoBehaviour
    {
        private static LoadingManager instance;

        [SerializeField] private GameObject loadingPanel;

        public static LoadingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<LoadingManager>();
                }

                return instance;
            }
        }

        private void OnDestroy()
        {
            // Clearing the cached reference lets Instance find the next scene's manager instead of
            // returning a destroyed one.
            instance = null;
        }

        public void LoadSceneAsync(string name)
        {
            // The load is started first and the panel shown right after; nothing here hides it
            // again.
            SceneManager.LoadSceneAsync(name);

            if (loadingPanel != null)
            {
                loadingPanel.SetActive(true);
            }
        }
    }
}
