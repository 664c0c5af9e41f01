// Stand-in for the game's own classes that the mod reads: its menu and save singletons, the level,
// the map, players, enemies, valuables, rooms and upgrade stats. Field names that the mod reads by
// reflection are kept; timers count in game time.
using System.Collections.Generic;
using UnityEngine;

public class MenuManager : MonoBehaviour
{
    public static MenuManager instance;
    void Awake() => instance = this;
}

public class MenuHolder : MonoBehaviour
{
    public static MenuHolder instance;
    void Awake() => instance = this;
}

public class MetaManager : MonoBehaviour
{
    public static MetaManager instance;
    /// <summary>Each cosmetic of the local save and whether it is unlocked.</summary>
    public readonly Dictionary<string, bool> cosmetics = new();
    void Awake() => instance = this;
    public void CosmeticUnlockAll()
    {
        foreach (var name in new List<string>(cosmetics.Keys)) cosmetics[name] = true;
    }
}

public class StatsManager : MonoBehaviour
{
    public static StatsManager instance;
    public readonly Dictionary<string, int> playerUpgradeStamina = new(), playerUpgradeExtraJump = new(),
        playerUpgradeTumbleClimb = new(), playerUpgradeCrouchRest = new(), playerUpgradeRange = new(),
        playerUpgradeDeathHeadBattery = new(), playerUpgradeMapPlayerCount = new();
    void Awake() => instance = this;
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    void Awake() => Instance = this;
}

public static class SemiFunc
{
    /// <summary>True while a level is loaded: its generator is alive.</summary>
    public static bool RunIsLevel() => LevelGenerator.Instance;
}

public class Map : MonoBehaviour
{
    public static Map Instance;
    public Transform OverLayerParent;
    /// <summary>The template of a valuable's map entry.</summary>
    public GameObject ValuableObject;
    void Awake() => Instance = this;
    /// <summary>Appends one child to OverLayerParent carrying a MapValuable that targets the valuable.</summary>
    public void AddValuable(ValuableObject valuable)
    {
        var entry = new GameObject(valuable.name);
        entry.transform.SetParent(OverLayerParent);
        entry.AddComponent<MapValuable>().target = valuable;
    }
}

public class MapValuable : MonoBehaviour
{
    public ValuableObject target;
}

/// <summary>The map's entry for a MapCustom: it follows that object with its sprite and colour.</summary>
public class MapCustomEntity : MonoBehaviour
{
    public MapCustom mapCustom;
}

public class MapCustom : MonoBehaviour
{
    public bool autoAdd = true;
    public Sprite sprite;
    public Color color;
    MapCustomEntity mapCustomEntity;
    /// <summary>Creates the map entity under the map.</summary>
    public void Add()
    {
        if (!Map.Instance) return;
        var entity = new GameObject(name);
        entity.transform.SetParent(Map.Instance.transform);
        mapCustomEntity = entity.AddComponent<MapCustomEntity>();
        mapCustomEntity.mapCustom = this;
    }
}

public class RoomVolume : MonoBehaviour
{
    public bool Explored;
    public void SetExplored() => Explored = true;
}

public class ValuableObject : MonoBehaviour
{
    public bool discovered;
}

public class EnemyParent : MonoBehaviour
{
    public enum Difficulty { Difficulty1, Difficulty2, Difficulty3 }
    public bool Spawned;
    public Enemy Enemy;
    public Difficulty difficulty;
}

public class Enemy : MonoBehaviour
{
    public Rigidbody Rigidbody;
}

public class PlayerHealth : MonoBehaviour
{
    int health = 100, maxHealth = 100;
    float invincibleUntil = -1;
    public void InvincibleSet(float time) => invincibleUntil = Time.time + time;
    public bool Invincible => Time.time < invincibleUntil;
    /// <summary>Does nothing while invincible.</summary>
    public void Hurt(int damage)
    {
        if (!Invincible) health = System.Math.Max(0, health - damage);
    }
    /// <summary>Stops at maxHealth.</summary>
    public void Heal(int amount) => health = System.Math.Min(maxHealth, health + amount);
    public override string ToString() => $"{health}/{maxHealth}";
}

public class PlayerAvatar : MonoBehaviour
{
    public bool isDisabled;
    public PlayerHealth playerHealth;
    string steamID;
    float fallDamageResetUntil = -1;
    public void Init(string id)
    {
        steamID = id;
        playerHealth = gameObject.AddComponent<PlayerHealth>();
    }
    public void FallDamageResetSet(float time) => fallDamageResetUntil = Time.time + time;
    public bool FallSafe => Time.time < fallDamageResetUntil;
    /// <summary>A landing from a height: hurts unless fall damage is reset.</summary>
    public void FallDamage(int damage)
    {
        if (!FallSafe) playerHealth.Hurt(damage);
    }
}

public class PlayerController : MonoBehaviour
{
    public static PlayerController instance;
    public PlayerAvatar playerAvatarScript;
    public float EnergyStart = 40, EnergyCurrent = 40;
    float antiGravityUntil = -1;
    void Awake() => instance = this;
    public void AntiGravity(float time) => antiGravityUntil = Time.time + time;
    /// <summary>The player floats while anti-gravity runs.</summary>
    public bool Floating => Time.time < antiGravityUntil;
}
