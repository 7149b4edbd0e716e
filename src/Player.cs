using UnityEngine;

/// <summary>
/// One instance of Player is created per character in the game.
/// </summary>
public class Player
{
    public Character character;

    private bool isDead = false;

    private Stat health;

    private Weapon weapon;

    /// <summary>
    /// isDead is already true on the hit that drops health to the lower bound, and stays true on
    /// later hits.
    /// </summary>
    public delegate void OnDamageDelegate(float damage, Stat health, bool isDead);
    public event OnDamageDelegate OnDamage;
    
    /// <summary>
    /// The constructor for player, it also creates a Stat health object to store player's health and store max/min bounds.
    /// </summary>
    /// <param name="character"></param>
    public Player(Character character)
    {
        this.character = character;
        // The second argument is passed straight to Stat; its meaning comes from Stat.
        health = new Stat(character.baseHealth, false);
        isDead = false;
        weapon = character.defaultWeapon;
    }

    public bool IsDead()
    {
        return isDead;
    }

    public bool Damage(float damage)
    {
        // isDead is overwritten on every hit, so it follows whatever DecreaseCurrentValue reports
        // for that hit.
        isDead = health.DecreaseCurrentValue(damage, false);

        // Invoked without a null check, so at least one subscriber must be attached before the
        // first hit.
        OnDamage(damage, health, isDead);

        return isDead;
    }

    public float GetHitDamage(bool isLastLetter)
    {
        // Example: with damage 10 and a bonus ratio of 1.5, the last letter deals 15 and any other
        // letter deals 10.
        return weapon.damage * (isLastLetter == true ? weapon.lastLetterDamageBonusRatio : 1);
    }
}
