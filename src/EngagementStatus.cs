/// <summary>
/// What an enemy does on its engagement line: attacks the player, waits behind the attackers, or
/// has no slot. Blocked comes first, so an enemy that has not engaged yet holds no slot.
/// </summary>
public enum EngagementStatus
{
    Blocked,
    Waiting,
    Attacking
}
