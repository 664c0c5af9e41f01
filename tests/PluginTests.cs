/*
 * Runs the plug-in through the example Host and checks what it leaves behind: the text of the open
 * page through Show and Find, the settings file RepoPlus.cfg under BepInEx/config, and the
 * player's health, energy, flight and upgrades. Most tests first open the menu with the default
 * F10 shortcut, then act through click, set, press, wait, hurt, drop, leave and quit commands.
 * Parallel runs are turned off for the whole assembly, because each test changes the process-wide
 * working folder and static state such as Localization.Current.
 */
using Example;
using MenuLib.MonoBehaviors;
using RepoPlus;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RepoPlus.Tests;

/// <summary>The menu, settings, language, cosmetics and player effects through the plug-in as the example host loads it, each test in a new working folder.</summary>
public class PluginTests
{
    /// <summary>
    /// With a new, empty folder per test, no RepoPlus.cfg exists at load, so every setting starts
    /// at its default; the first test's F10 and 0 show this.
    /// </summary>
    public PluginTests() => Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);

    /// <summary>
    /// The file is read anew on each use, relative to the test's folder, so it shows what the
    /// plug-in has written so far.
    /// </summary>
    static string Config => File.ReadAllText("BepInEx/config/RepoPlus.cfg");
    /// <summary>
    /// Gives null when Find finds nothing; the tests use this to check that a page has closed.
    /// </summary>
    static string Label(string start) => Host.Find(start)?.labelTMP.text;
    static string Health(Host host) => host.You.playerHealth.ToString();

    /// <summary>
    /// menus is passed to Host; with false, the F10 press leaves no page open, as the second test
    /// checks.
    /// </summary>
    static Host Open(bool menus = true)
    {
        var host = new Host(menus);
        host.Run("press F10");
        return host;
    }

    [Fact]
    public void LoadBindsSettingsAndUnloadClosesMenuAndFreesIcons()
    {
        var host = Open();
        // The defaults are written at load, before any widget is touched.
        Assert.Contains("Menu Shortcut = F10", Config);
        Assert.Contains("Extra Stamina = 0", Config);
        host.Run("click Better Map");
        host.Run("wait 0.5");
        // The first marker's sprite is kept so it can be checked after unloading.
        var icon = UnityEngine.Object.FindObjectsByType<MapCustomEntity>(FindObjectsSortMode.None)[0].mapCustom.sprite;
        Assert.Equal("plug-in unloaded", host.Run("quit"));
        Assert.Contains("(no page open)", host.Show());
        // The bool conversion of a destroyed engine object is false, so quitting destroyed both
        // the sprite and its texture.
        Assert.False(icon);
        Assert.False(icon.texture);
    }

    [Fact]
    public void ShortcutOpensOnlyWithMenusAndCloseOrEscapeCloses()
    {
        Assert.Contains("(no page open)", Open(menus: false).Show());
        var host = Open();
        Assert.Contains("== REPO PLUS", host.Show());
        host.Run("press F10");
        Assert.Contains("(no page open)", host.Show());
        host.Run("press F10");
        host.Run("click Close");
        Assert.Contains("(no page open)", host.Show());
        host.Run("press F10");
        host.Run("press Escape");
        Assert.Contains("(no page open)", host.Show());
    }

    [Fact]
    public void WidgetsWriteSettingsThatTheNextLoadReads()
    {
        var host = Open();
        host.Run("click Infinite Stamina");
        host.Run("set Regen Interval 42");
        // 0 is stored as 1, which is the least HP per Cycle kept.
        host.Run("set HP per Cycle 0");
        Assert.Contains("Regen Interval = 42", Config);
        Assert.Contains("HP per Cycle = 1", Config);
        host.Run("quit");
        // A fresh load reads both values back into the widgets.
        var show = Open().Show();
        Assert.Contains("[toggle] Infinite Stamina: ON", show);
        Assert.Contains("[slider] Regen Interval: 42", show);
    }

    [Fact]
    public void RebindTakesAKeyboardKeyIgnoresMouseAndEscapeOrSecondClickCancels()
    {
        var host = Open();
        host.Run("click Change Key");
        // A mouse button is not taken as the new key, so the prompt stays.
        host.Run("press Mouse0");
        Assert.Equal("[Press New Button]", Label("[Press"));
        host.Run("press Escape");
        Assert.Equal("Change Key: F10", Label("Change Key"));
        host.Run("click Change Key");
        // Clicking the prompt cancels the rebind, so the K pressed next is an ordinary key and the
        // binding stays F10.
        host.Run("click [Press");
        host.Run("press K");
        Assert.Equal("Change Key: F10", Label("Change Key"));
        host.Run("click Change Key");
        // Both keys come in the same frame, and the binding becomes K.
        host.Run("press LeftControl K");
        Assert.Equal("Change Key: K", Label("Change Key"));
        Assert.Contains("Menu Shortcut = K", Config);
        // The new shortcut now closes the menu, and a new Host reads K back from the file.
        host.Run("press K");
        Assert.Contains("(no page open)", host.Show());
        host.Run("quit");
        host = new Host();
        host.Run("press K");
        Assert.Contains("== REPO PLUS", host.Show());
    }

    [Fact]
    public void EscapeDuringRebindOnlyCancelsItWhicheverSeesItFirst()
    {
        var host = Open();
        host.Run("click Change Key");
        var page = UnityEngine.Object.FindObjectsByType<REPOPopupPage>(FindObjectsSortMode.None)[0];
        // The page's handler sees the press first: it cancels the rebind, and the same frame's
        // press is not taken again as a close.
        Assert.False(page.onEscapePressed());
        Assert.False(page.onEscapePressed());
        Assert.Equal("Change Key: F10", Label("Change Key"));
        // Pressed in a later frame with no rebind waiting, Escape closes the page.
        host.Run("press Escape");
        Assert.Contains("(no page open)", host.Show());
    }

    [Fact]
    public void LanguageTranslatesTheOpenPageAndIsSavedAsItsCode()
    {
        var host = Open();
        // The language is chosen by its shown name, and the file keeps its code, de.
        host.Run("set Language Deutsch");
        Assert.NotNull(Label("Unendliche Ausdauer"));
        Assert.Equal("Taste ändern: F10", Label("Taste"));
        Assert.Contains("Language = de", Config);
        host.Run("quit");
        Open();
        Assert.NotNull(Label("Unendliche Ausdauer"));
        // A shown name and a code in other case with spaces around it both load as German, while
        // an unknown value falls back to English. new Host() loads and quit unloads, and Current
        // keeps its value after that.
        foreach (var saved in new[] { "Deutsch", " DE ", "nonsense" })
        {
            File.WriteAllText("BepInEx/config/RepoPlus.cfg", $"[General]\nLanguage = {saved}\n");
            new Host().Run("quit");
            Assert.Equal(saved == "nonsense" ? Language.English : Language.German, Localization.Current);
        }
    }

    [Fact]
    public void LanguageIndexFallsBackAndWraps()
    {
        new Host();
        // 9 is outside the languages, so English is chosen. Previous from English wraps to Chinese
        // and Next wraps back, which fits English being first and Chinese last.
        Localization.SetIndex(9);
        Assert.Equal(Language.English, Localization.Current);
        Localization.Previous();
        Assert.Equal(Language.Chinese, Localization.Current);
        Localization.Next();
        Assert.Equal(Language.English, Localization.Current);
        // Text that no table holds comes back unchanged.
        Assert.Equal("Not in any table", Localization.T("Not in any table"));
    }

    [Fact]
    public void UnlockAllCosmeticsClosesTheMenuAndUnlocksOnConfirmOnly()
    {
        var host = Open();
        // The click closes the menu at once, before anything is confirmed.
        host.Run("click Unlock All Cosmetics");
        Assert.Null(Label("Infinite Stamina"));
        host.Run("click Cancel");
        // No cosmetic is unlocked after Cancel.
        Assert.DoesNotContain(true, host.Meta.cosmetics.Values);
        host.Run("press F10");
        host.Run("click Unlock All Cosmetics");
        host.Run("click Confirm");
        Assert.DoesNotContain(false, host.Meta.cosmetics.Values);
    }

    [Fact]
    public void InfiniteStaminaFillsStamina()
    {
        var host = Open();
        host.Run("click Infinite Stamina");
        // Stamina is full right after the click, with no wait.
        Assert.Equal(host.Controller.EnergyStart, host.Controller.EnergyCurrent);
    }

    [Fact]
    public void RegenHealsEachIntervalUpToMaxAndADropRestartsTheCount()
    {
        var host = Open();
        host.Run("set HP per Cycle 30");
        host.Run("set Regen Interval 2");
        // Health regen is still off, so after 3 seconds health stays at 50.
        host.Run("hurt 50");
        host.Run("wait 3");
        Assert.Equal("50/100", Health(host));
        host.Run("click Health Regen");
        host.Run("wait 1.5");
        host.Run("hurt 10");
        // The hurt at 1.5 seconds restarts the count, so 1.5 seconds later no cycle has passed yet
        // and health is 40.
        host.Run("wait 1.5");
        Assert.Equal("40/100", Health(host));
        host.Run("wait 1");
        // 2.5 seconds after the drop one 2-second cycle has passed: 40 + 30 = 70.
        Assert.Equal("70/100", Health(host));
        host.Run("wait 4");
        // Two more cycles would give 130, but health stops at the maximum, 100.
        Assert.Equal("100/100", Health(host));
    }

    [Fact]
    public void InvincibilityStopsDamage()
    {
        var host = Open();
        host.Run("click Invincibility");
        // Run returns the health line after the damage, which invincibility blocked.
        Assert.Equal("health 100/100", host.Run("hurt 30"));
        host.Run("click Invincibility");
        host.Run("wait 1");
        // After turning it off and waiting a second, the 30 damage lands: 100 - 30 = 70.
        Assert.Equal("health 70/100", host.Run("hurt 30"));
    }

    [Fact]
    public void FallResistanceStopsFallDamageOnly()
    {
        var host = Open();
        host.Run("click Fall Damage Resistance");
        // The 40 fall damage is blocked, but ordinary damage of 10 still lands.
        Assert.Equal("health 100/100", host.Run("drop 40"));
        Assert.Equal("health 90/100", host.Run("hurt 10"));
    }

    [Fact]
    public void FlightFloatsWhileOn()
    {
        var host = Open();
        host.Run("click Flight");
        // Floating is set at the click itself and is off a second after the second click.
        Assert.True(host.Controller.Floating);
        host.Run("click Flight");
        host.Run("wait 1");
        Assert.False(host.Controller.Floating);
    }

    [Fact]
    public void UpgradeSlidersSetLevelsAndZeroLeavesTheGamesLevel()
    {
        var host = Open();
        // The game's own level of grab range is set directly, keyed by "steam-You" as it stands.
        StatsManager.instance.playerUpgradeRange["steam-You"] = 4;
        foreach (var slider in new[] { "Extra Stamina", "Extra Jump", "Tumble Climb", "Crouch Rest", "Death Head Battery" })
            host.Run($"set {slider} 3");
        host.Run("click Map Player Count");
        // Each slider at 3 sets that upgrade to 3; Grab Range is still 0, so range keeps the
        // game's 4, and the Map Player Count toggle shows as 1.
        Assert.Contains("upgrades: stamina 3, jump 3, climb 3, rest 3, range 4, battery 3, map player count 1", host.Show());
        host.Run("set Grab Range 7");
        Assert.Contains("range 7", host.Show());
    }

    [Fact]
    public void EffectsDoNothingOutsideALevel()
    {
        var host = Open();
        host.Run("leave");
        host.Run("click Infinite Stamina");
        host.Run("click Invincibility");
        // Outside a level, stamina stays at 15 instead of being filled, and the 30 damage lands:
        // 100 - 30 = 70.
        Assert.Equal(15, host.Controller.EnergyCurrent);
        Assert.Equal("health 70/100", host.Run("hurt 30"));
    }
}
