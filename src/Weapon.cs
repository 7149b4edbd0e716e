/*
 * Weapon asset with display text, base damage and a bonus damage ratio for the last letter.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Weapon-", menuName = "Character/Weapon")]
public class Weapon : ScriptableObject
{
    public string displayName;
    public string description;

    public float damage;
    public float lastLetterDamageBonusRatio;
}
