/*
 * Shows and hides player HUD panels by their index in playerHuds.
 */
using UnityEngine;

public class HudDirector : MonoBehaviour
{
    public PlayerHud[] playerHuds;

    /// <summary>
    /// Always prepares and shows the first HUD, whichever player is passed.
    /// </summary>
    public void PreparePlayerHud(Player player)
    {
        this.playerHuds[0].Prepare(player);
        this.ShowHud(0);
    }

    public void ShowHud(int playerIndex)
    {
        this.playerHuds[playerIndex].Show();
    }

    public void HideHud(int playerIndex)
    {
        this.playerHuds[playerIndex].Hide();
    }

    /// <summary>
    /// Hides every panel in the array, including ones already hidden.
    /// </summary>
    public void HideAllHuds()
    {
        for (int i = 0; i < this.playerHuds.Length; i++)
        {
            this.HideHud(i);
        }
    }
}
