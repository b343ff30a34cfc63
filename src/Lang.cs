/*
 * Holds the window's strings in three languages and returns the one picked by the plugin's
 * language setting.
 */
using System.Collections.Generic;

namespace PowerPlantCalc;

public static class Lang
{
    /// <summary>
    /// Each array is indexed by the integer value of the language setting, so the order of the
    /// translations must match that enum. The {0} and {1} slots are composite-format placeholders
    /// that every translation has to keep.
    /// </summary>
    static readonly Dictionary<string, string[]> texts = new()
    {
        ["title"] = new[] { "Power Plant Calculator", "发电设施计算器", "Santral Hesaplayıcı" },
        ["onlyFocus"] = new[] { "Only this planet's focus", "仅本星球聚焦", "Sadece bu gezegenin odağı" },
        ["onlyPlanet"] = new[] { "Only makeable on this planet", "仅本星球可生产", "Sadece bu gezegende üretilebilenler" },
        ["plants"] = new[] { "Fuel-burning power plants", "燃料发电设施", "Yakıtla çalışan santraller" },
        ["modeFuel"] = new[] { "Fuel → Power", "燃料 → 电力", "Yakıt → Güç" },
        ["modePower"] = new[] { "Power → Fuel", "电力 → 燃料", "Güç → Yakıt" },
        ["amount"] = new[] { "Amount", "数量", "Miktar" },
        ["power"] = new[] { "Power", "功率", "Güç" },
        ["perMin"] = new[] { "/ min", "/ 分钟", "/ dk" },
        ["proliferator"] = new[] { "Proliferator", "增产剂", "Artırıcı" },
        ["noProliferator"] = new[] { "No proliferator", "无增产剂", "Artırıcı yok" },
        ["fuelOf"] = new[] { "{0} — fuel: {1}", "{0} — 燃料：{1}", "{0} — girdi kaynağı: {1}" },
        ["focusIncluded"] = new[] { "   (planet focus +{0}% included)", "   （含星球聚焦 +{0}%）", "   (gezegen odağı +%{0} dahil)" },
        ["usePerPlant"] = new[] { "Use per plant (full load)", "单台消耗（满载）", "Santral başına tüketim (tam yük)" },
        ["powerPerPlant"] = new[] { "Power per plant", "单台功率", "Santral başına güç" },
        ["plantsNeeded"] = new[] { "Plants needed", "所需设施数量", "Gereken santral" },
        ["totalFuel"] = new[] { "Total fuel", "燃料总量", "Toplam yakıt" },
        ["totalPower"] = new[] { "Total power", "总功率", "Toplam güç" },
        ["noPlanet"] = new[] { "Filters need you to be on a planet.", "筛选需要位于星球上。", "Filtreler için bir gezegende olmalısın." },
        ["noGenesis"] = new[] { "Planet focus comes from GenesisBook; GenesisBook was not found.", "星球聚焦来自创世之书；未找到创世之书。", "Gezegen odağı GenesisBook ile gelir; GenesisBook bulunamadı." },
        ["noFocus"] = new[] { "This planet's focus boosts no power plant.", "本星球的聚焦未加成任何发电设施。", "Bu gezegenin odağında bir santral bonusu yok." },
        ["noFocusOrMake"] = new[] { "This planet's focus boosts no power plant, or its fuel can't be made here.", "本星球的聚焦未加成任何发电设施，或其燃料无法在此生产。", "Bu gezegenin odağında bir santral bonusu yok ya da yakıtı burada üretilemiyor." },
        ["noMake"] = new[] { "No fuel can be made on this planet.", "本星球无法生产任何燃料。", "Bu gezegende üretilebilen bir yakıt bulunamadı." },
    };

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for a key missing from the table.
    /// </summary>
    public static string T(string key)
    {
        var translations = texts[key];
        // Falls back to English while the static config entry is still null, as it is before
        // Plugin.Awake binds it.
        var index = (int)(Plugin.language?.Value ?? Language.English);
        // An index outside the array picks the first entry instead of throwing. For example, a
        // setting cast to 5 with three translations returns entry 0.
        return translations[index >= 0 && index < translations.Length ? index : 0];
    }
}
