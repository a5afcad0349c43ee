/*
 * Builds the shop UI from the serialized items array and handles purchases, keeping ownership in
 * PlayerPrefs under "Owned" followed by the item index. Start creates one slot per item, wires
 * each buy button to ButtonBuyItem with that item's index, marks item 0 owned with a full load of
 * ammo on a first run, and then fills in the texts through UpdateShop. Buying an unowned item
 * charges its price and marks it owned; buying an owned item charges ammoPrice and refills ammo or
 * fuel. UpdateShop refreshes money, names, prices and ammo counts after each purchase and each
 * time the shop opens.
 */
using UnityEngine;
using UnityEngine.UI;
using Weapons;
using Managers;
using Controllers;

namespace Managers
{
	/// <summary>
	/// One inspector-configured entry; an entry with no weapon is handled as a fuel purchase rather
	/// than a gun.
	/// </summary>
	[System.Serializable]
	public class ShopItem
	{
		public string name;
		public int price;
		public int ammoPrice;
		public int ammoAmount;

		public Sprite icon;
		public Weapon weapon; 

		/// <summary>
		/// Assigned in Start to the slot created for this entry, so it is null until Start has run.
		/// </summary>
		[HideInInspector] public ShopSlot slot;
	}

    public class ShopManager : MonoBehaviour
    {
        private static ShopManager instance;

		[SerializeField] private Text moneyText;
        [SerializeField] private ShopItem[] items;
        [SerializeField] private GameObject slotPrefab;
        [SerializeField] private Transform slotsContainer;
		[SerializeField] private RectTransform viewportTransform;

        public static ShopManager Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = FindObjectOfType<ShopManager>();
                }

                return instance;
            }
        }

        private void Start()
        {
            for (int i = 0; i < items.Length; i++)
            {
                var item = items[i];

                var slot = Instantiate(slotPrefab).GetComponent<ShopSlot>();
                slot.transform.SetParent(slotsContainer, false);

                slot.iconImage.sprite = item.icon;

				// Copies the loop variable so that each button's lambda captures its own index
				// instead of sharing i, which would end up equal to items.Length.
				int index = i;
				slot.buyButton.GetComponent<Button>().onClick.AddListener(() => { ButtonBuyItem(index); });
				
				if(item.weapon != null)
				{	
                    slot.descriptionPanel.SetActive(true);
                    // The bar length is damage times rate of fire; fillAmount is clamped to 0..1,
                    // so damage 0.2 at rate 3 shows 0.6, and any product above 1 shows a full bar.
                    slot.damageImage.fillAmount = item.weapon.Damage * item.weapon.RateOfFire;
                }
				else
				{
                    slot.descriptionPanel.SetActive(false);
                    slot.buyAmmoText.GetComponent<Text>().text = "BUY FUEL";
                }
                
                item.slot = slot;
            }

			// Stretches the viewport to cover its whole parent.
			viewportTransform.anchorMin = new Vector2(0f, 0f);
			viewportTransform.anchorMax = new Vector2(1f, 1f);

			// On a first run the item at index 0 becomes owned and is loaded to full capacity,
			// which requires that item to have a weapon.
			if(!IsItemOwned(0))
			{
				PlayerPrefs.SetInt("Owned" + 0, 1);

				FindObjectOfType<PlayerController>().AddAmmo(0, items[0].weapon.Capacity);
			}

            UpdateShop();
        }

        public bool IsItemOwned(int index)
        {
            return PlayerPrefs.GetInt("Owned" + index, 0) != 0;
        }

		public void ButtonClose()
		{
			UiManager.Instance.ShowShopPanel(false);
            GameManager.Instance.SetPause(false);
        }

		/// <summary>
		/// The first press on an item charges its price, stores ownership and shows the ammo-buy
		/// label; later presses charge ammoPrice for a refill. When money is short, nothing changes
		/// and no sound plays.
		/// </summary>
		public void ButtonBuyItem(int index)
		{
			if(!IsItemOwned(index))
			{
				if(items[index].price <= GameManager.Money)
				{
					GameManager.Money -= items[index].price;

					PlayerPrefs.SetInt("Owned" + index, 1);

					items[index].slot.buyAmmoText.SetActive(true);

					if(items[index].weapon != null)
					{
						FindObjectOfType<PlayerController>().AddAmmo(index, items[index].weapon.Capacity);
					}
					else
					{
						// An unowned weapon-less item gets fuel and the fuel label only when it is
						// the item at index 7; any other such index is just marked owned.
						if(index == 7)
						{
							items[index].slot.buyAmmoText.GetComponent<Text>().text = "BUY FUEL";
							FindObjectOfType<PlayerController>().AddFuel();
						}
					}

                    UpdateShop();
                    AudioManager.PlaySound("Buy");
                }
			}
			else
			{
				if(items[index].ammoPrice <= GameManager.Money)
				{
					GameManager.Money -= items[index].ammoPrice;

					// Owned weapon items are refilled by their Capacity; weapon-less items add
					// fuel instead.
					if(items[index].weapon != null)
					{
						FindObjectOfType<PlayerController>().AddAmmo(index, items[index].weapon.Capacity);
					}
					else
					{
						FindObjectOfType<PlayerController>().AddFuel();
					}

                    UpdateShop();
                    AudioManager.PlaySound("Buy");
                }
			}
		}
		
		/// <summary>
		/// Called after purchases and when the shop opens, so the slots always show the current
		/// owned state and balance.
		/// </summary>
		public void UpdateShop()
		{
			moneyText.text = GameManager.Money.ToString();
			UiManager.Instance.UpdateInfoPanel();
			
            for (int i = 0; i < items.Length; i++)
            {
                if(IsItemOwned(i))
                {
                    var item = items[i];
                    item.slot.nameText.text = item.name;
                    // Owned items show the refill price in place of the purchase price.
                    item.slot.priceText.text = item.ammoPrice.ToString();

                    item.slot.buyButton.SetActive(true);
                    item.slot.buyAmmoText.SetActive(true);
                    item.slot.ammoPanel.SetActive(true);

                    if (item.weapon != null)
                    {
                        item.slot.ammoText.text = (item.weapon.LoadedAmmo + item.weapon.StoredAmmo).ToString();
                    }

                    // The item at index 7 shows the count stored under the PlayerPrefs key
                    // "FuelTanks" instead of an ammo total.
                    if (i == 7)
                    {
                        item.slot.ammoText.text = PlayerPrefs.GetInt("FuelTanks", 0).ToString();
                    }
                }
                else
                {
                    var item = items[i];
                    item.slot.nameText.text = item.name;
                    item.slot.priceText.text = item.price.ToString();

                    item.slot.buyButton.SetActive(true);
                    item.slot.buyAmmoText.SetActive(false);
                    item.slot.ammoPanel.SetActive(false);
                }
            }
        }

        public Sprite GetItemSprite(int index)
        {
            return items[index].icon;
        }

        public void ButtonShop()
        {
            UiManager.Instance.ShowShopPanel(true);
            GameManager.Instance.SetPause(true);

            UpdateShop();
        }

        /// <summary>
        /// Also runs when the object is destroyed, such as on scene unload, so ammo is saved then;
        /// it is skipped when no PlayerController is found.
        /// </summary>
        public void OnDisable()
        {
            var player = FindObjectOfType<PlayerController>();

            if(player != null)
            {
                player.SaveAmmo();
            }
        }
    }
}
