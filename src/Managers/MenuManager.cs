/*
 * Sets up the menu scene. If no object tagged Location exists, it creates a Location that persists
 * across scenes. Each time the menu is enabled it shows the loading panel until GBNHZinit reports
 * a load through OnAdsLoaded.
 */
namespace Managers
{
    using UnityEngine;
    using UnityEngine.SceneManagement;

    public class MenuManager : MonoBehaviour
    {
        [SerializeField] private GameObject loadingPanel;
        [SerializeField] private GameObject locationPrefab;

        private void Start()
        {
            GameObject location = GameObject.FindGameObjectWithTag("Location");

            if (location == null)
            {
                // DontDestroyOnLoad keeps this instance across later scene loads.
                DontDestroyOnLoad(Instantiate(locationPrefab));
            }
        }

        private void OnEnable()
        {
            loadingPanel.SetActive(true);

            GBNHZinit.AddOnLoadListener(OnAdsLoaded);

            AudioManager.PlayMusic("Menu", 1);
        }

        private void OnDisable()
        {
            // Unregistering on disable keeps the callback from reaching a disabled or destroyed
            // menu.
            GBNHZinit.RemoveOnLoadListener(OnAdsLoaded);
        }

        private void OnAdsLoaded(bool ok)
        {
            // The bool result is not checked, so the panel hides whether or not loading succeeded.
            loadingPanel.SetActive(false);
        }
    }
}
