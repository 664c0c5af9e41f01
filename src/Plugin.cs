/*
 * The class BepInEx loads. Awake reads the saved language, binds the settings in the plug-in's
 * config file and creates the menu, the map and the bonus settings; Update drives them every frame
 * and applies infinite stamina, health regen and the bonus effects to the local player while in a
 * level; OnDestroy closes the menu and frees the map's icons.
 */
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace RepoPlus;

[BepInPlugin("RepoPlus", "REPO PLUS", "1.0.0")]
public sealed class Plugin : BaseUnityPlugin
{
    private static readonly FieldInfo Health = Field("health");
    private static readonly FieldInfo MaxHealth = Field("maxHealth");
    private ConfigEntry<bool> stamina, regen, map, players, enemies, explore, valuables, difficultyShapes;
    private ConfigEntry<int> hp, interval;
    private BonusSettings bonus;
    private NativeMenu menu;
    private LocalMap localMap;
    /// <summary>
    /// Seconds since the local player's health last dropped, and the health seen last frame.
    /// </summary>
    private float regenTimer;
    private int lastHealth = int.MaxValue;
    private static FieldInfo Field(string name) => typeof(PlayerHealth).GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    private void Awake()
    {
        Localization.Initialize(Config);
        var shortcut = Config.Bind("General", "Menu Shortcut", new KeyboardShortcut(KeyCode.F10), Localization.T("Menu shortcut."));
        stamina = Config.Bind("Player", "Infinite Stamina", false, Localization.T("Infinite Stamina"));
        regen = Config.Bind("Player", "Health Regen", false, Localization.T("Health Regen"));
        hp = Config.Bind("Player", "HP per Cycle", 5, Localization.T("Health restored per cycle."));
        interval = Config.Bind("Player", "Regen Interval", 10, Localization.T("Seconds between regen cycles."));
        map = Config.Bind("Map", "Better Map", false, Localization.T("Better Map"));
        players = Config.Bind("Map", "Player Markers", true, Localization.T("Player Markers"));
        enemies = Config.Bind("Map", "Enemy Markers", true, Localization.T("Enemy Markers"));
        explore = Config.Bind("Map", "Explore All Rooms", false, Localization.T("Explore All Rooms"));
        valuables = Config.Bind("Map", "Show All Valuables", false, Localization.T("Show All Valuables"));
        difficultyShapes = Config.Bind("Map", "Enemy Difficulty Shapes", true, Localization.T("Enemy Difficulty Shapes"));
        bonus = new BonusSettings(Config);
        menu = new NativeMenu(stamina, regen, hp, interval, shortcut, map, players, enemies, explore, valuables, difficultyShapes, bonus);
        localMap = new LocalMap();
    }
    private void Update()
    {
        menu.Update();
        localMap.Tick(map.Value, players.Value, enemies.Value, explore.Value, valuables.Value, difficultyShapes.Value);
        var controller = PlayerController.instance;
        var avatar = controller ? controller.playerAvatarScript : null;
        if (!SemiFunc.RunIsLevel() || !avatar) return;
        if (stamina.Value) controller.EnergyCurrent = controller.EnergyStart;
        if (regen.Value && avatar.playerHealth) Regen(avatar.playerHealth);
        bonus.Apply(controller, avatar);
    }
    /// <summary>
    /// Heals HP per Cycle once Regen Interval seconds pass without the health dropping; a drop, or
    /// full health, starts the count again.
    /// </summary>
    private void Regen(PlayerHealth health)
    {
        if (Health?.GetValue(health) is not int current || MaxHealth?.GetValue(health) is not int max) return;
        if (current < lastHealth || current >= max) regenTimer = 0f;
        else regenTimer += Time.deltaTime;
        lastHealth = current;
        if (regenTimer < interval.Value) return;
        regenTimer = 0f;
        health.Heal(hp.Value);
    }
    private void OnDestroy()
    {
        menu.Close();
        localMap.Dispose();
    }
}
