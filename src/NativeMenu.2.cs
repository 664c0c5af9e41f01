/*
 * Builds a popup settings page that binds game toggles and sliders directly to configuration
 * entries, and lets the user rebind the key that opens it. Update must be called every frame: it
 * toggles the page on the shortcut and, while rebinding, captures the next key. Page controls
 * write configuration values as soon as they change.
 */
using BepInEx.Configuration;
using MenuLib;
using MenuLib.MonoBehaviors;
using System;
using UnityEngine;

namespace RepoPlus;

internal sealed class NativeMenu2(
    ConfigEntry<bool> stamina,
    ConfigEntry<bool> regen,
    ConfigEntry<int> hp,
    ConfigEntry<int> interval,
    ConfigEntry<KeyboardShortcut> shortcut,
    ConfigEntry<bool> map,
    ConfigEntry<bool> players,
    ConfigEntry<bool> enemies,
    ConfigEntry<bool> explore,
    ConfigEntry<bool> valuables,
    ConfigEntry<bool> difficultyShapes)
{
    /// <summary>
    /// All key codes are enumerated once and scanned on each frame while a rebind is pending.
    /// </summary>
    private static readonly KeyCode[] Keys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

    private REPOPopupPage page;
    private bool rebinding;
    /// <summary>
    /// This records the frame of the click that began rebinding, so that same input is not taken as
    /// the new key.
    /// </summary>
    private int rebindFrame;
    private REPOButton shortcutButton;

    public void Update()
    {
        // A page closed by other means cancels a pending rebind.
        if (!page) rebinding = false;
        if (rebinding)
        {
            if (Time.frameCount <= rebindFrame || !Input.anyKeyDown) return;
            if (Input.GetKeyDown(KeyCode.Escape)) { FinishRebind(); return; }
            foreach (var key in Keys)
                if (key != KeyCode.None && key < KeyCode.Mouse0 && Input.GetKeyDown(key))
                {
                    shortcut.Value = new(key);
                    FinishRebind();
                    return;
                }
            return;
        }
        // While rebinding, the return above stops the shortcut itself from toggling the page.
        if (!shortcut.Value.IsDown()) return;
        if (page) Close();
        else if (MenuManager.instance && MenuHolder.instance) Open();
    }

    private void Open()
    {
        page = MenuAPI.CreateREPOPopupPage("REPO PLUS", REPOPopupPage.PresetSide.Left, false, true, 5f);
        Label("GAMEPLAY");
        Toggle("Infinite Stamina", stamina);
        Label("HEALTH REGEN");
        Toggle("Health Regen", regen);
        Number("HP per ciclo", "Punti vita recuperati", hp, 100);
        Number("Intervallo", "Secondi senza subire danni", interval, 300);
        Label("BETTER MAP");
        Toggle("Better Map", map);
        Toggle("Player Markers", players);
        Toggle("Enemy Markers", enemies);
        Toggle("Enemy Difficulty Shapes", difficultyShapes);
        Toggle("Show All Valuables", valuables);
        Toggle("Explore All Rooms", explore);
        Label("COSMETICS");
        Button("Unlock All Cosmetics", ConfirmCosmetics);
        page.AddElementToScrollView(parent =>
        {
            shortcutButton = MenuAPI.CreateREPOButton($"Cambia tasto: {shortcut.Value}", () =>
            {
                if (rebinding) { FinishRebind(); return; }
                // Pressing the button again while waiting cancels the rebind.
                rebinding = true; rebindFrame = Time.frameCount; SetShortcutLabel("Premi un tasto · Esc annulla");
            }, parent);
            return shortcutButton.rectTransform;
        });
        Button("Chiudi", Close);
        Label("<size=75%>By DraveRo</size>");
        page.OpenPage(false);
    }

    private void FinishRebind()
    { rebinding = false; SetShortcutLabel($"Cambia tasto: {shortcut.Value}"); }

    private void SetShortcutLabel(string text)
    {
        if (!shortcutButton) return;
        // The button's label is reached by reflection, and any missing member leaves the text
        // unchanged.
        var field = typeof(REPOButton).GetField("labelTMP");
        var label = field?.GetValue(shortcutButton);
        label?.GetType().GetProperty("text")?.SetValue(label, text);
    }

    private void ConfirmCosmetics()
    {
        if (!MetaManager.instance) return;
        // The page is closed before the confirmation popup opens. The callback checks for the
        // manager again because it runs later.
        Close();
        MenuAPI.OpenPopup("Unlock All Cosmetics", Color.white, "Sbloccare tutti i cosmetici nel salvataggio locale?", () =>
        {
            if (MetaManager.instance) MetaManager.instance.CosmeticUnlockAll();
        });
    }

    private void Close() { rebinding = false; if (page) page.ClosePage(false); }

    private void Label(string text)
    { page.AddElementToScrollView(parent => MenuAPI.CreateREPOLabel(text, parent).rectTransform); }

    private void Button(string text, Action onClick)
    { page.AddElementToScrollView(parent => MenuAPI.CreateREPOButton(text, onClick, parent).rectTransform); }

    private void Toggle(string text, ConfigEntry<bool> entry)
    {
        // The toggle starts from the current config value and writes each change straight back to
        // it.
        page.AddElementToScrollView(parent => MenuAPI.CreateREPOToggle(text, value => entry.Value = value, parent, default, "ON", "OFF", entry.Value).rectTransform);
    }

    private void Number(string text, string description, ConfigEntry<int> entry, int max)
    {
        // The slider range runs from 1 to the given maximum, for example 1 to 300 seconds for the
        // interval.
        page.AddElementToScrollView(parent => MenuAPI.CreateREPOSlider(text, description, value => entry.Value = value, parent, default, 1, max, entry.Value).rectTransform);
    }
}
