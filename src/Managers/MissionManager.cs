using System.Collections;
using UnityEngine;
using Weapons;
using Managers;

namespace Managers
{
    public class MissionManager : MonoBehaviour
    {
        private static MissionManager instance;

        [SerializeField] private Transform[] missionPoints;
        [SerializeField] private Transform[] missionCarPoints;
        [SerializeField] private GameObject[] targetPrefabs;
        [SerializeField] private GameObject missionCamera;

        private Mission currentMission;

        public static MissionManager Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = FindObjectOfType<MissionManager>();
                }

                return instance;
            }
        }

        public int MissionNumber
        {
            get { return PlayerPrefs.GetInt("CurrentMission", 0); }
            protected set { PlayerPrefs.SetInt("CurrentMission", value); }
        }

        public int Reward
        {
            get { return 200 + 100 * MissionNumber; }
        }
        
        private void Start()
        {
            StartCoroutine(WaitingCoroutine());
        }

        private IEnumerator WaitingCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);

                if (Random.Range(0f, 1f) < 0.1f)
                {
                    if(MissionNumber < 1)
                    {
                        GenerateMission();
                    }
                    else
                    {
                        UiManager.Instance.ShowNewMissionButton(true);
                    }

                    break;
                }
            }
        }

        public void GenerateMission()
        {
            var index = MissionNumber >= 1 ? Random.Range(0, targetPrefabs.Length) : targetPrefabs.Length - 1;
            var targetObject = Instantiate(targetPrefabs[index]);

            var car = targetObject.GetComponent<Controllers.CarController>();
            
            if (car != null && Random.Range(0f, 1f) < 0.5f)
            {
                var t = missionCarPoints[Random.Range(0, missionCarPoints.Length)].GetComponent<Waypoint>();
                var n = t.GetRandomNeighbor();

                car.transform.position = t.transform.position + Vector3.up;
                car.transform.LookAt(n.transform);

                car.EnableAi(true, n);
            }
            else
            {
                var agent = targetObject.GetComponent<UnityEngine.AI.NavMeshAgent>();
                Transform t = missionPoints[Random.Range(0, missionPoints.Length)];

                if (agent != null)
                {
                    agent.Warp(t.position + Vector3.up);
                }
                else
                {
                    targetObject.transform.position = t.position + Vector3.up;
                }

                targetObject.transform.rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            }

            targetObject.transform.SetParent(transform);
            var bot = targetObject.GetComponent<Bot>();
            bot.isMissionTarget = true;

            currentMission = new Mission();
            currentMission.target = targetObject.GetComponent<ITargetable>();
            MissionNumber += 1;
            
            UiManager.Instance.ShowNewMissionButton(false);
            UiManager.Instance.ShowMissionPanel(true);

            missionCamera.SetActive(true);
            missionCamera.transform.position = targetObject.transform.position + targetObject.transform.forward * 4f + Vector3.up * 2f + Vector3.right * 2f;
            missionCamera.transform.LookAt(targetObject.transform);
            
            GameManager.Instance.SetPause(true);
        }

        public void ButtonCancelMission()
        {
            MissionNumber -= 1;

            Destroy((currentMission.target as MonoBehaviour).gameObject);
            currentMission = null;

            UiManager.Instance.ShowMissionPanel(false);
            missionCamera.SetActive(false);

            StopAllCoroutines();
            StartCoroutine(WaitingCoroutine());

            GameManager.Instance.SetPause(false);
        }

        public void ButtonAcceptMission()
        {
            UiManager.Instance.ShowMissionPanel(false);
            missionCamera.SetActive(false);

            UiManager.Instance.ShowArrow(true, (currentMission.target as MonoBehaviour).transform);

            GameManager.Instance.SetPause(false);
            GameManager.Instance.OnMissionStart();
            StopAllCoroutines();
        }

        public void OnMissionTargetKill()
        {
            UiManager.Instance.ShowArrow(false, null);

            StartCoroutine(RewardCoroutine());
        }

        private IEnumerator RewardCoroutine()
        {
            yield return new WaitForSeconds(2f);

            UiManager.Instance.ShowWinPanel(true);

            GameManager.Instance.SetPause(true);

            UiManager.Instance.UpdateInfoPanel();
            UiManager.Instance.MoneyChangeAnim();

            AudioManager.PlaySound("Win");
			
#if !UNITY_WEBGL
            GBNHZshow.Instance.Show("win");
#endif

            currentMission = null;

            StartCoroutine(WaitingCoroutine());

            GameManager.Instance.OnMissionDone();
        }

        public void ButtonShowMap()
        {
            UiManager.Instance.ShowMapPanel(true, currentMission != null);

            if(currentMission != null)
            {
                missionCamera.SetActive(true);

                var t = (currentMission.target as MonoBehaviour).transform;
                missionCamera.transform.position = t.position + t.forward * 4f + Vector3.up * 2f + Vector3.right * 2f;
                missionCamera.transform.LookAt(t);
            }

            GameManager.Instance.SetPause(true);
        }

        public void ButtonCloseMap()
        {
            UiManager.Instance.ShowMapPanel(false, false);
            missionCamera.SetActive(false);
            GameManager.Instance.SetPause(false);
        }

        private void OnDestroy()
        {
            if(currentMission != null)
            {
                MissionNumber = Mathf.Max(0, MissionNumber - 1);
            }
        }
    }
}
