/*
 * Shows other players, spawned enemies and undiscovered valuables on the in-game map, and can mark
 * every room as explored. Tick is the only entry point: it runs each frame, rebuilds markers at
 * most every 0.25 seconds, and drops markers for anything no longer found. Player and enemy
 * markers live in the markers dictionary, and the seen set is filled during each pass so that
 * leftovers can be found. Valuable markers are kept apart in valuableMarkers. Clear or Dispose
 * must be called to destroy everything that was created.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace RepoPlus;

internal sealed class LocalMap2
{
    /// <summary>
    /// These track the map the markers belong to, whether rooms were already explored for it, and
    /// the unscaled time of the next allowed refresh.
    /// </summary>
    private Map current;
    private bool explored;
    private float next;
    /// <summary>
    /// Keys are the tracked objects (player avatars or enemy parents), not the objects the marker
    /// component is attached to.
    /// </summary>
    private readonly Dictionary<Component, MapCustom> markers = [];
    private readonly HashSet<Component> seen = [];
    private readonly List<Component> stale = [];
    private readonly Dictionary<ValuableObject, MapValuable> valuableMarkers = [];
    private readonly List<ValuableObject> staleValuables = [];
    private readonly Sprite[] icons = new Sprite[3];

    /// <summary>
    /// Each lookup is null if the member is missing; every use checks for this and skips the
    /// feature instead of throwing.
    /// </summary>
    private static readonly FieldInfo Entity = Field(typeof(MapCustom), "mapCustomEntity");
    private static readonly FieldInfo Disabled = Field(typeof(PlayerAvatar), "isDisabled");
    private static readonly FieldInfo Spawned = Field(typeof(EnemyParent), "Spawned");
    private static readonly FieldInfo Enemy = Field(typeof(EnemyParent), "Enemy");
    private static readonly FieldInfo Body = Field(typeof(Enemy), "Rigidbody");
    private static readonly FieldInfo Difficulty = Field(typeof(EnemyParent), "difficulty");
    private static readonly FieldInfo Discovered = Field(typeof(ValuableObject), "discovered");
    private static readonly FieldInfo Generated = Field(typeof(LevelGenerator), "Generated");
    private static readonly FieldInfo LevelInstance = typeof(LevelGenerator).GetField("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

    private static FieldInfo Field(Type type, string name)
        => type.GetField(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);

    public void Tick(bool enabled, bool players, bool enemies, bool explore, bool valuables, bool difficultyShapes)
    {
        var map = Map.Instance;
        // A new map instance, a missing map or leaving a level resets all state, so markers never
        // outlive the map they were added to.
        if (current != map || !map || !SemiFunc.RunIsLevel())
        {
            Clear();
            current = map;
            explored = false;
            next = 0;
        }
        if (!enabled || !map || !SemiFunc.RunIsLevel())
        {
            Clear();
            return;
        }
        // This runs before the throttle so that switching valuables off removes their markers at
        // once.
        if (!valuables) ClearValuables();
        if (Time.unscaledTime < next) return;
        next = Time.unscaledTime + .25f;
        // Markers are only built once the level generator reports that generation has finished.
        if (LevelInstance?.GetValue(null) is not Component level || !level || Generated?.GetValue(level) is not bool generated || !generated) return;
        if (explore && !explored)
        {
            var rooms = UnityEngine.Object.FindObjectsByType<RoomVolume>(FindObjectsSortMode.None);
            foreach (var room in rooms) room.SetExplored();
            // This stays false when no rooms were found, so exploring is retried on a later
            // refresh.
            explored = rooms.Length != 0;
        }
        seen.Clear();
        var controller = PlayerController.instance;
        var avatar = controller ? controller.playerAvatarScript : null;
        if (players)
            foreach (var player in UnityEngine.Object.FindObjectsByType<PlayerAvatar>(FindObjectsSortMode.None))
                if (player != avatar && Disabled?.GetValue(player) is not true)
                    Track(player, player, 0, Color.blue);
        if (enemies)
            foreach (var item in UnityEngine.Object.FindObjectsByType(typeof(EnemyParent), FindObjectsSortMode.None))
            {
                var parent = item as Component;
                if (parent is not null && Spawned?.GetValue(parent) is true && Enemy?.GetValue(parent) is Component enemy && enemy && enemy.gameObject.activeInHierarchy)
                {
                    var body = Body?.GetValue(enemy) as Component;
                    // When shapes are off, every enemy uses icon 1, the circle. A null reflected
                    // value converts to 0, and any value outside 0..2 falls back to the square.
                    var difficulty = difficultyShapes ? Convert.ToInt32(Difficulty?.GetValue(parent)) : 1;
                    if (difficulty is < 0 or > 2) difficulty = 0;
                    // The marker goes on the enemy's rigidbody object while it is active, because
                    // that object moves with the enemy. Otherwise it goes on the enemy object.
                    Track(parent, body && body.gameObject.activeInHierarchy ? body : enemy, difficulty, Color.red);
                }
            }
        // Keys are collected first because entries cannot be removed from a dictionary while
        // iterating it.
        stale.Clear();
        foreach (var marker in markers) if (!seen.Contains(marker.Key)) stale.Add(marker.Key);
        foreach (var key in stale) { Remove(markers[key]); markers.Remove(key); }
        if (valuables) SyncValuables(map);
    }

    private void SyncValuables(Map map)
    {
        // Markers are pruned when the valuable or its marker was destroyed, deactivated, or has
        // since been discovered by normal play.
        if (Discovered is null || !map.OverLayerParent || !map.ValuableObject) return;
        staleValuables.Clear();
        foreach (var marker in valuableMarkers)
            if (!marker.Key || !marker.Value || !marker.Key.gameObject.activeInHierarchy || Discovered.GetValue(marker.Key) is true)
            {
                if (marker.Value) RemoveValuable(marker.Value);
                staleValuables.Add(marker.Key);
            }
        foreach (var key in staleValuables) valuableMarkers.Remove(key);
        var parent = map.OverLayerParent;
        foreach (var valuable in UnityEngine.Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
            if (Discovered.GetValue(valuable) is not true && !valuableMarkers.ContainsKey(valuable))
            {
                // The map's own AddValuable does not return its marker. The new child is found by
                // comparing the overlay's child count before and after the call, then checking
                // that its target matches. If the count did not grow, nothing is recorded.
                var count = parent.childCount;
                map.AddValuable(valuable);
                if (parent.childCount > count && parent.GetChild(count).TryGetComponent<MapValuable>(out var marker) && marker.target == valuable)
                    valuableMarkers.Add(valuable, marker);
            }
    }

    private static void RemoveValuable(MapValuable marker)
    {
        marker.gameObject.SetActive(false);
        UnityEngine.Object.Destroy(marker.gameObject);
    }

    private void ClearValuables()
    {
        foreach (var marker in valuableMarkers.Values) if (marker) RemoveValuable(marker);
        valuableMarkers.Clear();
    }

    private void Track(Component key, Component target, int icon, Color color)
    {
        if (Entity is null) return;
        // Each of the three sprites is built once and cached for reuse.
        var sprite = icons[icon] ? icons[icon] : icons[icon] = BuildIcon(icon);
        seen.Add(key);
        if (markers.TryGetValue(key, out var old))
        {
            // The existing marker is kept only if it is alive, sits on the same target object,
            // uses the same sprite and still has a live map entity. Otherwise it is rebuilt, for
            // example when an enemy's rigidbody becomes inactive.
            if (old && old.gameObject == target.gameObject && old.sprite == sprite && Entity.GetValue(old) is Component entity && entity) return;
            Remove(old);
        }
        var marker = target.gameObject.AddComponent<MapCustom>();
        // Automatic adding is turned off so that sprite and color are set before Add creates the
        // map entity.
        marker.autoAdd = false;
        marker.sprite = sprite;
        marker.color = color;
        marker.Add();
        markers[key] = marker;
    }

    private static Sprite BuildIcon(int kind)
    {
        // Kind 0 is a solid 5x5 square. Kind 1 is a disc of radius 4 around pixel (5,5). Kind 2
        // narrows upward: row 1 spans x 1..8, and row 9 spans only x 5.
        var size = kind == 0 ? 5 : 10;
        var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
        for (var y = 0; y < size; y++)
            for (var x = 0; x < size; x++)
            {
                var dx = x - 5; var dy = y - 5;
                var hit = kind == 0 || (kind == 1 ? dx * dx + dy * dy <= 16 : y >= 1 && x * 8 >= 8 + (y - 1) * 4 && x * 8 <= 64 - (y - 1) * 3);
                texture.SetPixel(x, y, hit ? Color.white : Color.clear);
            }
        texture.Apply();
        return Sprite.Create(texture, new(0, 0, size, size), new(.5f, .5f));
    }

    private static void Remove(MapCustom marker)
    {
        if (!marker) return;
        // The entity is deactivated first because Destroy only takes effect at the end of the
        // frame.
        if (Entity?.GetValue(marker) is Component entity && entity) { entity.gameObject.SetActive(false); UnityEngine.Object.Destroy(entity.gameObject); }
        UnityEngine.Object.Destroy(marker);
    }

    public void Clear()
    {
        foreach (var marker in markers.Values) Remove(marker);
        markers.Clear();
        ClearValuables();
    }

    public void Dispose()
    {
        Clear();
        // Textures and sprites made at runtime are not freed automatically, so the cached icons
        // are destroyed explicitly.
        foreach (var icon in icons) if (icon) { UnityEngine.Object.Destroy(icon.texture); UnityEngine.Object.Destroy(icon); }
    }
}
