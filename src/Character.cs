/*
 * Asset holding a character's base health and the weapon it starts with.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Character-", menuName = "Character/Character")]
public class Character : ScriptableObject
{
    public float baseHealth;

    public Weapon defaultWeapon;
}
