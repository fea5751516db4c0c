// The start: does the loader's part (adds the plug-in) and the game's (the menu, frames of
// 1/60 s), and lets a person drive the menu with one typed action a line.
using UnityEngine;

new GameObject("BepInEx").AddComponent<AutoRegion.Plugin>();
var menu = new GameObject("MenuManager").AddComponent<MenuManager>();
Show();
for (string line; (line = Console.ReadLine()) != null;)
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    var page = menu.pages.Last();
    try
    {
        switch (words.FirstOrDefault())
        {
            case "host": page.buttons[0].OnSelect(); break;
            case "public": page.buttons[1].OnSelect(); break;
            case "accept": menu.popUp.option1Event.Invoke(); break;
            case "pick": ((MenuPageRegions)page).PickRegion(words[1]); break;
            case "back": ((MenuPageServerList)page).ExitPage(); break;
            default: Console.WriteLine($"Unknown action '{line}': host, public, accept, pick CODE, back."); continue;
        }
    }
    catch (Exception) { Console.WriteLine($"'{line}' cannot be done on {menu.currentMenuPageIndex}."); continue; }
    for (int i = 0; i < 60; i++) Engine.Frame(1 / 60f);
    Show();
}

void Show() => Console.WriteLine($"Page: {menu.currentMenuPageIndex}" + (menu.region == null ? "" : $", region: {menu.region}")
    + (menu.popUp != null ? ", warning popup shown" : menu.selected == null ? "" : $", selected: {menu.selected.name}"));
