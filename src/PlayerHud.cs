/*
 * Keeps a text field showing one player's health. Prepare writes the character's base health and
 * subscribes to the player's damage event, and each damage after that rewrites the text from the
 * health stat's current value.
 */
using TMPro;
using UnityEngine;

/// <summary>
/// Shows one player's health.
/// </summary>
public class PlayerHud : MonoBehaviour
{
    [SerializeField] protected TMP_Text healthText;

    public void Prepare(Player player)
    {
        this.healthText.text = player.character.baseHealth.ToString();
        player.OnDamage += this.Player_OnDamage;
    }

    void Player_OnDamage(float damage, Stat health, bool isDead)
    {
        this.healthText.text = health.GetCurrentValue().ToString();
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }
}
