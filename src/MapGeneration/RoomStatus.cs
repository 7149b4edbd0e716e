/*
 * Visibility and progress of a map room; the map menu offers no Hidden room.
 */
namespace MapGeneration
{
    public enum RoomStatus
    {
        Hidden,
        Visible,
        Explored,
        Completed
    }
}
