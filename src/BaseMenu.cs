using UnityEngine;

/// <summary>
/// A menu of the menu canvas, shown while it is the top of MenuDirector's stack.
/// </summary>
public class BaseMenu : MonoBehaviour
{
    public MenuDirector.MenuState menuState;

    public virtual void Open()
    {
        this.gameObject.SetActive(true);
    }

    public virtual void Close()
    {
        this.gameObject.SetActive(false);
    }
}
