/*
 * Builds a scrollable popup page of toggles, sliders and buttons bound directly to BepInEx config
 * entries, and shows or hides it with a configurable keyboard shortcut that Update polls every
 * frame. Each widget helper registers a refresher closure that rewrites the widget's text through
 * reflected label fields, so a Localization.Changed event re-translates the open page in place.
 * Rebinding is a small state machine spread over the shortcut button, Update, CancelRebind and the
 * page's escape handler. Close drops the refreshers and widget references, and Open rebuilds
 * everything from scratch, so Update must run each frame for the shortcut and rebinding to work.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;
using MenuLib;
using MenuLib.MonoBehaviors;
using MenuLib.Structs;
using UnityEngine;

namespace RepoPlus;

internal sealed class NativeMenu
{
    /// <summary>
    /// Cached once, because this array is scanned every frame while a rebind waits for a key.
    /// </summary>
    private static readonly KeyCode[] Keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));
    private readonly ConfigEntry<bool> stamina;
    private readonly ConfigEntry<bool> regen;
    private readonly ConfigEntry<bool> map;
    private readonly ConfigEntry<bool> players;
    private readonly ConfigEntry<bool> enemies;
    private readonly ConfigEntry<bool> explore;
    private readonly ConfigEntry<bool> valuables;
    private readonly ConfigEntry<bool> difficultyShapes;
    private readonly ConfigEntry<int> hp;
    private readonly ConfigEntry<int> interval;
    private readonly ConfigEntry<KeyboardShortcut> shortcut;
    private readonly BonusSettings bonus;
    private REPOPopupPage? page;
    /// <summary>
    /// GetField returns null when a field is absent, so every later use goes through ?. and then
    /// leaves that text unchanged.
    /// </summary>
    private static readonly FieldInfo LabelTmp = typeof(REPOLabel).GetField("labelTMP");
    private static readonly FieldInfo ToggleTmp = typeof(REPOToggle).GetField("labelTMP");
    private static readonly FieldInfo SliderLabelTmp = typeof(REPOSlider).GetField("labelTMP");
    private static readonly FieldInfo SliderDescriptionTmp = typeof(REPOSlider).GetField("descriptionTMP");
    private static readonly FieldInfo SliderCurrentDescription = typeof(REPOSlider).GetField("currentDescription", BindingFlags.Instance | BindingFlags.NonPublic);
    private static readonly FieldInfo ButtonTmp = typeof(REPOButton).GetField("labelTMP");
    /// <summary>
    /// One closure per widget on the current page; it is cleared in Open and Close so closures from
    /// an earlier page are not run.
    /// </summary>
    private readonly List<Action> refreshers = new();
    private bool rebinding;
    private int rebindFrame;
    private REPOButton? shortcutButton;
    private REPOSlider? languageSlider;
    /// <summary>
    /// Starts at -1 so no real frame matches before the first cancel.
    /// </summary>
    private int cancelFrame = -1;
    /// <summary>
    /// Uses Unity's object-to-bool conversion, which is false for both null and destroyed pages.
    /// </summary>
    public bool IsOpen => page;
    public NativeMenu(ConfigEntry<bool> stamina, ConfigEntry<bool> regen, ConfigEntry<int> hp, ConfigEntry<int> interval, ConfigEntry<KeyboardShortcut> shortcut, ConfigEntry<bool> map, ConfigEntry<bool> players, ConfigEntry<bool> enemies, ConfigEntry<bool> explore, ConfigEntry<bool> valuables, ConfigEntry<bool> difficultyShapes, BonusSettings bonus)
    {
        this.stamina = stamina;
        this.regen = regen;
        this.hp = hp;
        this.interval = interval;
        this.shortcut = shortcut;
        this.map = map;
        this.players = players;
        this.enemies = enemies;
        this.explore = explore;
        this.valuables = valuables;
        this.difficultyShapes = difficultyShapes;
        this.bonus = bonus;
        // From here on, any language change re-runs the refreshers whenever a page is open.
        Localization.Changed += OnLanguageChanged;
    }
    public void Update()
    {
        // If the page has gone, rebind mode is dropped so the shortcut opens the menu again.
        if (!page) rebinding = false;
        if (rebinding)
        {
            // Skips the frame that started the rebind so the triggering input is not captured, and
            // skips the key scan when nothing was pressed.
            if (Time.frameCount <= rebindFrame || !Input.anyKeyDown) return;
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                CancelRebind();
                return;
            }
            // If several keys go down on the same frame, the first one in enum order wins.
            foreach (var key in Keys)
            {
                // Mouse and joystick codes sit at or above Mouse0 in KeyCode, so only keyboard
                // keys can be bound; a mouse click leaves the rebind waiting.
                if (key == KeyCode.None || key >= KeyCode.Mouse0) continue;
                if (!Input.GetKeyDown(key)) continue;
                // The new shortcut has no modifier keys.
                shortcut.Value = new KeyboardShortcut(key);
                FinishRebind();
                return;
            }
            return;
        }
        if (!shortcut.Value.IsDown()) return;
        if (page)
        {
            Close();
            return;
        }
        // Opens only while the game's menu singletons exist.
        if (MenuManager.instance && MenuHolder.instance) Open();
    }
    private void Open()
    {
        refreshers.Clear();
        page = MenuAPI.CreateREPOPopupPage("REPO PLUS", REPOPopupPage.PresetSide.Left, false, true, 5f);
        AddCredit();
        // Returns whether Escape may close the page. Update and this handler can both see the same
        // Escape press, and cancelFrame makes that single press only cancel the rebind, whichever
        // of them runs first.
        page.onEscapePressed = () =>
        {
            if (cancelFrame == Time.frameCount) return false;
            if (!rebinding) return true;
            CancelRebind();
            return false;
        };
        Label("SURVIVAL");
        Toggle("Invincibility", bonus.Invincible);
        Toggle("Fall Damage Resistance", bonus.FallResistance);
        Toggle("Health Regen", regen);
        // Range 1–100; the bonus sliders below pass min 0, giving 0–99.
        Number("HP per Cycle", "Health restored per cycle", hp, 100, 1);
        Number("Regen Interval", "Seconds without taking damage", interval, 300, 1);
        Label("MOVEMENT");
        Toggle("Flight", bonus.Flight);
        Toggle("Infinite Stamina", stamina);
        Number("Extra Stamina", bonus.Stamina, 99, 0);
        Number("Extra Jump", bonus.Jump, 99, 0);
        Number("Tumble Climb", bonus.Climb, 99, 0);
        Number("Crouch Rest", bonus.Rest, 99, 0);
        Label("INTERACTION");
        Number("Grab Range", bonus.Range, 99, 0);
        Number("Death Head Battery", bonus.Battery, 99, 0);
        Label("BETTER MAP");
        Toggle("Better Map", map);
        Toggle("Player Markers", players);
        Toggle("Map Player Count", bonus.MapPlayerCount);
        Toggle("Enemy Markers", enemies);
        Toggle("Enemy Difficulty Shapes", difficultyShapes);
        Toggle("Show All Valuables", valuables);
        Toggle("Explore All Rooms", explore);
        Label("COSMETICS");
        Button("Unlock All Cosmetics", ConfirmCosmetics);
        // Picking an option passes its index to Localization.SetIndex. The refresher re-translates
        // the label and moves the slider back to Localization.CurrentIndex.
        page.AddElementToScrollView(p =>
        {
            languageSlider = MenuAPI.CreateREPOSlider(Localization.T("Language"), string.Empty,
                index => Localization.SetIndex(index), p, Localization.Names, Localization.CurrentName);
            refreshers.Add(() =>
            {
                SetText(SliderLabelTmp?.GetValue(languageSlider), Localization.T("Language"));
                languageSlider!.SetValue(Localization.CurrentIndex, false);
            });
            return languageSlider.rectTransform;
        }, topPadding: 14f);
        page.AddElementToScrollView(p =>
        {
            // Clicking while already rebinding ends rebind mode and keeps the current binding.
            shortcutButton = MenuAPI.CreateREPOButton(ShortcutLabel(), () =>
            {
                if (rebinding)
                {
                    FinishRebind();
                    return;
                }
                rebinding = true;
                rebindFrame = Time.frameCount;
                SetShortcutLabel(RebindLabel());
            }, p);
            refreshers.Add(() =>
            {
                // Shows the prompt or the current binding depending on the mode at the moment of
                // the language change.
                if (shortcutButton) SetShortcutLabel(rebinding ? RebindLabel() : ShortcutLabel());
            });
            return shortcutButton.rectTransform;
        }, bottomPadding: 14f);
        Button("Close", Close);
        page.OpenPage(false);
    }
    /// <summary>
    /// Hangs a small centred label just below the header, anchored at its bottom centre with a top
    /// pivot and a 2-unit drop, then widens the mask padding to make room for it. It returns early
    /// when the reflected header is missing or has no RectTransform.
    /// </summary>
    private void AddCredit()
    {
        var header = typeof(REPOPopupPage).GetField("headerTMP")?.GetValue(page) as Component;
        if (!header || header!.transform is not RectTransform parent) return;
        var label = MenuAPI.CreateREPOLabel("<align=center><color=#FFFFFF><size=60%>By DraveRo</size></color></align>", parent).rectTransform;
        label.anchorMax = label.anchorMin = new Vector2(0.5f, 0f);
        label.pivot = new Vector2(0.5f, 1f);
        label.anchoredPosition = new Vector2(0f, -2f);
        page!.maskPadding = new Padding(0f, 24f, 0f, 25f);
    }
    private string ShortcutLabel() => Localization.T("Change Key") + ": " + shortcut.Value;
    private static string RebindLabel() => "[" + Localization.T("Press New Button") + "]";
    private void FinishRebind()
    {
        rebinding = false;
        SetShortcutLabel(ShortcutLabel());
    }
    private void OnLanguageChanged() => RefreshLocalized();
    private void RefreshLocalized()
    {
        // Without a page, the closures would refer to widgets that no longer exist.
        if (!page) return;
        foreach (var refresh in refreshers) refresh();
    }
    private void CancelRebind()
    {
        // Marks this frame so the escape handler refuses to close the page on the same press.
        cancelFrame = Time.frameCount;
        FinishRebind();
    }
    private void SetShortcutLabel(string text)
    {
        if (!shortcutButton) return;
        SetText(ButtonTmp?.GetValue(shortcutButton), text);
    }
    private static void SetText(object? label, string text)
    {
        // Works for any label object that exposes a text property; a null label or a missing
        // property does nothing.
        label?.GetType().GetProperty("text")?.SetValue(label, text);
    }
    private void ConfirmCosmetics()
    {
        // Closes the menu before showing the confirmation popup; the unlock runs only on
        // confirmation and checks MetaManager again, since it may have gone by then.
        if (!MetaManager.instance) return;
        Close();
        MenuAPI.OpenPopup(Localization.T("Unlock All Cosmetics"), Color.white, Localization.T("Unlock all cosmetics in your local save?"), () =>
        {
            if (MetaManager.instance) MetaManager.instance.CosmeticUnlockAll();
        });
    }
    /// <summary>
    /// Resets the rebind and widget state before checking the page, so it can be called when no
    /// page is open.
    /// </summary>
    public void Close()
    {
        rebinding = false;
        refreshers.Clear();
        shortcutButton = null;
        languageSlider = null;
        if (!page) return;
        page.ClosePage(false);
        page = null;
    }
    /// <summary>
    /// Each helper builds its widget inside the scroll-view callback and registers a refresher that
    /// captures the untranslated key, so the text can be translated again later.
    /// </summary>
    private void Label(string key) => page!.AddElementToScrollView(parent =>
    {
        var label = MenuAPI.CreateREPOLabel(Localization.T(key), parent);
        refreshers.Add(() => SetText(LabelTmp?.GetValue(label), Localization.T(key)));
        return label.rectTransform;
    });
    private void Button(string key, Action onClick) => page!.AddElementToScrollView(parent =>
    {
        var button = MenuAPI.CreateREPOButton(Localization.T(key), onClick, parent);
        refreshers.Add(() => SetText(ButtonTmp?.GetValue(button), Localization.T(key)));
        return button.rectTransform;
    });
    private void Toggle(string key, ConfigEntry<bool> entry) => page!.AddElementToScrollView(parent =>
    {
        // A change writes straight to the config entry, and the toggle starts from the entry's
        // current value.
        var toggle = MenuAPI.CreateREPOToggle(Localization.T(key), value => entry.Value = value, parent, defaultValue: entry.Value);
        refreshers.Add(() => SetText(ToggleTmp?.GetValue(toggle), Localization.T(key)));
        return toggle.rectTransform;
    });
    private void Number(string key, string descriptionKey, ConfigEntry<int> entry, int max, int min = 1) => page!.AddElementToScrollView(parent =>
    {
        var slider = MenuAPI.CreateREPOSlider(Localization.T(key), Localization.T(descriptionKey),
            value => entry.Value = value, parent, min: min, max: max, defaultValue: entry.Value);
        refreshers.Add(() =>
        {
            var label = Localization.T(key);
            var description = Localization.T(descriptionKey);
            SetText(SliderLabelTmp?.GetValue(slider), label);
            SetText(SliderDescriptionTmp?.GetValue(slider), description);
            // Also overwrites the slider's private stored description so it matches the translated
            // text just written.
            SliderCurrentDescription?.SetValue(slider, description);
        });
        return slider.rectTransform;
    });
    /// <summary>
    /// Passes an empty description key for sliders that have no description line.
    /// </summary>
    private void Number(string key, ConfigEntry<int> entry, int max, int min = 1) =>
        Number(key, string.Empty, entry, max, min);
}
