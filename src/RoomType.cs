/// <summary>
/// Kind of a map room; the map menu writes it into each room button's label.
/// </summary>
public enum RoomType
{
    Start,
    Basic,
    Boss
}
