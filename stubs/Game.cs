// Stand-in for the game's main menu: the pages, buttons and warning popup that the plug-in
// finds by name and patches, doing just enough to step through them.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum MenuPageIndex { Main, Regions, PublicGameChoice, ServerList }

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    public MenuPageIndex currentMenuPageIndex;
    public readonly List<MenuPage> pages = new List<MenuPage>();
    public MenuButton selected;
    public MenuButtonPopUp popUp;
    /// <summary>The region last picked on the Regions page.</summary>
    public string region;

    private void Awake()
    {
        instance = this;
        PageOpen(MenuPageIndex.Main, false);
    }

    public void PageCloseAll()
    {
        foreach (var page in pages) page.gameObject.SetActive(false);
        pages.Clear();
    }

    /// <summary>Opens the page on top of those open and makes it current.</summary>
    public MenuPage PageOpen(MenuPageIndex index, bool flag)
    {
        var go = new GameObject(index.ToString());
        MenuPage page = index switch
        {
            MenuPageIndex.Main => go.AddComponent<MenuPageMain>(),
            MenuPageIndex.Regions => go.AddComponent<MenuPageRegions>(),
            MenuPageIndex.ServerList => go.AddComponent<MenuPageServerList>(),
            _ => go.AddComponent<MenuPage>()
        };
        pages.Add(page);
        currentMenuPageIndex = index;
        selected = null;
        popUp = null;
        return page;
    }

    public void PageSelectButtonByEvent(MenuPage page, string eventName)
    {
        selected = page.buttons.First(b => b.button.onClick.GetPersistentMethodName(0) == eventName);
    }
}

public class MenuPage : MonoBehaviour
{
    public MenuButton[] buttons = { };
}

public class MenuPageMain : MenuPage
{
    private void Awake()
    {
        var popUp = new MenuButtonPopUp();
        popUp.option1Event.AddPersistentListener(this, nameof(ButtonEventPlayRandom));
        buttons = new[]
        {
            new MenuButton("Host", this, nameof(ButtonEventHostGame), null),
            new MenuButton("Public", this, nameof(ButtonEventPlayRandom), popUp)
        };
    }

    public void ButtonEventHostGame() => OpenRegions(0);
    public void ButtonEventPlayRandom() => OpenRegions(1);
    private static void OpenRegions(int type) =>
        ((MenuPageRegions)MenuManager.instance.PageOpen(MenuPageIndex.Regions, false)).type = type;
}

public class MenuPageRegions : MenuPage
{
    /// <summary>0 when opened to host, 1 for public play.</summary>
    public int type;

    private void Start() { }

    public void PickRegion(string region)
    {
        MenuManager.instance.region = region;
        if (type == 1) MenuManager.instance.PageOpen(MenuPageIndex.PublicGameChoice, false);
    }
}

public class MenuPageServerList : MenuPage
{
    /// <summary>Steps back to PublicGameChoice.</summary>
    public void ExitPage()
    {
        MenuManager.instance.PageCloseAll();
        MenuManager.instance.PageOpen(MenuPageIndex.PublicGameChoice, false);
    }
}

public class MenuButton
{
    public readonly string name;
    public Button button = new Button();
    public MenuButtonPopUp menuButtonPopUp;

    public MenuButton(string name, object target, string method, MenuButtonPopUp popUp)
    {
        this.name = name;
        button.onClick.AddPersistentListener(target, method);
        menuButtonPopUp = popUp;
    }

    /// <summary>Shows the popup when there is one, else clicks.</summary>
    public void OnSelect()
    {
        if (menuButtonPopUp != null) MenuManager.instance.popUp = menuButtonPopUp;
        else button.onClick.Invoke();
    }
}

/// <summary>The warning about random players; option 1 is "I understand".</summary>
public class MenuButtonPopUp : UnityEngine.Object
{
    public UnityEvent option1Event = new UnityEvent();
}
