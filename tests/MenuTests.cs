/*
 * Scene tests of the menu stack and of how runs start and end. The player's death opens a Run over
 * menu, whose buttons start a fresh run or go back to the main menu, and starting a run during
 * another one ends the old run first. Each run change is checked to destroy the old room's enemy
 * and spawned elements. The text input is off while a menu is open and stays off after the last
 * close when no run is active. The menu stack is MenuDirector's private menuTracker list, read by
 * reflection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : SceneTest
{
    bool InputOn => (bool)Get(Game.textInputDirector, "isActive");

    List<BaseMenu> MenuStack() => (List<BaseMenu>)Get(Game.menuDirector, "menuTracker");

    /// <summary>
    /// Copied with ToList, so a later clear of the director's list leaves this snapshot intact.
    /// </summary>
    List<GameObject> RoomElements() => ((List<GameObject>)Get(Game.roomDirector, "currentRoomElements")).ToList();

    Enemy StartRoomGrunt() => (Enemy)scene.startRoom.nodes.OfType<CreateThingRoomNode>().Single().GetValue(null);

    void StartAndWaitForTheGrunt()
    {
        StartGame();
        RunUntil(() => scene.Show().Contains("["), 5f, "the grunt's box");
    }

    [Fact]
    public void DeathOpensTheRunOverMenuWhoseNewRunStartsAFreshRun()
    {
        StartAndWaitForTheGrunt();
        Enemy grunt = StartRoomGrunt();
        var elements = RoomElements();
        var oldRooms = Game.mapDirector.GetCurrentMap().rooms;

        // A slash attack on player 0 is repeated at most ten times until a menu shows; the
        // assertions then require health to have reached 0.
        var hit = new Enemy.Attack.Damage { attackModel = scene.slashAttack, targetPlayerIndex = 0 };
        for (int i = 0; i < 10 && !scene.Show().Contains("Menu"); i++)
        {
            Game.playerDirector.DamagePlayer(hit);
        }
        Assert.Contains("Health: 0", scene.Show());
        Assert.Contains("Menu Run over: <New run> <Main menu>", scene.Show());
        Assert.False(InputOn);

        // New run closes the menu, empties the stack, restores health to 100 and builds a new map,
        // destroying the old grunt and room elements.
        Assert.True(scene.Click("New run"));
        RunFor(0.2f);

        Assert.DoesNotContain("Menu", scene.Show());
        Assert.Empty(MenuStack());
        Assert.True(InputOn);
        Assert.True(Game.runDirector.IsRunActive());
        Assert.Contains("Health: 100", scene.Show());
        Assert.True(grunt == null);
        Assert.All(elements, element => Assert.True(element == null));
        Assert.NotSame(oldRooms, Game.mapDirector.GetCurrentMap().rooms);
        // The new run's grunt is a new value of the same node, and its box appears after a delay.
        RunUntil(() => StartRoomGrunt() != null && scene.Show().Contains("["), 5f, "the new run's grunt");
        AssertNoException();
    }

    [Fact]
    public void OpeningStacksMenusClosingReopensTheLowerOneAndCloseAllCancelsEach()
    {
        StartAndWaitForTheGrunt();
        var closed = new List<string>();
        // Logs each close with the menu state, whether it was a cancel, and the stack size at the
        // moment of the event.
        Game.menuDirector.OnCloseMenuEvent += (state, isCancel) => closed.Add($"{state} {isCancel} {MenuStack().Count}");

        Game.menuDirector.OpenMenu(MenuDirector.MenuState.PauseMenu);
        Assert.False(InputOn);
        // The second menu hides the first but both stay on the stack.
        Game.menuDirector.OpenMenu(MenuDirector.MenuState.MainMenu);
        Assert.Contains("Menu Main menu:", scene.Show());
        Assert.DoesNotContain("Menu Pause", scene.Show());
        Assert.Equal(2, MenuStack().Count);

        // Closing the top menu shows the one beneath it; input stays off until the stack is empty,
        // and the menu canvas is disabled then.
        Game.menuDirector.CloseCurrentMenu();
        Assert.Contains("Menu Pause:", scene.Show());
        Assert.DoesNotContain("Menu Main menu", scene.Show());
        Assert.False(InputOn);
        Game.menuDirector.CloseCurrentMenu();
        Assert.DoesNotContain("Menu", scene.Show());
        Assert.True(InputOn);
        Assert.False(scene.menuCanvas.enabled);

        Game.menuDirector.OpenMenu(MenuDirector.MenuState.PauseMenu);
        Game.menuDirector.OpenMenu(MenuDirector.MenuState.MainMenu);
        // CloseAll raises a cancel event for each menu, top first, while both are still stacked,
        // and only then empties the stack.
        Game.menuDirector.CloseAll();

        // Each close event comes before its menu leaves the stack.
        Assert.Equal(new[] { "MainMenu False 2", "PauseMenu False 1", "MainMenu True 2", "PauseMenu True 2" }, closed);
        Assert.False(scene.menuCanvas.enabled);
        Assert.Empty(MenuStack());
        Assert.True(InputOn);
    }

    [Fact]
    public void MainMenuCleansTheRunAndItsMultiplayerButtonReplacesItWithTheLobby()
    {
        StartAndWaitForTheGrunt();
        Enemy grunt = StartRoomGrunt();
        var elements = RoomElements();
        // Ends the run without damage, showing the Run over menu whose Main menu button is clicked
        // next.
        Game.runDirector.PlayersDeath();

        Assert.True(scene.Click("Main menu"));
        RunFor(0.1f);

        Assert.False(Game.runDirector.IsRunActive());
        Assert.Equal("Menu Main menu: <New run> <Multiplayer>", scene.Show().Trim());
        Assert.False(InputOn);
        Assert.True(grunt == null);
        Assert.All(elements, element => Assert.True(element == null));

        // Multiplayer replaces the main menu with the lobby instead of pushing onto it, so the
        // stack still holds one menu.
        Assert.True(scene.Click("Multiplayer"));
        Assert.Equal("Menu Multiplayer lobby:", scene.Show().Trim());
        Assert.Single(MenuStack());

        // Without a run, closing the last menu leaves the text input off.
        Game.menuDirector.CloseCurrentMenu();
        Assert.False(InputOn);
        AssertNoException();
    }

    [Fact]
    public void StartingARunDuringARunEndsAndCleansTheOldOne()
    {
        StartAndWaitForTheGrunt();
        Enemy grunt = StartRoomGrunt();
        var elements = RoomElements();
        var oldRooms = Game.mapDirector.GetCurrentMap().rooms;

        // StartRun during an active run ends the old run, which shows Run over, then builds a new
        // map; the run is active again while that menu stays open.
        Game.runDirector.StartRun();
        RunFor(0.1f);

        Assert.Contains("Menu Run over:", scene.Show());
        Assert.True(grunt == null);
        Assert.All(elements, element => Assert.True(element == null));
        Assert.NotSame(oldRooms, Game.mapDirector.GetCurrentMap().rooms);
        Assert.True(Game.runDirector.IsRunActive());
        AssertNoException();
    }
}
