/*
 * Keeps the mod's current language, saved in the BepInEx config under "General"/"Language" as a
 * short code, and translates English menu text by looking it up in per-language tables. Initialize
 * binds and reads the setting and must run before language changes can be saved; before that, Set
 * changes only the in-memory value. Next, Previous and SetIndex walk the fixed Order array, and
 * all of them go through Set, which writes the code back and raises Changed so listeners can
 * relabel. T falls back to the English key whenever a language or a key has no entry, so English
 * needs no table of its own.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
namespace RepoPlus {
internal static class Localization {
  /// <summary>
  /// Order sets both the cycling order and the meaning of an index for CurrentIndex and SetIndex.
  /// Names runs in parallel with it, so Names[i] is the label for Order[i]. NativeName repeats the
  /// same labels, so adding or reordering a language means updating Order, Names, NativeName, Code,
  /// Parse and table together.
  /// </summary>
  static readonly Language[] Order = {Language.English, Language.Italian, Language.Spanish, Language.German, Language.Russian, Language.Chinese};
  public static readonly string[] Names = {"English", "Italiano", "Español", "Deutsch", "Русский", "简体中文"};
  /// <summary>
  /// current starts as English, so T returns keys unchanged until Initialize or Set runs. setting
  /// stays null until Initialize, and Set checks for that before writing.
  /// </summary>
  static Language current = Language.English; static ConfigEntry<string> setting;
  /// <summary>
  /// Outer key is the language and inner key is the exact English text, matched by case and
  /// punctuation. "Health restored per cycle" and "Health restored per cycle." are therefore
  /// separate entries. English has no entry here, and a key missing from one language's dictionary
  /// shows in English only for that language.
  /// </summary>
  static readonly Dictionary<Language, Dictionary<string, string>> table = new Dictionary<Language, Dictionary<string, string>> {
    {Language.Italian, new Dictionary<string, string> {
      {"SURVIVAL","SOPRAVVIVENZA"}, {"MOVEMENT","MOVIMENTO"}, {"INTERACTION","INTERAZIONE"}, {"BETTER MAP","MAPPA MIGLIORE"}, {"COSMETICS","COSMETICI"},
      {"Invincibility","Invincibilità"}, {"Fall Damage Resistance","Resistenza ai danni da caduta"}, {"Health Regen","Rigenerazione salute"}, {"Flight","Volo"}, {"Infinite Stamina","Stamina infinita"},
      {"Better Map","Mappa migliore"}, {"Player Markers","Indicatori giocatori"}, {"Map Player Count","Numero giocatori mappa"}, {"Enemy Markers","Indicatori nemici"}, {"Enemy Difficulty Shapes","Forme difficoltà nemici"},
      {"Show All Valuables","Mostra tutti gli oggetti di valore"}, {"Explore All Rooms","Esplora tutte le stanze"}, {"Extra Stamina","Stamina extra"}, {"Extra Jump","Salto extra"}, {"Tumble Climb","Scalata capriola"},
      {"Crouch Rest","Riposo accovacciato"}, {"Grab Range","Portata presa"}, {"Death Head Battery","Batteria testa morta"}, {"HP per Cycle","PS per ciclo"}, {"Regen Interval","Intervallo rigenerazione"},
      {"Unlock All Cosmetics","Sblocca tutti i cosmetici"}, {"Confirm permanent unlock","Conferma sblocco permanente"}, {"Cancel","Annulla"}, {"Close","Chiudi"}, {"Change Key","Cambia tasto"},
      {"Press New Button","Premi nuovo tasto"}, {"Press a key · Esc to cancel","Premi un tasto · Esc per annullare"}, {"Language","Lingua"}, {"Health restored per cycle","Salute ripristinata per ciclo"},
      {"Seconds without taking damage","Secondi senza subire danni"}, {"Total stamina upgrade level","Livello totale potenziamento stamina"}, {"Total extra air jumps","Totale salti aerei extra"},
      {"Total tumble climb levels","Livelli totali scalata capriola"}, {"Total crouch rest levels","Livelli totali riposo accovacciato"}, {"Total grab range levels","Livelli totali portata presa"}, {"Total death head battery levels","Livelli totali batteria testa morta"},
      {"Cosmetics unlocked. Check again after restarting.","Cosmetici sbloccati. Ricontrolla dopo il riavvio."}, {"No new cosmetics to unlock.","Nessun nuovo cosmetico da sbloccare."}, {"Unlock all cosmetics in your local save?","Sbloccare tutti i cosmetici nel salvataggio locale?"}, {"Menu shortcut.","Scorciatoia menu."}, {"Health restored per cycle.","Salute ripristinata per ciclo."}, {"Seconds between regen cycles.","Secondi tra i cicli di rigenerazione."}, {"Mod language.","Lingua della mod."}}},
    {Language.Spanish, new Dictionary<string, string> {
      {"SURVIVAL","SUPERVIVENCIA"}, {"MOVEMENT","MOVIMIENTO"}, {"INTERACTION","INTERACCIÓN"}, {"BETTER MAP","MEJOR MAPA"}, {"COSMETICS","COSMÉTICOS"},
      {"Invincibility","Invencibilidad"}, {"Fall Damage Resistance","Resistencia al daño por caída"}, {"Health Regen","Regeneración de salud"}, {"Flight","Vuelo"}, {"Infinite Stamina","Resistencia infinita"},
      {"Better Map","Mejor mapa"}, {"Player Markers","Marcadores de jugadores"}, {"Map Player Count","Recuento de jugadores en el mapa"}, {"Enemy Markers","Marcadores de enemigos"}, {"Enemy Difficulty Shapes","Formas de dificultad enemiga"},
      {"Show All Valuables","Mostrar todos los objetos de valor"}, {"Explore All Rooms","Explorar todas las salas"}, {"Extra Stamina","Resistencia extra"}, {"Extra Jump","Salto extra"}, {"Tumble Climb","Escalada de voltereta"},
      {"Crouch Rest","Descanso agachado"}, {"Grab Range","Alcance de agarre"}, {"Death Head Battery","Batería de cabeza muerta"}, {"HP per Cycle","PS por ciclo"}, {"Regen Interval","Intervalo de regeneración"},
      {"Unlock All Cosmetics","Desbloquear todos los cosméticos"}, {"Confirm permanent unlock","Confirmar desbloqueo permanente"}, {"Cancel","Cancelar"}, {"Close","Cerrar"}, {"Change Key","Cambiar tecla"},
      {"Press New Button","Pulsa nuevo botón"}, {"Press a key · Esc to cancel","Pulsa una tecla · Esc para cancelar"}, {"Language","Idioma"}, {"Health restored per cycle","Salud restaurada por ciclo"},
      {"Seconds without taking damage","Segundos sin recibir daño"}, {"Total stamina upgrade level","Nivel total de mejora de resistencia"}, {"Total extra air jumps","Total de saltos aéreos extra"},
      {"Total tumble climb levels","Niveles totales de escalada de voltereta"}, {"Total crouch rest levels","Niveles totales de descanso agachado"}, {"Total grab range levels","Niveles totales de alcance de agarre"}, {"Total death head battery levels","Niveles totales de batería de cabeza muerta"},
      {"Cosmetics unlocked. Check again after restarting.","Cosméticos desbloqueados. Verifica de nuevo tras reiniciar."}, {"No new cosmetics to unlock.","No hay cosméticos nuevos para desbloquear."}, {"Unlock all cosmetics in your local save?","¿Desbloquear todos los cosméticos en tu partida local?"}, {"Menu shortcut.","Atajo del menú."}, {"Health restored per cycle.","Salud restaurada por ciclo."}, {"Seconds between regen cycles.","Segundos entre ciclos de regeneración."}, {"Mod language.","Idioma de la mod."}}},
    {Language.German, new Dictionary<string, string> {
      {"SURVIVAL","ÜBERLEBEN"}, {"MOVEMENT","BEWEGUNG"}, {"INTERACTION","INTERAKTION"}, {"BETTER MAP","BESSERE KARTE"}, {"COSMETICS","KOSMETIK"},
      {"Invincibility","Unbesiegbarkeit"}, {"Fall Damage Resistance","Fallschadenresistenz"}, {"Health Regen","Gesundheitsregeneration"}, {"Flight","Fliegen"}, {"Infinite Stamina","Unendliche Ausdauer"},
      {"Better Map","Bessere Karte"}, {"Player Markers","Spielermarkierungen"}, {"Map Player Count","Spieleranzahl auf der Karte"}, {"Enemy Markers","Gegnermarkierungen"}, {"Enemy Difficulty Shapes","Gegner-Schwierigkeitsformen"},
      {"Show All Valuables","Alle Wertsachen anzeigen"}, {"Explore All Rooms","Alle Räume erkunden"}, {"Extra Stamina","Zusätzliche Ausdauer"}, {"Extra Jump","Zusätzlicher Sprung"}, {"Tumble Climb","Purzelklettern"},
      {"Crouch Rest","Hockruhe"}, {"Grab Range","Greifreichweite"}, {"Death Head Battery","Totenkopf-Batterie"}, {"HP per Cycle","LP pro Zyklus"}, {"Regen Interval","Regenerationsintervall"},
      {"Unlock All Cosmetics","Alle Kosmetika freischalten"}, {"Confirm permanent unlock","Permanente Freischaltung bestätigen"}, {"Cancel","Abbrechen"}, {"Close","Schließen"}, {"Change Key","Taste ändern"},
      {"Press New Button","Neue Taste drücken"}, {"Press a key · Esc to cancel","Taste drücken · Esc zum Abbrechen"}, {"Language","Sprache"}, {"Health restored per cycle","Pro Zyklus wiederhergestellte Gesundheit"},
      {"Seconds without taking damage","Sekunden ohne Schaden"}, {"Total stamina upgrade level","Gesamte Ausdauer-Upgrade-Stufe"}, {"Total extra air jumps","Gesamte zusätzliche Luftsprünge"},
      {"Total tumble climb levels","Gesamte Purzelklettern-Stufen"}, {"Total crouch rest levels","Gesamte Hockruhe-Stufen"}, {"Total grab range levels","Gesamte Greifreichweiten-Stufen"}, {"Total death head battery levels","Gesamte Totenkopf-Batterie-Stufen"},
      {"Cosmetics unlocked. Check again after restarting.","Kosmetika freigeschaltet. Nach dem Neustart erneut prüfen."}, {"No new cosmetics to unlock.","Keine neuen Kosmetika zum Freischalten."}, {"Unlock all cosmetics in your local save?","Alle Kosmetika im lokalen Speicherstand freischalten?"}, {"Menu shortcut.","Menü-Tastenkürzel."}, {"Health restored per cycle.","Pro Zyklus wiederhergestellte Gesundheit."}, {"Seconds between regen cycles.","Sekunden zwischen Regenerationszyklen."}, {"Mod language.","Sprache der Mod."}}},
    {Language.Russian, new Dictionary<string, string> {
      {"SURVIVAL","ВЫЖИВАНИЕ"}, {"MOVEMENT","ПЕРЕДВИЖЕНИЕ"}, {"INTERACTION","ВЗАИМОДЕЙСТВИЕ"}, {"BETTER MAP","УЛУЧШЕННАЯ КАРТА"}, {"COSMETICS","КОСМЕТИКА"},
      {"Invincibility","Неуязвимость"}, {"Fall Damage Resistance","Сопротивление урону от падения"}, {"Health Regen","Регенерация здоровья"}, {"Flight","Полёт"}, {"Infinite Stamina","Бесконечная выносливость"},
      {"Better Map","Улучшенная карта"}, {"Player Markers","Метки игроков"}, {"Map Player Count","Счётчик игроков на карте"}, {"Enemy Markers","Метки врагов"}, {"Enemy Difficulty Shapes","Формы сложности врагов"},
      {"Show All Valuables","Показывать все ценности"}, {"Explore All Rooms","Исследовать все комнаты"}, {"Extra Stamina","Доп. выносливость"}, {"Extra Jump","Доп. прыжок"}, {"Tumble Climb","Кувырковый подъём"},
      {"Crouch Rest","Отдых в приседе"}, {"Grab Range","Дальность захвата"}, {"Death Head Battery","Батарея головы смерти"}, {"HP per Cycle","ОЗ за цикл"}, {"Regen Interval","Интервал регенерации"},
      {"Unlock All Cosmetics","Разблокировать всю косметику"}, {"Confirm permanent unlock","Подтвердить постоянную разблокировку"}, {"Cancel","Отмена"}, {"Close","Закрыть"}, {"Change Key","Изменить клавишу"},
      {"Press New Button","Нажмите новую клавишу"}, {"Press a key · Esc to cancel","Нажмите клавишу · Esc для отмены"}, {"Language","Язык"}, {"Health restored per cycle","Здоровье, восстанавливаемое за цикл"},
      {"Seconds without taking damage","Секунды без получения урона"}, {"Total stamina upgrade level","Общий уровень улучшения выносливости"}, {"Total extra air jumps","Общее число доп. прыжков в воздухе"},
      {"Total tumble climb levels","Общие уровни кувыркового подъёма"}, {"Total crouch rest levels","Общие уровни отдыха в приседе"}, {"Total grab range levels","Общие уровни дальности захвата"}, {"Total death head battery levels","Общие уровни батареи головы смерти"},
      {"Cosmetics unlocked. Check again after restarting.","Косметика разблокирована. Проверьте после перезапуска."}, {"No new cosmetics to unlock.","Нет новой косметики для разблокировки."}, {"Unlock all cosmetics in your local save?","Разблокировать всю косметику в локальном сохранении?"}, {"Menu shortcut.","Сочетание клавиш меню."}, {"Health restored per cycle.","Здоровье, восстанавливаемое за цикл."}, {"Seconds between regen cycles.","Секунды между циклами регенерации."}, {"Mod language.","Язык мода."}}},
    {Language.Chinese, new Dictionary<string, string> {
      {"SURVIVAL","生存"}, {"MOVEMENT","移动"}, {"INTERACTION","交互"}, {"BETTER MAP","更好的地图"}, {"COSMETICS","装饰"},
      {"Invincibility","无敌"}, {"Fall Damage Resistance","坠落伤害抗性"}, {"Health Regen","生命恢复"}, {"Flight","飞行"}, {"Infinite Stamina","无限体力"},
      {"Better Map","更好的地图"}, {"Player Markers","玩家标记"}, {"Map Player Count","地图玩家数量"}, {"Enemy Markers","敌人标记"}, {"Enemy Difficulty Shapes","敌人难度形状"},
      {"Show All Valuables","显示所有贵重物品"}, {"Explore All Rooms","探索所有房间"}, {"Extra Stamina","额外体力"}, {"Extra Jump","额外跳跃"}, {"Tumble Climb","翻滚攀爬"},
      {"Crouch Rest","蹲伏休息"}, {"Grab Range","抓取范围"}, {"Death Head Battery","死亡头颅电池"}, {"HP per Cycle","每周期生命值"}, {"Regen Interval","恢复间隔"},
      {"Unlock All Cosmetics","解锁所有装饰"}, {"Confirm permanent unlock","确认永久解锁"}, {"Cancel","取消"}, {"Close","关闭"}, {"Change Key","更改按键"},
      {"Press New Button","按下新按键"}, {"Press a key · Esc to cancel","按下按键 · Esc 取消"}, {"Language","语言"}, {"Health restored per cycle","每个周期恢复的生命值"},
      {"Seconds without taking damage","未受伤的秒数"}, {"Total stamina upgrade level","体力升级总等级"}, {"Total extra air jumps","额外空中跳跃总数"},
      {"Total tumble climb levels","翻滚攀爬总等级"}, {"Total crouch rest levels","蹲伏休息总等级"}, {"Total grab range levels","抓取范围总等级"}, {"Total death head battery levels","死亡头颅电池总等级"},
      {"Cosmetics unlocked. Check again after restarting.","装饰已解锁。重启后请再次查看。"}, {"No new cosmetics to unlock.","没有可解锁的新装饰。"}, {"Unlock all cosmetics in your local save?","在本地存档中解锁所有装饰？"}, {"Menu shortcut.","菜单快捷键。"}, {"Health restored per cycle.","每个周期恢复的生命值。"}, {"Seconds between regen cycles.","恢复周期之间的秒数。"}, {"Mod language.","模组语言。"}}},
  };

  /// <summary>
  /// Raised only from Set, after current and the config value have been updated, and only when the
  /// language actually changes. Initialize never raises it.
  /// </summary>
  public static event Action Changed;
  public static Language Current { get { return current; } }
  public static string CurrentName { get { return NativeName(current); } }
  /// <summary>
  /// The default stored value is "en". Parse accepts codes and language names, so a hand-edited
  /// config with "German" still loads. Calling this again rebinds and overwrites current without
  /// notifying listeners.
  /// </summary>
  public static void Initialize(ConfigFile config) {
    setting = config.Bind("General", "Language", "en", "Mod language.");
    current = Parse(setting.Value);
  }
  /// <summary>
  /// IndexOf returns -1 only if current is not in Order. That case is reported as index 0 (English)
  /// instead of being passed to a menu.
  /// </summary>
  public static int CurrentIndex { get { int index = Array.IndexOf(Order, current); return index < 0 ? 0 : index; } }
  /// <summary>
  /// Wraps with modulo: from Chinese at index 5, (5 + 1) % 6 = 0 selects English. If current were
  /// missing, IndexOf gives -1, and -1 + 1 also lands on English.
  /// </summary>
  public static void Next() { int index = Array.IndexOf(Order, current); Set(Order[(index + 1) % Order.Length]); }
  /// <summary>
  /// Order.Length is added before the modulo because C#'s % keeps the sign of a negative operand.
  /// From English at index 0, (0 - 1 + 6) % 6 = 5 selects Chinese instead of indexing -1.
  /// </summary>
  public static void Previous() { int index = Array.IndexOf(Order, current); if (index < 0) {index = 0;} Set(Order[(index - 1 + Order.Length) % Order.Length]); }
  /// <summary>
  /// An out-of-range index, such as a stale menu selection, falls back to English instead of
  /// throwing.
  /// </summary>
  public static void SetIndex(int index) { if (index < 0 || index >= Order.Length) {index = 0;} Set(Order[index]); }
  /// <summary>
  /// The early return means choosing the current language again neither writes the config nor
  /// raises Changed. The config stores Code(language), such as "it", not the display name.
  /// </summary>
  public static void Set(Language language) { if (language == current) {return;} current = language; if (setting != null) {setting.Value = Code(language);} if (Changed != null) {Changed();} }
  /// <summary>
  /// Null or empty input returns an empty string. Otherwise this is a two-level lookup that returns
  /// the key itself on any miss: with Italian current, T("Cancel") gives "Annulla", while an
  /// unlisted key, or any key under English, comes back unchanged.
  /// </summary>
  public static string T(string key) { if (string.IsNullOrEmpty(key)) {return string.Empty;} Dictionary<string, string> strings; string text; return table.TryGetValue(current, out strings) && strings.TryGetValue(key, out text) ? text : key; }
  /// <summary>
  /// Any value not listed here, including English and any unexpected enum value, falls to the
  /// default and shows "English".
  /// </summary>
  public static string NativeName(Language language) {
    switch (language) { case Language.Italian: return "Italiano"; case Language.Spanish: return "Español"; case Language.German: return "Deutsch"; case Language.Russian: return "Русский"; case Language.Chinese: return "简体中文"; default: return "English"; }
  }
  /// <summary>
  /// The inverse of Parse for the stored setting: German gives "de", and Parse("de") gives German
  /// back, so the value round-trips through the config file.
  /// </summary>
  static string Code(Language language) {
    switch (language) { case Language.Italian: return "it"; case Language.Spanish: return "es"; case Language.German: return "de"; case Language.Russian: return "ru"; case Language.Chinese: return "zh"; default: return "en"; }
  }
  /// <summary>
  /// Trims and lowercases with the invariant culture, so " DE " and "Deutsch" both give German.
  /// Codes, English names and native names are all accepted. Anything unrecognized, including "en",
  /// gives English.
  /// </summary>
  static Language Parse(string code) {
    // This check runs before Trim so that a null config value does not throw.
    if (string.IsNullOrEmpty(code)) {return Language.English;}
    switch (code.Trim().ToLowerInvariant()) { case "it": case "italian": case "italiano": return Language.Italian; case "es": case "spanish": case "español": case "espanol": return Language.Spanish; case "de": case "deutsch": case "german": return Language.German; case "ru": case "russian": case "русский": return Language.Russian; case "zh": case "chinese": case "简体中文": return Language.Chinese; default: return Language.English; }
  }
}
}
