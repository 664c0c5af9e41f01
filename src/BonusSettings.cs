/*
 * The bonus settings that NativeMenu's survival, movement, interaction and map widgets write, bound
 * in the "Bonus" section of the plug-in's config, and their effects on the local player. Apply runs
 * every frame: the toggles keep their timed states running, and each upgrade slider above 0 sets
 * the local player's level, while 0 leaves the game's own level alone.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Configuration;

namespace RepoPlus;

internal sealed class BonusSettings
{
    private static readonly FieldInfo SteamId = typeof(PlayerAvatar).GetField("steamID", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    /// <summary>
    /// Outlasts one frame, and lapses soon after a toggle is turned off.
    /// </summary>
    private const float Hold = .2f;
    public readonly ConfigEntry<bool> Invincible, FallResistance, Flight, MapPlayerCount;
    public readonly ConfigEntry<int> Stamina, Jump, Climb, Rest, Range, Battery;
    public BonusSettings(ConfigFile config)
    {
        Invincible = config.Bind("Bonus", "Invincibility", false, Localization.T("Invincibility"));
        FallResistance = config.Bind("Bonus", "Fall Damage Resistance", false, Localization.T("Fall Damage Resistance"));
        Flight = config.Bind("Bonus", "Flight", false, Localization.T("Flight"));
        MapPlayerCount = config.Bind("Bonus", "Map Player Count", false, Localization.T("Map Player Count"));
        Stamina = config.Bind("Bonus", "Extra Stamina", 0, Localization.T("Total stamina upgrade level"));
        Jump = config.Bind("Bonus", "Extra Jump", 0, Localization.T("Total extra air jumps"));
        Climb = config.Bind("Bonus", "Tumble Climb", 0, Localization.T("Total tumble climb levels"));
        Rest = config.Bind("Bonus", "Crouch Rest", 0, Localization.T("Total crouch rest levels"));
        Range = config.Bind("Bonus", "Grab Range", 0, Localization.T("Total grab range levels"));
        Battery = config.Bind("Bonus", "Death Head Battery", 0, Localization.T("Total death head battery levels"));
    }
    public void Apply(PlayerController controller, PlayerAvatar avatar)
    {
        if (Invincible.Value && avatar.playerHealth) avatar.playerHealth.InvincibleSet(Hold);
        if (FallResistance.Value) avatar.FallDamageResetSet(Hold);
        if (Flight.Value) controller.AntiGravity(Hold);
        var stats = StatsManager.instance;
        if (!stats || SteamId?.GetValue(avatar) is not string id) return;
        Upgrade(stats.playerUpgradeStamina, id, Stamina.Value);
        Upgrade(stats.playerUpgradeExtraJump, id, Jump.Value);
        Upgrade(stats.playerUpgradeTumbleClimb, id, Climb.Value);
        Upgrade(stats.playerUpgradeCrouchRest, id, Rest.Value);
        Upgrade(stats.playerUpgradeRange, id, Range.Value);
        Upgrade(stats.playerUpgradeDeathHeadBattery, id, Battery.Value);
        Upgrade(stats.playerUpgradeMapPlayerCount, id, MapPlayerCount.Value ? 1 : 0);
    }
    private static void Upgrade(Dictionary<string, int> levels, string id, int level)
    {
        if (level > 0) levels[id] = level;
    }
}
