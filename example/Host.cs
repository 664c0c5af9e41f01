// Plays the parts of BepInEx and the game around the plug-in: loads it as BepInEx does, builds a
// small level on the stand-ins, runs frames and carries out typed commands.
using System.Reflection;
using System.Text;
using BepInEx;
using MenuLib.MonoBehaviors;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example;

public sealed class Host
{
    /// <summary>Seconds of game time in one frame.</summary>
    public const float Step = .05f;
    public readonly Component Plugin;
    public readonly PlayerController Controller;
    public readonly PlayerAvatar You;
    public readonly MetaManager Meta;
    public bool Quit { get; private set; }

    /// <summary>Without menus, the game's menu singletons are not created.</summary>
    public Host(bool menus = true)
    {
        EngineLoop.Reset();
        // The plug-in is the first type in the RepoPlus assembly that derives from
        // BaseUnityPlugin. The BaseUnityPlugin constructor reads that type's BepInPlugin attribute
        // to name the config file, so the type must carry one.
        var type = Assembly.Load("RepoPlus").GetTypes().First(t => typeof(BaseUnityPlugin).IsAssignableFrom(t));
        Plugin = new GameObject(type.Name).AddComponent(type);
        if (menus) new GameObject("Menus", typeof(MenuManager), typeof(MenuHolder));
        Meta = new GameObject("Meta").AddComponent<MetaManager>();
        // Three cosmetics all start locked, so show reports 0/3 until CosmeticUnlockAll sets every
        // one to true.
        foreach (var cosmetic in new[] { "Top Hat", "Bow Tie", "Cape" }) Meta.cosmetics[cosmetic] = false;
        new GameObject("Stats").AddComponent<StatsManager>();
        // The generator stays alive until leave, and SemiFunc.RunIsLevel reads its Instance, so
        // until then the plug-in counts the session as being in a level.
        new GameObject("Level").AddComponent<LevelGenerator>().Generated = true;
        // Map.AddValuable puts its entries under the overlay parent, and that parent sits under
        // the map; the valuable entry template starts inactive.
        var map = new GameObject("Map").AddComponent<Map>();
        map.OverLayerParent = new GameObject("Overlay").transform;
        map.OverLayerParent.SetParent(map.transform);
        map.ValuableObject = new GameObject("Valuable entry");
        map.ValuableObject.SetActive(false);
        // You is the local player, because the controller below points at it, and its id is
        // "steam-You". Ann is a second live player and Bob is disabled.
        You = Player("You", false);
        Controller = new GameObject("Controller").AddComponent<PlayerController>();
        Controller.playerAvatarScript = You;
        // Stamina starts at 15 of EnergyStart's 40, so infinite stamina shows as a jump to 40/40.
        Controller.EnergyCurrent = 15;
        Player("Ann", false);
        Player("Bob", true);
        // Three spawned enemies, one per difficulty, and one unspawned. The int casts to the enum
        // in order: 0 is Difficulty1 and 2 is Difficulty3. Each enemy is a child of its parent and
        // has a rigidbody as its own child.
        foreach (var (name, difficulty, spawned) in new[] { ("Easy", 0, true), ("Medium", 1, true), ("Hard", 2, true), ("Sleeping", 0, false) })
        {
            var parent = new GameObject(name).AddComponent<EnemyParent>();
            parent.Spawned = spawned;
            parent.difficulty = (EnemyParent.Difficulty)difficulty;
            parent.Enemy = new GameObject(name).AddComponent<Enemy>();
            parent.Enemy.transform.SetParent(parent.transform);
            parent.Enemy.Rigidbody = new GameObject(name + " body").AddComponent<Rigidbody>();
            parent.Enemy.Rigidbody.transform.SetParent(parent.Enemy.transform);
        }
        foreach (var name in new[] { "Vase", "Painting", "Gold Bar" })
            new GameObject(name).AddComponent<ValuableObject>().discovered = name == "Gold Bar";
        foreach (var name in new[] { "Hall", "Kitchen", "Cellar" }) new GameObject(name).AddComponent<RoomVolume>();
        EngineLoop.Frame(Step);
    }

    /// <summary>
    /// Init gives the avatar the id "steam-" plus the name and adds its PlayerHealth; the disabled
    /// flag is set afterwards.
    /// </summary>
    static PlayerAvatar Player(string name, bool disabled)
    {
        var avatar = new GameObject(name).AddComponent<PlayerAvatar>();
        avatar.Init("steam-" + name);
        avatar.isDisabled = disabled;
        return avatar;
    }

    /// <summary>Carries out one command and tells what happened; every command but show runs at least one frame.</summary>
    public string Run(string line)
    {
        // Repeated spaces are dropped, so "press  F10" gives two words. A blank line returns ""
        // without running a frame.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return "";
        // The words after the command are joined back with single spaces.
        var rest = string.Join(' ', words.Skip(1));
        switch (words[0].ToLowerInvariant())
        {
            case "press":
                // Key names are parsed without regard to case. The first name that is not a
                // KeyCode ends the command before any frame runs. All the parsed keys go to the
                // same frame, so "press leftcontrol m" presses LeftControl + M together.
                var keys = new List<KeyCode>();
                foreach (var word in words.Skip(1))
                    if (Enum.TryParse(word, true, out KeyCode key)) keys.Add(key);
                    else return "unknown key: " + word;
                EngineLoop.Frame(Step, keys.ToArray());
                return "pressed " + string.Join(" + ", keys);
            case "click":
                var widget = Find(rest);
                // A button's callback is called directly. A toggle flips its state and also calls
                // its callback.
                if (widget is REPOButton button) button.onClick();
                else if (widget is REPOToggle toggle) toggle.SetState(!toggle.state, true);
                else return "no button or toggle: " + rest;
                EngineLoop.Frame(Step);
                return "clicked " + rest;
            case "set":
                // The split is at the last space, so "set Regen Interval 20" looks up the slider
                // by "Regen Interval" and uses "20" as the value.
                var split = rest.LastIndexOf(' ');
                if (split < 0 || Find(rest[..split]) is not REPOSlider slider) return "no slider: " + rest;
                var text = rest[(split + 1)..];
                // On an option slider, an option name matched without regard to case gives its
                // index as the value. A number is accepted on any slider, and SetValue clamps it
                // to min..max and rounds it.
                var option = Array.FindIndex(slider.stringOptions ?? [], o => o.Equals(text, StringComparison.OrdinalIgnoreCase));
                if (option < 0 && !float.TryParse(text, out _)) return "not a value: " + text;
                slider.SetValue(option >= 0 ? option : float.Parse(text), true);
                EngineLoop.Frame(Step);
                return "set " + rest;
            case "wait":
                if (!float.TryParse(rest, out var seconds)) return "not a number of seconds: " + rest;
                // The frame count is seconds divided by Step, rounded, and at least 1. "wait 1"
                // runs 20 frames, and "wait 0" or a negative time runs one.
                for (var frame = Math.Max(1, (int)Math.Round(seconds / Step)); frame > 0; frame--) EngineLoop.Frame(Step);
                return $"waited {seconds} s";
            case "hurt":
            case "drop":
                if (!int.TryParse(rest, out var damage)) return "not an amount of damage: " + rest;
                // hurt goes straight to PlayerHealth.Hurt, which does nothing while the player is
                // invincible. drop goes through FallDamage, which does nothing while the player is
                // safe from falls and otherwise still passes through Hurt.
                if (words[0] == "hurt") You.playerHealth.Hurt(damage);
                else You.FallDamage(damage);
                EngineLoop.Frame(Step);
                return "health " + You.playerHealth;
            case "leave":
                // Destroying the generator is what ends the level, because RunIsLevel reads
                // LevelGenerator.Instance.
                Object.Destroy(LevelGenerator.Instance.gameObject);
                // The level is gone at the end of this frame; the plug-in sees that on the next.
                EngineLoop.Frame(Step);
                EngineLoop.Frame(Step);
                return "left the level";
            case "show":
                return Show();
            case "quit":
                // Destroying the plug-in's object leads to its OnDestroy, which closes the menu
                // and frees the map's icons. Quit is set only after that frame.
                Object.Destroy(Plugin.gameObject);
                EngineLoop.Frame(Step);
                Quit = true;
                return "plug-in unloaded";
            default:
                return "unknown command: " + words[0];
        }
    }

    /// <summary>The open pages, the popup that opened last first.</summary>
    static IEnumerable<REPOPopupPage> Pages() => Object.FindObjectsByType<REPOPopupPage>(FindObjectsSortMode.None).Where(p => p.isOpen).Reverse();

    /// <summary>
    /// Widgets come in the order of the scroll view's children, which is the order they were added.
    /// A child without a REPOElement gives null.
    /// </summary>
    static IEnumerable<REPOElement> Widgets(REPOPopupPage page) =>
        Enumerable.Range(0, page.scrollView.childCount).Select(i => page.scrollView.GetChild(i).GetComponent<REPOElement>());

    /// <summary>The first widget on an open page whose label starts with the text.</summary>
    public static REPOElement Find(string label) => Pages().SelectMany(Widgets)
        .FirstOrDefault(w => w is not REPOLabel && w.labelTMP.text.StartsWith(label, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A slider with options shows the option at its index, and other sliders show the number.
    /// TrimEnd drops the trailing space when the description is empty.
    /// </summary>
    static string Describe(REPOElement widget) => widget switch
    {
        REPOToggle toggle => $"[toggle] {toggle.labelTMP.text}: {(toggle.state ? "ON" : "OFF")}",
        REPOSlider slider => $"[slider] {slider.labelTMP.text}: {(slider.stringOptions is { } options ? options[(int)slider.value] : slider.value)} {slider.descriptionTMP.text}".TrimEnd(),
        REPOButton button => $"[button] {button.labelTMP.text}",
        _ => widget.labelTMP.text,
    };

    /// <summary>
    /// A texture 5 pixels wide reads as a square. On any other texture, an opaque pixel at (1, 1)
    /// reads as a triangle and a transparent one as a disc.
    /// </summary>
    static string Shape(Sprite sprite) =>
        sprite.texture.width == 5 ? "square" : sprite.texture.GetPixel(1, 1).a > 0 ? "triangle" : "disc";

    /// <summary>
    /// The report lists open pages from the newest, each with its widgets, then the local player's
    /// state, upgrades, map markers, map valuables, rooms and cosmetics.
    /// </summary>
    public string Show()
    {
        var text = new StringBuilder();
        foreach (var page in Pages())
        {
            text.AppendLine("== " + page.headerTMP.text);
            foreach (var widget in Widgets(page)) text.AppendLine("  " + Describe(widget));
        }
        if (!Pages().Any()) text.AppendLine("(no page open)");
        var stats = StatsManager.instance;
        // This id must match the one that Player gives the local avatar through Init.
        var id = "steam-You";
        text.AppendLine($"health {You.playerHealth}, stamina {Controller.EnergyCurrent}/{Controller.EnergyStart}" +
            $"{(You.playerHealth.Invincible ? ", invincible" : "")}{(You.FallSafe ? ", safe from falls" : "")}{(Controller.Floating ? ", floating" : "")}");
        // GetValueOrDefault gives 0 when the player has no entry. That is also the case while a
        // bonus slider is at 0, since BonusSettings writes nothing then.
        text.AppendLine("upgrades: " + string.Join(", ", new[] {
            ("stamina", stats.playerUpgradeStamina), ("jump", stats.playerUpgradeExtraJump), ("climb", stats.playerUpgradeTumbleClimb),
            ("rest", stats.playerUpgradeCrouchRest), ("range", stats.playerUpgradeRange), ("battery", stats.playerUpgradeDeathHeadBattery),
            ("map player count", stats.playerUpgradeMapPlayerCount) }.Select(u => $"{u.Item1} {u.Item2.GetValueOrDefault(id)}")));
        // Markers are listed by name, colour (red, or blue for any other colour) and shape, and
        // sorted so the output does not depend on the order FindObjectsByType returns.
        text.AppendLine("markers: " + string.Join(", ", Object.FindObjectsByType<MapCustomEntity>(FindObjectsSortMode.None)
            .Select(e => $"{e.mapCustom.name} {(e.mapCustom.color.Equals(Color.red) ? "red" : "blue")} {Shape(e.mapCustom.sprite)}").Order()));
        text.AppendLine("valuables on map: " + string.Join(", ", Object.FindObjectsByType<MapValuable>(FindObjectsSortMode.None).Select(v => v.target.name)));
        var rooms = Object.FindObjectsByType<RoomVolume>(FindObjectsSortMode.None);
        // Counts explored rooms against all rooms, for example 1/3. The suffix appears once the
        // level is left.
        text.AppendLine($"rooms explored: {rooms.Count(r => r.Explored)}/{rooms.Length}{(SemiFunc.RunIsLevel() ? "" : " (not in a level)")}");
        text.Append($"cosmetics unlocked: {Meta.cosmetics.Count(c => c.Value)}/{Meta.cosmetics.Count}");
        return text.ToString();
    }
}
