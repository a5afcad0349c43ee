/*
 * Rebuilds the weapon list each time the panel is enabled. It clears old slots, adds a kick slot
 * with index -1, then adds one slot per owned weapon showing its icon and ammo. The slot matching
 * the player's current weapon index gets the highlighted background.
 */
using UnityEngine;
using UnityEngine.UI;
using Controllers;
using Managers;
using Weapons;

public class WeaponPanel : MonoBehaviour {

	[SerializeField] GameObject slotPrefab;
	[SerializeField] Sprite currentWeaponBg;
	[SerializeField] Sprite weaponBg;
	[SerializeField] Transform container;
	[SerializeField] Sprite kickSprite;

	PlayerController playerController;

	void OnEnable() {
		if (playerController == null) {
			playerController = FindObjectOfType<PlayerController>();
		}

		// Destroy takes effect at the end of the frame, so childCount stays fixed during this loop
		// and every old slot is removed.
		for (int i = 0; i < container.childCount; i++) {
			Destroy(container.GetChild(i).gameObject);
		}

        GameObject go = Instantiate(slotPrefab);
		go.transform.SetParent(container, false);
		WeaponSlot ws = go.GetComponent<WeaponSlot>();
		// The kick slot is highlighted when CurrentWeaponIdx is -1, meaning no weapon is selected.
		ws.backgroundImage.sprite = playerController.CurrentWeaponIdx != -1 ? weaponBg : currentWeaponBg;
		ws.iconImage.sprite = kickSprite;
		ws.ammoText.text = string.Empty;
		ws.index = -1;

		for (int i = 0; i < playerController.WeaponsCount; i++) {
			if (ShopManager.Instance.IsItemOwned(i)) {
				go = Instantiate(slotPrefab);
				go.transform.SetParent(container, false);
				ws = go.GetComponent<WeaponSlot>();
				ws.backgroundImage.sprite = playerController.CurrentWeaponIdx != i ? weaponBg : currentWeaponBg;
				ws.iconImage.sprite = ShopManager.Instance.GetItemSprite(i);
				ws.ammoText.text = playerController.WeaponAmmo(i).ToString();
				ws.index = i;
			}
		}
	}
}
