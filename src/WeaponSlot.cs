/*
 * A weapon list entry; clicking it asks the player controller to switch to its stored index, with
 * -1 meaning the kick slot.
 */
using UnityEngine;
using UnityEngine.UI;
using Controllers;

public class WeaponSlot : MonoBehaviour
{
    public Image backgroundImage;
    public Image iconImage;
    public Text ammoText;
    public int index;

    public void Clicked() {
        FindObjectOfType<PlayerController>().ButtonCurrentWeapon(index);
    }
}
