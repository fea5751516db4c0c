/*
 * A BepInEx plugin that uses Harmony to patch game menu classes, looked up by name, so that it can
 * pick a saved region automatically, skip the warning about public games and go straight to the
 * server list. The Host and Play Random main-menu buttons raise a one-shot flag. The region page's
 * Start postfix clears that flag and, if it was set, picks the saved region two frames later. The
 * PickRegion postfix stores the first valid pick and, for selection-type pages, opens the server
 * list after a short delay on a persistent helper object. Separate prefixes auto-accept the public
 * warning popup and send the server list's exit back to the main menu.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace AutoRegion
{
    [BepInPlugin("fenbevo.autoregion", "AutoRegion", "1.3.1")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Assigned in Awake before any patch is applied, and used by every patch for logging.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<bool> AutoSelect;
        internal static ConfigEntry<string> PreferredRegionCode;
        internal static ConfigEntry<bool> JumpStraightToServerList;
        internal static ConfigEntry<bool> AutoAcceptWarning;
        /// <summary>
        /// The whitelist that ValidCode checks against, also shown to users in the config
        /// description.
        /// </summary>
        internal static readonly string[] ValidCodes =
            { "asia", "au", "cae", "cn", "eu", "hk", "in", "jp", "kr", "sa", "tr", "uae", "za", "us", "usw", "ussc" };

        private void Awake()
        {
            Log = Logger;
            AutoSelect = Config.Bind("General", "AutoSelectRegion", true,
                "Enable auto-selecting your preferred region.");
            PreferredRegionCode = Config.Bind("General", "PreferredRegionCode", "",
                "Saved region code (set automatically on first pick). Valid: " + string.Join(", ", ValidCodes));
            JumpStraightToServerList = Config.Bind("General", "JumpStraightToServerList", true,
                "Public flow: if true, pressing Public goes straight to Server List; otherwise to Public Game Choice.");
            AutoAcceptWarning = Config.Bind("General", "AutoAcceptWarning", true,
                "Public flow: if true, the warning about random players is accepted automatically (I understand).");

            // An exception from any lookup or patch here skips the patches after it. It is only
            // logged, and the plugin still finishes loading.
            try
            {
                var harmony = new Harmony("fenbevo.autoregion");
                var mainType = AccessTools.TypeByName("MenuPageMain");
                var regionsType = AccessTools.TypeByName("MenuPageRegions");

                // Both main-menu buttons share one void prefix, so it only raises the flag and the
                // original method still runs.
                harmony.Patch(AccessTools.Method(mainType, "ButtonEventHostGame"),
                    prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.FromMainMenu)));
                harmony.Patch(AccessTools.Method(mainType, "ButtonEventPlayRandom"),
                    prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.FromMainMenu)));
                harmony.Patch(AccessTools.Method(AccessTools.TypeByName("MenuButton"), "OnSelect"),
                    prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.ButtonSelectPrefix)));
                harmony.Patch(AccessTools.Method(AccessTools.TypeByName("MenuPageServerList"), "ExitPage"),
                    prefix: new HarmonyMethod(typeof(Patches), nameof(Patches.ServerListExitPrefix)));

                harmony.Patch(AccessTools.Method(regionsType, "Start"),
                    postfix: new HarmonyMethod(typeof(Patches), nameof(Patches.RegionsStartPostfix)));
                harmony.Patch(AccessTools.Method(regionsType, "PickRegion"),
                    postfix: new HarmonyMethod(typeof(Patches), nameof(Patches.PickRegionPostfix)));
            }
            catch (Exception e) { Log.LogError($"Patching failed: {e}"); }

            Log.LogInfo($"AutoRegion loaded. Preferred region: '{PreferredRegionCode.Value}'");
        }

        /// <summary>
        /// Trims and lower-cases the code before the whitelist check. For example, " EU " becomes
        /// "eu", while null becomes "" and yields null.
        /// </summary>
        internal static string ValidCode(string code)
        {
            code = (code ?? "").Trim().ToLowerInvariant();
            return ValidCodes.Contains(code) ? code : null;
        }
    }

    internal static class Patches
    {
        /// <summary>
        /// Set by the main-menu prefixes and consumed by RegionsStartPostfix, so auto-pick happens
        /// only once per entry from the main menu.
        /// </summary>
        private static bool _fromMainMenu;
        /// <summary>
        /// Measured in unscaled seconds by OpenServerListWhenReady.
        /// </summary>
        private const float ServerListDelay = 0.2f;

        public static void FromMainMenu() { _fromMainMenu = true; }

        /// <summary>
        /// Returning false skips the original OnSelect, and returning true lets it run. Any missing
        /// field or exception falls back to true.
        /// </summary>
        public static bool ButtonSelectPrefix(object __instance)
        {
            try
            {
                if (!Plugin.AutoAcceptWarning.Value || __instance == null) return true;
                var popup = AccessTools.Field(__instance.GetType(), "menuButtonPopUp")?.GetValue(__instance) as UnityEngine.Object;
                if (popup == null) return true;
                var option1 = AccessTools.Field(popup.GetType(), "option1Event")?.GetValue(popup) as UnityEvent;
                var button = AccessTools.Field(__instance.GetType(), "button")?.GetValue(__instance) as Button;
                if (option1 == null) return true;

                // Only persistent (inspector-set) listeners are counted, so listeners added at
                // runtime with AddListener do not match.
                bool popupCalls = Calls(option1, "ButtonEventPlayRandom");
                bool clickCalls = button != null && Calls(button.onClick, "ButtonEventPlayRandom");
                if (!popupCalls && !clickCalls) return true;

                Plugin.Log.LogInfo("Public warning accepted automatically.");
                // Invoking option1 acts as if the first popup option had been pressed, in place of
                // showing the popup.
                option1.Invoke();
                return false;
            }
            catch (Exception e) { Plugin.Log.LogError(e); return true; }
        }

        /// <summary>
        /// While JumpStraightToServerList is on, leaving the server list closes every page, reopens
        /// Main with Play Random selected and skips the original ExitPage.
        /// </summary>
        public static bool ServerListExitPrefix()
        {
            try
            {
                if (!Plugin.JumpStraightToServerList.Value) return true;
                var tManager = AccessTools.TypeByName("MenuManager");
                var manager = AccessTools.Field(tManager, "instance")?.GetValue(null);
                if (manager == null) return true;

                var tPageIndex = AccessTools.TypeByName("MenuPageIndex");
                object mainIdx = Enum.Parse(tPageIndex, "Main");
                AccessTools.Method(tManager, "PageCloseAll")?.Invoke(manager, null);
                // The return value of PageOpen is treated as the opened page and passed on to
                // select its button by event name.
                var main = AccessTools.Method(tManager, "PageOpen")?.Invoke(manager, new object[] { mainIdx, false });
                if (main != null)
                    AccessTools.Method(tManager, "PageSelectButtonByEvent")?.Invoke(manager, new object[] { main, "ButtonEventPlayRandom" });
                return false;
            }
            catch (Exception e) { Plugin.Log.LogError(e); return true; }
        }

        private static bool Calls(UnityEventBase ev, string method)
        {
            for (int i = 0; i < ev.GetPersistentEventCount(); i++)
                if (ev.GetPersistentMethodName(i) == method) return true;
            return false;
        }

        public static void RegionsStartPostfix(MonoBehaviour __instance)
        {
            // The flag is cleared before any check, so every region page start resets it, even
            // when auto-select is off.
            bool fromMain = _fromMainMenu;
            _fromMainMenu = false;

            if (!fromMain || !Plugin.AutoSelect.Value || __instance == null) return;
            string code = Plugin.ValidCode(Plugin.PreferredRegionCode.Value);
            if (code == null)
            {
                if (!string.IsNullOrWhiteSpace(Plugin.PreferredRegionCode.Value))
                    Plugin.Log.LogWarning($"Invalid region code '{Plugin.PreferredRegionCode.Value}', please pick a region manually.");
                return;
            }
            // The coroutine runs on the region page itself, so it stops if that page is
            // deactivated or destroyed.
            __instance.StartCoroutine(PickLater(__instance, code));
        }

        private static System.Collections.IEnumerator PickLater(MonoBehaviour page, string code)
        {
            // Waits two frames after Start before picking.
            yield return null;
            yield return null;
            // Unity's null check is also true for a destroyed page. An inactive page is skipped as
            // well.
            if (page == null || !page.isActiveAndEnabled) yield break;
            Plugin.Log.LogInfo($"Auto-selecting region '{code}'.");
            AccessTools.Method(page.GetType(), "PickRegion")?.Invoke(page, new object[] { code });
        }

        /// <summary>
        /// __0 is PickRegion's first argument. A pick is saved only when the stored code is not
        /// valid. For example, a stored "" or "xx" plus a pick of "eu" saves "eu", while a stored
        /// "us" stays as it is.
        /// </summary>
        public static void PickRegionPostfix(object __instance, string __0)
        {
            try
            {
                var code = Plugin.ValidCode(__0);
                if (code != null && Plugin.ValidCode(Plugin.PreferredRegionCode.Value) == null)
                {
                    Plugin.PreferredRegionCode.Value = code;
                    Plugin.Log.LogInfo($"Preferred region saved: '{code}'.");
                }

                var pageType = AccessTools.Field(__instance.GetType(), "type")?.GetValue(__instance);
                // Only a "type" field whose integer value is 1 continues. A missing field stops
                // here.
                bool isSelection = pageType != null && Convert.ToInt32(pageType) == 1;
                if (!isSelection || !Plugin.JumpStraightToServerList.Value) return;

                // Started on Runner, not on the page, so the delay survives the region page
                // closing or being disabled.
                Runner.Instance.StartCoroutine(OpenServerListWhenReady(__instance as UnityEngine.Object));
            }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }

        private static System.Collections.IEnumerator OpenServerListWhenReady(UnityEngine.Object regionsPage)
        {
            float waited = 0f;
            // Adds unscaled frame time, so a time scale of zero does not stall it. At 60 fps this
            // takes about 12 frames to pass 0.2 s.
            while (waited < ServerListDelay)
            {
                waited += Time.unscaledDeltaTime;
                yield return null;
            }

            var tManager = AccessTools.TypeByName("MenuManager");
            var manager = AccessTools.Field(tManager, "instance")?.GetValue(null);
            if (manager == null) yield break;

            var current = AccessTools.Field(tManager, "currentMenuPageIndex")?.GetValue(manager);
            // Proceeds only if the current page is PublicGameChoice or Regions, or if the field
            // can't be read, so a page the user moved to in the meantime is not replaced.
            if (current != null && current.ToString() != "PublicGameChoice" && current.ToString() != "Regions")
                yield break;

            object serverListIdx = Enum.Parse(AccessTools.TypeByName("MenuPageIndex"), "ServerList");
            AccessTools.Method(tManager, "PageCloseAll")?.Invoke(manager, null);
            AccessTools.Method(tManager, "PageOpen")?.Invoke(manager, new object[] { serverListIdx, false });
            Plugin.Log.LogInfo($"Opened server list ({waited:0.00} s after region pick).");
        }
    }

    /// <summary>
    /// A lazily created, hidden object that survives scene loads and hosts coroutines that must
    /// outlive menu pages.
    /// </summary>
    internal class Runner : MonoBehaviour
    {
        private static Runner _instance;
        public static Runner Instance
        {
            get
            {
                // Unity's == null is also true after destruction, so a destroyed runner is created
                // again.
                if (_instance == null)
                {
                    var go = new GameObject("AutoRegionRunner");
                    DontDestroyOnLoad(go);
                    go.hideFlags = HideFlags.HideAndDontSave;
                    _instance = go.AddComponent<Runner>();
                }
                return _instance;
            }
        }
    }
}
