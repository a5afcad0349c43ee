/*
 * Scene singleton that receives game events and rolls random enemy spawns through EnemyManager. It
 * keeps money in PlayerPrefs and refreshes the UI and shop after each change. Start resets the
 * time scale and starts the game music. The first branches only spawn when none of a kind exist,
 * while the else branches can add more to an existing one.
 */
namespace Managers
{
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using System.Linq;

    public class GameManager : MonoBehaviour
    {
        private static GameManager instance;

        private int missionNo = 1;

        public static GameManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = GameObject.FindObjectOfType<GameManager>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Stored in PlayerPrefs under Money, so the balance persists between sessions; a missing
        /// key reads as 0.
        /// </summary>
        public static int Money
        {
            get
            {
                return PlayerPrefs.GetInt("Money", 0);
            }

            set
            {
                PlayerPrefs.SetInt("Money", value);
            }
        }

        private void Start()
        {
            // Time.timeScale is global and survives scene loads, so a pause set by SetPause is
            // cleared here.
            Time.timeScale = 1;

            AudioManager.PlayMusic("Game");
        }

        #region EVENTS
        public void OnHumanKill()
        {
            if (EnemyManager.Instance.TrucksCount < 1 && Random.Range(0f, 1f) < 0.25f)
            {
                EnemyManager.Instance.SpawnMilitaryTruck();
            }
        }

        public void OnCarKill()
        {
            // With no truck, a kill spawns one half the time; with exactly one, 10% of kills add
            // two more, giving three.
            if (EnemyManager.Instance.TrucksCount < 1 && Random.Range(0f, 1f) < 0.5f)
            {
                EnemyManager.Instance.SpawnMilitaryTruck();
            }
            else if (EnemyManager.Instance.TrucksCount == 1 && Random.Range(0f, 1f) < 0.1f)
            {
                EnemyManager.Instance.SpawnMilitaryTruck();
                EnemyManager.Instance.SpawnMilitaryTruck();
            }

            if (EnemyManager.Instance.HelicoptersCount < 1 && Random.Range(0f, 1f) < 0.2f)
            {
                EnemyManager.Instance.SpawnHelicopter();
            }
            else if (EnemyManager.Instance.HelicoptersCount == 1 && Random.Range(0f, 1f) < 0.05f)
            {
                EnemyManager.Instance.SpawnHelicopter();
            }
        }

        public void OnMissionStart()
        {
        }

        public void OnMissionDone()
        {
            // Chances grow with the mission number: mission 4 gives 0.5 + 0.2 = 0.7 for a first
            // truck and 0.25 + 0.04 = 0.29 for a first helicopter.
            if (EnemyManager.Instance.TrucksCount < 1 && Random.Range(0f, 1f) < 0.5f + 0.05f * MissionManager.Instance.MissionNumber)
            {
                EnemyManager.Instance.SpawnMilitaryTruck();
            }
            else if (EnemyManager.Instance.TrucksCount == 1 && Random.Range(0f, 1f) < 0.1f + 0.01f * MissionManager.Instance.MissionNumber)
            {
                EnemyManager.Instance.SpawnMilitaryTruck();
                EnemyManager.Instance.SpawnMilitaryTruck();
            }

            if (EnemyManager.Instance.HelicoptersCount < 1 && Random.Range(0f, 1f) < 0.25f + 0.01f * MissionManager.Instance.MissionNumber)
            {
                EnemyManager.Instance.SpawnHelicopter();
            }
            else if (EnemyManager.Instance.HelicoptersCount == 1 && Random.Range(0f, 1f) < 0.05f + 0.005f * MissionManager.Instance.MissionNumber)
            {
                EnemyManager.Instance.SpawnHelicopter();
            }

            // The mission's reward is paid after the spawn rolls.
            AddMoney(MissionManager.Instance.Reward);
        }

        public void OnObjectKill()
        {
        }

        public void OnHelicopterKill()
        {

        }

        public void OnTruckKill()
        {

        }

        public void OnSoldierKill()
        {

        }
        #endregion

        public void AddMoney(int amount)
        {
            // Negative amounts spend money, but the balance stops at 0: 30 plus -50 gives 0.
            Money = Mathf.Max(0, Money + amount);
            UiManager.Instance.MoneyChangeAnim();
            UiManager.Instance.UpdateInfoPanel();
            ShopManager.Instance.UpdateShop();

            if(amount > 0)
            {
                // The coin sound plays only for gains.
                AudioManager.PlaySound("Coin");
            }
        }

        public void SetPause(bool pause)
        {
            // Time scale 0 stops FixedUpdate and scaled time; unpausing always restores 1.
            Time.timeScale = pause ? 0 : 1;
        }
    }
}
