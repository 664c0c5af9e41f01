/*
 * Keeps the in-game map's extra markers in step with the scene on each Tick call. It tags other
 * active players and spawned enemies with map markers, can mark every room explored once, and adds
 * map entries for valuables not yet discovered. Markers whose source was not seen in the latest
 * scan are removed. Game fields are read by reflection through cached FieldInfo values, each of
 * which may be null, and every use guards for that. Scans are throttled to one every quarter
 * second of unscaled time, and everything is torn down when the Map instance changes, the run is
 * not in a level, or the feature is off.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
namespace RepoPlus {
internal sealed class LocalMap {
  /// <summary>
  /// Looked up once per type. Field returns null when a name is not found, so each later read uses
  /// ?. or a null check. LevelInstance is the only static field and is read with a null target.
  /// </summary>
  static readonly FieldInfo Entity = Field(typeof(MapCustom), "mapCustomEntity");
  static readonly FieldInfo LevelInstance = typeof(LevelGenerator).GetField("Instance", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
  static readonly FieldInfo Generated = Field(typeof(LevelGenerator), "Generated");
  static readonly FieldInfo Disabled = Field(typeof(PlayerAvatar), "isDisabled");
  static readonly FieldInfo Spawned = Field(typeof(EnemyParent), "Spawned");
  static readonly FieldInfo Enemy = Field(typeof(EnemyParent), "Enemy");
  static readonly FieldInfo Body = Field(typeof(Enemy), "Rigidbody");
  static readonly FieldInfo Difficulty = Field(typeof(EnemyParent), "difficulty");
  static readonly FieldInfo Discovered = Field(typeof(ValuableObject), "discovered");

  /// <summary>
  /// Keyed by the source (the player or the EnemyParent), not by the object that carries the
  /// marker, so an enemy's marker can move between its Rigidbody and enemy objects while keeping
  /// one entry. seen holds the keys touched in the current scan, and stale is reused each scan to
  /// hold keys for removal.
  /// </summary>
  readonly Dictionary<Component, MapCustom> markers = new Dictionary<Component, MapCustom>();
  readonly HashSet<Component> seen = new HashSet<Component>();
  readonly List<Component> stale = new List<Component>();
  readonly Dictionary<ValuableObject, MapValuable> valuableMarkers = new Dictionary<ValuableObject, MapValuable>();
  readonly List<ValuableObject> staleValuables = new List<ValuableObject>();

  /// <summary>
  /// One cached sprite per shape kind 0..2, built lazily by Track. Kind 0 is used for players and
  /// for out-of-range difficulty values.
  /// </summary>
  readonly Sprite[] icons = new Sprite[3];
  /// <summary>
  /// next is the unscaled time when the next scan is allowed. explored becomes true once rooms have
  /// been marked, so marking happens once per map.
  /// </summary>
  Map current; bool explored; float next;
  static FieldInfo Field(System.Type type, string name) { return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public); }

  public void Tick(bool enabled, bool players, bool enemies, bool explore, bool valuables, bool difficultyShapes) {
    Map instance = Map.Instance;
    // A new or missing Map instance drops all markers and re-arms room exploring and the timer.
    if (current != instance || !instance || !SemiFunc.RunIsLevel()) { Clear(); current = instance; explored = false; next = 0f; }
    if (!enabled || !instance || !SemiFunc.RunIsLevel()) { Clear(); return; }
    // This runs before the throttle, so turning valuables off removes their markers at once.
    if (!valuables) {ClearValuables();}
    if (Time.unscaledTime < next) {return;}
    next = Time.unscaledTime + .25f;
    Component level = LevelInstance?.GetValue(null) as Component;
    // Scans wait for level generation to finish. A missing Generated field counts as not
    // generated.
    if (!level || !(bool)(Generated?.GetValue(level) ?? false)) {return;}
    // explored stays false when no RoomVolume exists yet, so marking is retried on the next scan.
    if (explore && !explored) { RoomVolume[] rooms = Object.FindObjectsByType<RoomVolume>(FindObjectsSortMode.None); foreach (RoomVolume room in rooms) {room.SetExplored();} explored = rooms.Length > 0; }
    seen.Clear();
    PlayerController controller=PlayerController.instance;
    PlayerAvatar local=controller ? controller.playerAvatarScript : null;
    // The local player is skipped. A disabled player is not tracked and loses its marker as stale;
    // if the isDisabled field is missing, every other player counts as enabled.
    if (players) foreach (PlayerAvatar player in Object.FindObjectsByType<PlayerAvatar>(FindObjectsSortMode.None)) if (player != local && !(bool)(Disabled?.GetValue(player) ?? false)) Track(player, player, 0, Color.blue);
    if (enemies) foreach (Object entry in Object.FindObjectsByType(typeof(EnemyParent), FindObjectsSortMode.None)) {
      Component parent=entry as Component; if (parent!=null && (bool)(Spawned?.GetValue(parent) ?? false)) {
        Component enemy=Enemy?.GetValue(parent) as Component; if (enemy!=null && enemy && enemy.gameObject.activeInHierarchy) {
          // With shapes off, every enemy gets kind 1, the disc. Convert.ToInt32 of a missing
          // field's null gives 0, and values outside 0..2 also become 0, the square.
          Component body=Body?.GetValue(enemy) as Component; int shapeIndex=difficultyShapes ? System.Convert.ToInt32(Difficulty?.GetValue(parent)) : 1; if (shapeIndex<0 || shapeIndex>2) {shapeIndex=0;}
          // The marker goes on the enemy's Rigidbody object while it is active, otherwise on the
          // enemy itself.
          Track(parent, body && body.gameObject.activeInHierarchy ? body : enemy, shapeIndex, Color.red);
        }
      }
    }
    // Done in two passes because removing from a Dictionary while enumerating it throws.
    stale.Clear(); foreach(var pair in markers) if(!seen.Contains(pair.Key)) stale.Add(pair.Key);
    foreach(Component key in stale){Remove(markers[key]);markers.Remove(key);}
    if (valuables) {SyncValuables(instance);}
  }
  void SyncValuables(Map map) {
    // Nothing is synced unless the discovered field exists and the map has both its overlay parent
    // and its valuable object set.
    if (Discovered == null || !map.OverLayerParent || !map.ValuableObject) {return;}
    staleValuables.Clear();
    foreach (KeyValuePair<ValuableObject, MapValuable> pair in valuableMarkers) {
      // A marker is dropped once its valuable is destroyed, inactive or discovered, or once the
      // marker object itself has been destroyed.
      if (!pair.Key || !pair.Value || !pair.Key.gameObject.activeInHierarchy || (bool)Discovered.GetValue(pair.Key)) {
        if (pair.Value) {RemoveValuable(pair.Value);}
        staleValuables.Add(pair.Key);
      }
    }
    foreach (ValuableObject obsolete in staleValuables) {valuableMarkers.Remove(obsolete);}
    Transform parent = map.OverLayerParent;
    foreach (ValuableObject sourceValuable in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None)) {
      if ((bool)Discovered.GetValue(sourceValuable) || valuableMarkers.ContainsKey(sourceValuable)) {continue;}
      // The marker AddValuable creates is found by comparing childCount before and after and
      // taking the child at the old count. It is recorded only if that child is a MapValuable
      // whose target is this valuable.
      int before = parent.childCount;
      map.AddValuable(sourceValuable);
      MapValuable marker;
      if (parent.childCount > before && parent.GetChild(before).TryGetComponent(out marker) && marker.target == sourceValuable) {valuableMarkers.Add(sourceValuable, marker);}
    }
  }
  /// <summary>
  /// Deactivated first because Object.Destroy takes effect only at the end of the frame, so the
  /// marker disappears at once.
  /// </summary>
  static void RemoveValuable(MapValuable marker) {marker.gameObject.SetActive(false); Object.Destroy(marker.gameObject);}
  void ClearValuables() {foreach (MapValuable marker in valuableMarkers.Values) {if (marker) {RemoveValuable(marker);}} valuableMarkers.Clear();}
  /// <summary>
  /// With no mapCustomEntity field, no markers are made. An existing marker is kept only if it sits
  /// on the same object, uses the same icon and its entity is still alive. Otherwise it is
  /// replaced, for example when shapes are toggled or an enemy's body becomes inactive.
  /// </summary>
  void Track(Component key, Component target, int kind, Color color) {
    if (Entity == null) {
      return;
    }
    Sprite icon = icons[kind] != null ? icons[kind] : (icons[kind] = BuildIcon(kind));
    seen.Add(key);
    MapCustom old;
    if (markers.TryGetValue(key, out old)) {
      if (old && old.gameObject == target.gameObject && old.sprite == icon) {
        Component currentEntity = Entity.GetValue(old) as Component;
        if (currentEntity != null && currentEntity) {return;}
      }
      Remove(old);
    }
    // autoAdd is set to false, and Add is called only after the sprite and color are set.
    MapCustom marker = target.gameObject.AddComponent<MapCustom>(); marker.autoAdd = false; marker.sprite = icon; marker.color = color; marker.Add(); markers[key] = marker;
  }
  /// <summary>
  /// Kind 0 is a filled 5x5 square. Kind 1 is a 10x10 disc of radius 4 around (5,5): (9,5) has cx =
  /// 4, 16 &lt;= 16, so it is inside, while (0,5) has cx = -5 and is outside. Kind 2 narrows row by
  /// row from x 1..8 at y = 1 to x = 5 alone at y = 9, forming a triangle.
  /// </summary>
  static Sprite BuildIcon(int kind) {
    int size = kind == 0 ? 5 : 10;
    Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
    for (int y = 0; y < size; y++) for (int x = 0; x < size; x++) {
      int cx = x - 5, cy = y - 5;
      bool inside = kind == 0 || (kind == 1 ? cx * cx + cy * cy <= 16 : y >= 1 && x * 8 >= 8 + (y - 1) * 4 && x * 8 <= 64 - (y - 1) * 3);
      texture.SetPixel(x, y, inside ? Color.white : Color.clear);
    }
    texture.Apply(); return Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(.5f, .5f));
  }
  /// <summary>
  /// A null or destroyed marker is ignored. Otherwise the entity object read from mapCustomEntity
  /// is hidden and destroyed, then the MapCustom component itself is destroyed.
  /// </summary>
  static void Remove(MapCustom marker) {
    if (!marker) {return;}
    Component entity = Entity?.GetValue(marker) as Component;
    if (entity != null && entity) {entity.gameObject.SetActive(false); Object.Destroy(entity.gameObject);}
    Object.Destroy(marker);
  }
  public void Clear() {foreach(MapCustom marker in markers.Values) Remove(marker); markers.Clear(); ClearValuables();}
  /// <summary>
  /// Besides clearing markers, this frees the generated icon textures and sprites, which Clear
  /// leaves in place.
  /// </summary>
  public void Dispose() {
    Clear();
    foreach(Sprite icon in icons) if(icon){Object.Destroy(icon.texture);Object.Destroy(icon);}
  }
}
}
