using System.Collections.Generic;
using MapGeneration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opened by the map portal: offers the revealed (not hidden) neighbours of the current room, and
/// choosing one enters it. Its cancel button closes the menu with isCancel set, which re-arms the
/// portal.
/// </summary>
public class MapMenu : BaseMenu
{
    [SerializeField] protected Button roomButtonPrefab;
    [SerializeField] protected Transform roomButtonsParent;

    private List<Button> roomButtons = new List<Button>();

    public override void Open()
    {
        base.Open();

        for (int i = 0; i < this.roomButtons.Count; i++)
        {
            Destroy(this.roomButtons[i].gameObject);
        }
        this.roomButtons.Clear();

        MapData map = Game.instance.mapDirector.GetCurrentMap();
        Vector2Int currentPos = map.rooms[Game.instance.mapDirector.GetCurrentRoomIndex()].pos;
        for (int i = 0; i < MapGenerator.directions.Length; i++)
        {
            Vector2Int neighbourPos = currentPos + MapGenerator.directions[i];
            if (!map.HasRoom(neighbourPos) || map.rooms[map.positionsToIndices[neighbourPos]].status == RoomStatus.Hidden)
            {
                continue;
            }

            int roomIndex = map.positionsToIndices[neighbourPos];
            Button button = Instantiate(this.roomButtonPrefab, this.roomButtonsParent);
            button.GetComponentInChildren<TMP_Text>().text = map.rooms[roomIndex].type + " room " + roomIndex;
            button.onClick.AddListener(() => this.EnterRoom(roomIndex));
            this.roomButtons.Add(button);
        }
    }

    void EnterRoom(int roomIndex)
    {
        Game.instance.menuDirector.CloseCurrentMenu();
        Game.instance.mapDirector.EnterRoom(roomIndex);
    }
}
