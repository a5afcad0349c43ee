using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps its button not interactable for Cooldown seconds of game time after StartCooldown. The
/// fill image, if given, shows the part of the cooldown that is left.
/// </summary>
public class ButtonCooldown : MonoBehaviour
{
    [SerializeField] private float cooldown = 1;
    [SerializeField] private Image fillImage;

    private Button button;
    private float readyTime;
    private bool isCoolingDown;

    public float Cooldown
    {
        get { return cooldown; }
        set { cooldown = value; }
    }

    public void StartCooldown()
    {
        button = GetComponent<Button>();
        button.interactable = false;
        readyTime = Time.time + cooldown;
        isCoolingDown = true;
    }

    /// <summary>
    /// Works from the end time rather than a coroutine, so a button hidden during its cooldown is
    /// ready again when shown. The button is made interactable only once, at the end, and is left
    /// alone otherwise.
    /// </summary>
    private void Update()
    {
        if (!isCoolingDown)
        {
            return;
        }

        var timeLeft = readyTime - Time.time;

        if (fillImage != null)
        {
            fillImage.fillAmount = timeLeft / cooldown;
        }

        if (timeLeft <= 0)
        {
            isCoolingDown = false;
            button.interactable = true;
        }
    }
}
