/*
 * Manages a stack of open menus on one canvas. menuTracker keeps the top menu at index 0: opening
 * a menu closes the current top and pushes the new one, and closing pops the top and reopens the
 * menu below it. The canvas is enabled only while the stack is not empty. While a run is active,
 * text input is switched off when a menu opens and back on once the last menu closes. The open and
 * close events report each menu's state, and CloseAll flags each of its closes as a cancel.
 */
using System.Collections.Generic;
using UnityEngine;

public class MenuDirector : MonoBehaviour
{
    [SerializeField] protected Canvas menuCanvas;
    CanvasGroup menuCanvasGroup;

    [SerializeField] protected Menu[] menusConfig;
    /// <summary>
    /// Filled once in Awake from menusConfig; a state listed twice makes Add throw there, and
    /// opening a state that is not listed throws at the lookup.
    /// </summary>
    Dictionary<MenuState, BaseMenu> menus;

    public enum MenuState
    {
        MainMenu,
        PauseMenu,
        RunOverMenu,
        MpLobbyMenu,
        MapMenu
    }

    List<BaseMenu> menuTracker = new List<BaseMenu>();

    public delegate void OnOpenMenuDelegate(MenuState menuState);
    public event OnOpenMenuDelegate OnOpenMenuEvent;

    public delegate void OnCloseMenuDelegate(MenuState menuState, bool isCancel);
    public event OnCloseMenuDelegate OnCloseMenuEvent;

    private void Awake()
    {
        this.menus = new Dictionary<MenuState, BaseMenu>();

        for (int i = 0; i < this.menusConfig.Length; i++)
        {
            menus.Add(menusConfig[i].state, menusConfig[i].menu);
        }

        this.menuCanvasGroup = this.menuCanvas.GetComponent<CanvasGroup>();

        this.DeactivateMenu();
    }

    public void OpenMenu(MenuState menuState)
    {
        if (Game.instance.runDirector.IsRunActive())
        {
            Game.instance.textInputDirector.Deactivate();
        }

        if (menuTracker.Count <= 0)
        {
            this.ActivateMenu();
        }
        else
        {
            // The previous top is closed but stays in the stack, so CloseCurrentMenu can reopen
            // it.
            menuTracker[0].Close();
        }

        // Opening a state that is already in the stack pushes it again, so it then appears twice.
        menuTracker.Insert(0, menus[menuState]);
        menus[menuState].Open();

        this.OnOpenMenuEvent?.Invoke(menuState);
    }

    public void CloseCurrentMenu(bool isCancel = false)
    {
        if (menuTracker.Count <= 0)
        {
            return;
        }

        this.menuTracker[0].Close();
        // The event fires before removal and reads its state from the menu that was just closed.
        this.OnCloseMenuEvent?.Invoke(menuTracker[0].menuState, isCancel);

        menuTracker.RemoveAt(0);

        if (menuTracker.Count <= 0)
        {
            this.DeactivateMenu();

            if (Game.instance.runDirector.IsRunActive())
            {
                Game.instance.textInputDirector.Activate();
            }

            return;
        }

        menuTracker[0].Open();
    }

    public void CloseAll()
    {
        // Goes from the top down, calling Close and raising a cancel event for every menu,
        // including covered menus that were closed when they were covered.
        for (int i = 0; i < menuTracker.Count; i++)
        {
            menuTracker[i].Close();
            this.OnCloseMenuEvent?.Invoke(menuTracker[i].menuState, true);
        }

        menuTracker.Clear();

        this.DeactivateMenu();

        if (Game.instance.runDirector.IsRunActive())
        {
            Game.instance.textInputDirector.Activate();
        }
    }

    void DeactivateMenu()
    {
        this.menuCanvas.enabled = false;
        this.menuCanvasGroup.interactable = false;
    }

    void ActivateMenu()
    {
        this.menuCanvas.enabled = true;
        this.menuCanvasGroup.interactable = true;
    }

    /// <summary>
    /// Replaces the current top with the lobby instead of stacking the lobby above it.
    /// </summary>
    public void MultiplayerAction()
    {
        this.CloseCurrentMenu();
        this.OpenMenu(MenuState.MpLobbyMenu);
    }

    public void NewRunAction()
    {
        // The ended run is cleaned first, as OpenMainMenuAction does, so StartRun does not end it
        // again and reopen the run-over menu; StartRun turns the text input back on.
        Game.instance.runDirector.CleanRun();
        this.CloseAll();
        Game.instance.runDirector.StartRun();
    }

    /// <summary>
    /// Replaces the top menu with the main menu after cleaning the run; any menus below it stay in
    /// the stack.
    /// </summary>
    public void OpenMainMenuAction()
    {
        Game.instance.runDirector.CleanRun();
        this.CloseCurrentMenu();
        this.OpenMenu(MenuState.MainMenu);
    }

    [System.Serializable]
    protected struct Menu
    {
        public MenuState state;
        public BaseMenu menu;
    }
}
