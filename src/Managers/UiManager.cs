/*
 * Holds the HUD and menu panels and switches them as game state changes, reached by other code
 * through the static Instance. UpdateGui shows the control set for the player's current movement
 * state. Each full-screen panel hides the joystick and driving canvases when opened and calls
 * UpdateGui when closed, so the right controls come back. The PlayerController is looked up again
 * when missing, so these calls work even before Start has run.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Weapons;
using Controllers;

namespace Managers {
	public class UiManager : MonoBehaviour {

		/// <summary>
		/// Filled by Instance on first access and stays null until a UiManager is found in the
		/// scene.
		/// </summary>
		static UiManager instance;

        [Header("GUI")]
		[SerializeField] GameObject walkingControlPanel;
		[SerializeField] GameObject flyingControlPanel;
		[SerializeField] GameObject drivingControlPanel;
		[SerializeField] GameObject drivingCanvas;
		[SerializeField] GameObject joyCanvas;
		[SerializeField] GameObject climbingControlPanel;
		[SerializeField] GameObject attackButton;
		[SerializeField] GameObject useCarButton;
		[SerializeField] GameObject ropeButton;
		[SerializeField] GameObject jetpackButton;
		[SerializeField] GameObject crosshair;
		[SerializeField] GameObject defaultCrosshair;
		[SerializeField] Canvas canvas;

		[Header("Walking panel")]
		[SerializeField] Text ammoText;
		[SerializeField] Image weaponIconImage;

		[Header("Info panel")]
		[SerializeField] GameObject newMissionButton;
		[SerializeField] GameObject arrow;
		[SerializeField] Text moneyText;
		[SerializeField] Animator moneyAnimator;
		[SerializeField] Image fillHealth;
		[SerializeField] Text regenTimeText;
		[SerializeField] Image fillFuel;
		[SerializeField] GameObject fuelBar;
		[SerializeField] Text fuelTanksText;
        [SerializeField] Transform floatingHpLoseTextSpawn;
        [SerializeField] Transform floatingHpGainTextSpawn;
		[SerializeField] GameObject floatingHpLoseTextPrefab;
        [SerializeField] GameObject floatingHpGainTextPrefab;

		[Header("Mission panel")]
		[SerializeField] GameObject missionPanel;
		[SerializeField] Text missionTitle;

		[Header("Map panel")]
		[SerializeField] GameObject mapPanel;
		[SerializeField] Text mapMissionTitle;
		[SerializeField] GameObject mapMissionInfoPanel;

		[Header("Shop panel")]
		[SerializeField] GameObject shopPanel;
		[SerializeField] GameObject shopButton;

		[Header("Lose panel")]
		[SerializeField] GameObject losePanel;

		[Header("Win panel")]
		[SerializeField] GameObject winPanel;
		[SerializeField] Text rewardText;

        [Header("Pause panel")]
        [SerializeField] GameObject pausePanel;

        [Header("Weapon panel")]
        [SerializeField] GameObject weaponPanel;

		PlayerController playerController;

		/// <summary>
		/// Searches the scene on first access and caches the result; while none is found it returns
		/// null and searches again on each access.
		/// </summary>
		public static UiManager Instance {
			get {
				if (instance == null) {
					instance = FindObjectOfType<UiManager>();
				}
				return instance;
			}
		}

		void Start() {
			playerController = FindObjectOfType<PlayerController>();
		}

		/// <summary>
		/// Each movement panel is active only when the player's state matches it. joyCanvas stays
		/// on for climbing, walking and flying, driving uses drivingCanvas instead, and the
		/// crosshair shows only while walking.
		/// </summary>
		public void UpdateGui() {
			if (playerController == null) {
				playerController = FindObjectOfType<PlayerController>();
			}

			walkingControlPanel.SetActive(playerController.CurrentState == PlayerController.State.Walking);
			flyingControlPanel.SetActive(playerController.CurrentState == PlayerController.State.Flying);
			drivingControlPanel.SetActive(playerController.CurrentState == PlayerController.State.Driving);
			drivingCanvas.SetActive(playerController.CurrentState == PlayerController.State.Driving);
			climbingControlPanel.SetActive(playerController.CurrentState == PlayerController.State.Climbing);
			joyCanvas.SetActive(
				playerController.CurrentState == PlayerController.State.Climbing ||
				playerController.CurrentState == PlayerController.State.Walking ||
				playerController.CurrentState == PlayerController.State.Flying
			);
			crosshair.SetActive(playerController.CurrentState == PlayerController.State.Walking);
		}

		/// <summary>
		/// Greys the attack button out rather than hiding it, unlike UseCarButton, which hides its
		/// whole button.
		/// </summary>
		public void AttackButton(bool active) {
			attackButton.GetComponent<Button>().interactable = active;
		}

		public void UseCarButton(bool active) {
			useCarButton.SetActive(active);
		}

		public void JetpackButton(bool active) {
			jetpackButton.GetComponent<Button>().interactable = active;
		}

		/// <summary>
		/// The fuel bar goes with the jetpack button, so both appear and disappear together.
		/// </summary>
		public void ShowJetpackButton(bool show) {
			jetpackButton.SetActive(show);
			fuelBar.SetActive(show);
		}

		public void HideControls() {
			joyCanvas.SetActive(false);
			drivingCanvas.SetActive(false);
		}

		/// <summary>
		/// The custom crosshair and the default one are exclusive: enabling one disables the other.
		/// Its position is treated as a screen point, since CrosshairRay passes it to
		/// ScreenPointToRay.
		/// </summary>
		public void CrosshairPos(Vector3 pos, bool enable = true) {
			crosshair.SetActive(enable);
			crosshair.transform.position = pos;
			defaultCrosshair.SetActive(!enable);
		}

		/// <summary>
		/// Returns false with a default ray while the crosshair is hidden, as outside the walking
		/// state; otherwise casts from the main camera through the crosshair.
		/// </summary>
		public bool CrosshairRay(out Ray ray) {
			ray = new Ray();
			if (!crosshair.activeInHierarchy) {
				return false;
			}

			ray = Camera.main.ScreenPointToRay(crosshair.transform.position);
			return true;
		}

		/// <summary>
		/// The attack and rope buttons each carry a ButtonCooldown; these methods set its length or
		/// start it.
		/// </summary>
		public void SetAttackCooldownTime(float cooldownTime) {
			attackButton.GetComponent<ButtonCooldown>().Cooldown = cooldownTime;
		}

		public void StartAttackCooldown() {
			attackButton.GetComponent<ButtonCooldown>().StartCooldown();
		}

		public void StartRopeCooldown() {
			ropeButton.GetComponent<ButtonCooldown>().StartCooldown();
		}

		public void SetRopeCooldownTime(float cooldownTime) {
			ropeButton.GetComponent<ButtonCooldown>().Cooldown = cooldownTime;
		}

		/// <summary>
		/// Shows loaded over stored, so 7 and 30 give "7 / 30"; with showAmmo false the text still
		/// updates but is hidden.
		/// </summary>
		public void UpdateWeapon(Sprite icon, int loaded, int stored, bool showAmmo = true) {
			weaponIconImage.sprite = icon;
			ammoText.text = loaded + " / " + stored;
			ammoText.gameObject.SetActive(showAmmo);
		}

		public void UpdateInfoPanel() {
			if (playerController == null) {
				playerController = FindObjectOfType<PlayerController>();
			}
			moneyText.text = GameManager.Money.ToString();
			// Health is cast to float before dividing so integer values don't truncate: 30 of 100
			// fills 0.3 rather than 0.
			fillHealth.fillAmount = (float)playerController.Health / playerController.HealthMax;
			fillFuel.fillAmount = playerController.JetpackFuel / playerController.JetpackCapacity;
			fuelTanksText.text = playerController.JetpackTanks.ToString();
		}

		/// <summary>
		/// One decimal place, so 4.37 reads "4.4s"; the text updates even when hidden.
		/// </summary>
		public void UpdateRegenTime(bool show, float time) {
			regenTimeText.gameObject.SetActive(show);
			regenTimeText.text = time.ToString("0.0") + "s";
		}

		public void MoneyChangeAnim() {
			moneyAnimator.SetTrigger("Animate");
		}

		public void HealthChangeAnim(int amount) {
            // Zero counts as a gain and uses the green gain prefab and spawn point. SetParent with
            // false keeps the prefab's local layout under the spawn point, and the FloatingText
            // fields are set in the same frame, before its Start copies them to the label.
            GameObject goText = Instantiate(amount >= 0 ? floatingHpGainTextPrefab : floatingHpLoseTextPrefab);
            goText.transform.SetParent(amount >= 0 ? floatingHpGainTextSpawn : floatingHpLoseTextSpawn, false);
			FloatingText text = goText.GetComponent<FloatingText>();
            text.isRed = !(amount >= 0);
            text.text = amount.ToString();
		}

        /// <summary>
        /// This and each later Show panel method hide the joystick and driving canvases on open and
        /// call UpdateGui on close to restore the controls for the current state.
        /// </summary>
        public void ShowPausePanel(bool show) {
            pausePanel.SetActive(show);
            if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
        }

        public void ShowLosePanel(bool show) {
            losePanel.SetActive(show);
            if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
        }

        public void ShowWinPanel(bool show) {
            winPanel.SetActive(show);
            // The reward text is refreshed whether the panel opens or closes.
            rewardText.text = MissionManager.Instance.Reward.ToString();
			if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
        }

        public void ShowShopPanel(bool show) {
            shopPanel.SetActive(show);
            if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
        }

        public void ShowShopButton(bool show) {
			shopButton.SetActive(show);
		}

		public void ShowNewMissionButton(bool show) {
			newMissionButton.SetActive(show);
		}

		public void ShowMissionPanel(bool show) {
			missionPanel.SetActive(show);
			missionTitle.text = "Mission: " + MissionManager.Instance.MissionNumber;
			if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
		}

		/// <summary>
		/// hasMission shows or hides the mission info block separately from the map itself; the
		/// title is refreshed either way.
		/// </summary>
		public void ShowMapPanel(bool show, bool hasMission) {
            mapPanel.SetActive(show);
			mapMissionTitle.text = "Mission: " + MissionManager.Instance.MissionNumber;
			mapMissionInfoPanel.SetActive(hasMission);
            if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
        }

		public void ShowWeaponPanel(bool show) {
			weaponPanel.SetActive(show);
			if (show) {
                joyCanvas.SetActive(false);
                drivingCanvas.SetActive(false);
            } else {
				UpdateGui();
            }
		}

		/// <summary>
		/// Passing true lets GetComponentInChildren find an Arrow2D on an inactive object, so the
		/// target can be set while the arrow is hidden.
		/// </summary>
		public void ShowArrow(bool show, Transform target) {
			arrow.GetComponentInChildren<Arrow2D>(true).targetTransform = target;
			arrow.SetActive(show);
		}
	}
}
