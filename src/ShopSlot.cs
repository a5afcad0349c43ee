/*
 * Holds references to the UI parts of one shop entry for other code to fill in; it has no behavior
 * of its own.
 */
using UnityEngine;
using UnityEngine.UI;
using Managers;
using Weapons;

public class ShopSlot : MonoBehaviour {
	public Text nameText;
	public Image iconImage;
	public Text priceText;
	public GameObject buyButton;
	public GameObject buyAmmoText;
	public GameObject ammoPanel;
	public Text ammoText;
	public GameObject descriptionPanel;
	public Image fireRateImage;
	public Image damageImage;
}
