/// <summary>
/// What an enemy does on its engagement line: attacks the player, waits behind the attackers, or
/// finds no free slot.
/// </summary>
public enum EngagementStatus
{
    Attacking,
    Waiting,
    Blocked
}
