/*
 * Posts game feed notifications: timed news, weather and temperature bulletins built from XML text
 * packs, plus bulletins triggered by civilian kills and by the wanted level. The constructor reads
 * the INI first, because the language it sets picks the XML files to load, then requests icon
 * texture dictionaries and schedules the first timed bulletin about three seconds out. On each
 * tick the script waits until the "nnw_icons" dictionary is loaded, then counts player kills,
 * fires a pending civilian report once its delay has passed, checks for a steady wanted level, and
 * pushes one timed bulletin when nextAtMs is reached. Every message passes through a line cap and
 * a character cap of FEED_SAFE before it is posted through the feed text commands.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;

/// <summary>
/// Runs as a game script, so the runtime constructs it and raises Tick and KeyDown on it. All of
/// its state lives in instance fields that the constructor and the Tick handler read and write.
/// </summary>
public class NotificationNewsWeather : Script
{
    // =========================
    // CONFIG / TUNING
    // =========================

    // Global limits (shared by News + Weather + Civilian + Wanted)
    const int NEWS_MAX_CHARS      = 170;
    /// <summary>
    /// SafeFeedText applies this line cap to news, wanted and civilian text before TruncateWithDots
    /// cuts the characters to FEED_SAFE.
    /// </summary>
    const int NEWS_MAX_LINES      = 6;

    const int WEATHER_MAX_CHARS   = 180;
    /// <summary>
    /// CapWeather applies this line cap to the combined now and next weather body before the
    /// character cap.
    /// </summary>
    const int WEATHER_MAX_LINES   = 7;

    // Cooldown & threshold for Civilian incident bulletins
    const int CIVILIAN_COOLDOWN_MS   = 20000;
    /// <summary>
    /// Number of kills counted in the current window at which the civilian_multiple category is
    /// used instead of civilian_incident.
    /// </summary>
    const int CIVILIAN_MULTI_THRESHOLD = 10;
    /// <summary>
    /// Time between the first counted kill and the report, so kills in those five seconds still add
    /// to the count before single or multiple is decided.
    /// </summary>
    const int CIVILIAN_DELAY_MS  = 5000;

    // Wanted bulletin timing
    const int WANTED_COOLDOWN_MS = 15000;

    // Weather realtime interrupt cooldown
    const int WEATHER_RT_COOLDOWN_MS = 8000;

    // Final safety buffer (jangan terlalu mepet 128)
    const int FEED_SAFE = 96;

    // Weather prefix biasanya: "Current weather: ThunderStorm\n"
    const string WEATHER_WORST_PREFIX = "Current weather: ThunderStorm\n";

    /// <summary>
    /// Case-insensitive match on Language. LoadIni already uppercases Language, so "en" in the INI
    /// also becomes "EN".
    /// </summary>
    private bool IsEN => string.Equals(Language, "EN", StringComparison.OrdinalIgnoreCase);

    // ---------- State ----------
    // Timing
    int MinTime = 45;
    /// <summary>
    /// Both values are in seconds. LoadIni raises MaxTime to MinTime when it is lower, and
    /// ScheduleNext draws from the inclusive range between them.
    /// </summary>
    int MaxTime = 120;

    // Toggles
    bool NoNews = false;
    /// <summary>
    /// Each flag is read from the INI and switches off one bulletin kind. PushOne checks news,
    /// weather and temperature, and the wanted and civilian paths check their own flags.
    /// </summary>
    bool NoWeatherForecast = false;
    bool NoTemperature = false;
    bool NoWantedAlerts = false;
    bool NoCivilianReports = false;

    // ---------- INI state (loaded from scripts/NotificationNewsWeather.ini) ----------
    string TemperatureUnit = "C"; // "C" or "F"
    /// <summary>
    /// LoadIni keeps this at 1 or more. It is the number of entries PickLines takes for a news or
    /// wanted bulletin.
    /// </summary>
    int MaxNewsLines = 2;         // lines of news entries to show in bulletin
    /// <summary>
    /// LoadIni stores this uppercased. It is spliced into the News_, Weather_ and Temperature_ file
    /// names, and LoadAll falls back to the EN files when those are missing.
    /// </summary>
    string Language = "ID";       // "ID" or "EN" (UI + text fallback)

    // News/Weather packs
    bool _lastWasWeather = false;

    // Incident Report state with cooldown and delay
    int _lastCivilianReportMs = 0;
    /// <summary>
    /// Game time at which the current pending civilian report started its delay.
    /// </summary>
    int _pendingCivilianSinceMs = 0;
    /// <summary>
    /// Set by CheckCivilianIncident. OnTick clears it once the report has fired, or at once while
    /// civilian reports are disabled.
    /// </summary>
    bool _civilianPending = false;

    // Kill tracking to disambiguate Single vs Multiple Casualties within a time window
    int _civilianKillWindowStartMs = 0;
    /// <summary>
    /// Holds player kills since the window start. For example, 3 kills at t=0 and 8 more at t=3000
    /// give 11 when the report fires at t=5000, which is a multiple-casualty report.
    /// </summary>
    int _civilianKillCountInWindow = 0;

    // Wanted level state with cooldown and delay
    bool WantedAlerts = true;
    /// <summary>
    /// How long, in milliseconds, a wanted level must stay unchanged before its bulletin is shown.
    /// </summary>
    int WantedDelayMs = 10000;
    /// <summary>
    /// _pendingWanted is the level being watched and _wantedStableSinceMs is when it was first
    /// seen. _lastNotifiedWanted stops the same level from being announced twice in a row, and
    /// _wantedCooldownUntilMs blocks every wanted check until that time.
    /// </summary>
    int _pendingWanted = 0;
    int _wantedStableSinceMs = 0;
    int _lastNotifiedWanted = 0;
    int _wantedCooldownUntilMs = 0;

    // Dead ped tracking to avoid double counting
    HashSet<int> _processedDeadPeds = new HashSet<int>();

    // RNG
    Random rng = new Random();

    // ---------- Data structures ----------
    class NewsCategory
    {
        /// <summary>
        /// Matched case-insensitively against "wanted1" to "wanted5", "civilian_incident" and
        /// "civilian_multiple" by the event bulletins. Every category, those included, also takes
        /// part in the weighted pick for timed news.
        /// </summary>
        public string Id;
        /// <summary>
        /// LoadNews defaults this to 1. WeightedPick skips categories whose weight is zero or
        /// negative.
        /// </summary>
        public int Weight;
        public string Title;
        public string Subtitle;
        /// <summary>
        /// Primary icon. ShowFeed switches to the FBIconDict and FBIconName pair when this
        /// dictionary is not loaded or the name is blank.
        /// </summary>
        public string IconDict;
        public string IconName;
        public string FBIconDict;
        public string FBIconName;
        /// <summary>
        /// Used only by civilian bulletins. When it is empty, the location line is left out.
        /// </summary>
        public string LocationPrefix;
        /// <summary>
        /// LoadNews keeps a category only when this list has at least one item.
        /// </summary>
        public List<NewsItem> Items = new List<NewsItem>();
    }

    class NewsItem
    {
        public string Headline;
        public string Subheadline;
        /// <summary>
        /// Never empty after loading, because LoadNews and PickNewsSafe add "No details." when no
        /// entries are found.
        /// </summary>
        public List<string> Entries = new List<string>();
    }

    class TempRange
    {
        public string Id;
        /// <summary>
        /// Min and Max are inclusive bounds in °C, compared against GetFakeTemperatureC's value
        /// before any conversion to °F.
        /// </summary>
        public int Min;
        public int Max;
        /// <summary>
        /// Texture name inside the "nnw_icons" dictionary. When it is null, ShowTemperatureOnly
        /// uses "weather".
        /// </summary>
        public string Icon;
        public List<string> Lines = new List<string>();
    }

    List<NewsCategory> categories = new List<NewsCategory>();

    // Weather text packs: weatherName -> lines
    Dictionary<string, List<string>> weatherNowText = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Both dictionaries compare keys case-insensitively, so a weather attribute of "clear" still
    /// matches the game's "Clear".
    /// </summary>
    Dictionary<string, List<string>> weatherNextText = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

    // Weights: forecast type + transitions
    Dictionary<string, int> forecastTypeWeights = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps a weather name to its candidate next weathers and their weights, for PickNextWeather.
    /// </summary>
    Dictionary<string, List<(string to, int weight)>> transitions = new Dictionary<string, List<(string, int)>>(StringComparer.OrdinalIgnoreCase);

    // ---------- Scheduler ----------
    int _lastWeatherNotifyMs = 0;


    // Temperature packs (fake temp based on weather) - loaded from Temperature_<LANG>.xml
    List<TempRange> _tempRanges = new List<TempRange>();

    /// <summary>
    /// Game time in milliseconds at which OnTick pushes the next timed bulletin.
    /// </summary>
    int nextAtMs = 0;
    string cachedNextWeather = null;
    string lastSeenWeather = null;


    /// <summary>
    /// Latched to true once "nnw_icons" has loaded. Until then OnTick returns early, so neither
    /// kill detection nor bulletins run.
    /// </summary>
    bool _iconsReady = false;


    public NotificationNewsWeather()
    {
        // Must come before the icon requests, since the category list is only filled here.
        LoadAll(); // merge: load categories + weather text + weights in one go
        // Requests each category's icon dictionary ahead of time, so it is more likely to be
        // loaded by the first post.
        foreach (var cat in categories)
        {
            if (!string.IsNullOrWhiteSpace(cat.IconDict)) EnsureTxdLoaded(cat.IconDict);
        }
        // ScheduleNext's random delay is overwritten on the next line, so the first timed bulletin
        // comes about three seconds after load and later ones use the INI range.
        ScheduleNext();
        nextAtMs = Game.GameTime + 3000;
        // Handlers are attached last, so OnTick never sees a partly loaded state.
        Tick += OnTick;
        KeyDown += OnKeyDown;
    }

    void OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        // No keybinds currently.
    }

    // ---------- Wanted (News) ----------
    void TryWantedBulletin()
    {
        // The order of the checks matters: the toggles, then the cooldown, then the level. For
        // example, level 2 seen at t=0 becomes pending and is shown at t=10000 with a cooldown
        // until t=25000. A change to 3 at t=12000 is not seen until t=25000, and it is then shown
        // at t=35000.
        if (NoWantedAlerts) return;
        if (!WantedAlerts) return;      // optional: kalau toggle wanted kamu sendiri
        if (NoNews) return;

        int now = Game.GameTime;
        // The cooldown check comes before the level is read, so a drop to zero during the cooldown
        // only resets the state once the cooldown ends.
        if (now < _wantedCooldownUntilMs) return;

        int level = Game.Player.Wanted.WantedLevel;

        // Losing the wanted level clears everything, so the same level can be announced again on a
        // later chase.
        if (level <= 0)
        {
            _pendingWanted = 0;
            _wantedStableSinceMs = 0;
            _lastNotifiedWanted = 0;
            return;
        }

        // pending baru
        if (level != _pendingWanted)
        {
            // Any change of level restarts the stability timer, and this tick only records the new
            // level.
            _pendingWanted = level;
            _wantedStableSinceMs = now;
            return;
        }

        // masih pending & cukup lama
        if (now - _wantedStableSinceMs < WantedDelayMs) return;

        // anti spam sama level yang sama
        if (_lastNotifiedWanted == level) return;

        // Reached only after the level has been steady for WantedDelayMs and differs from the last
        // one announced.
        ShowWantedNews(level);

        _lastNotifiedWanted = level;
        _wantedCooldownUntilMs = now + WANTED_COOLDOWN_MS;
    }
    /// <summary>
    /// Level N maps to the category id "wanted" plus N. A level with no such category, or a
    /// category without items, posts nothing.
    /// </summary>
    void ShowWantedNews(int wantedLevel)
    {
        // pilih category wanted{1-5}
        string targetId = "wanted" + wantedLevel;
        var cat = categories.FirstOrDefault(c =>
            string.Equals(c.Id, targetId, StringComparison.OrdinalIgnoreCase));

        if (cat == null || cat.Items == null || cat.Items.Count == 0) return;

        // pilih item acak dari kategori ini
        var item = cat.Items[rng.Next(cat.Items.Count)];

        // ambil maksimal MaxNewsLines line acak-urut
        string body = PickLines(item.Entries, MaxNewsLines);

        // fitting (tanpa location prefix juga boleh; kalau mau, prefix location taruh di depan body)
        string fitted = CapNews(body);

        // When posting is blocked (paused, loading or a results screen), ShowFeed drops the
        // message, but the level and cooldown are still recorded below, so this level is not
        // retried.
        ShowFeed(cat, fitted);
    }
    
    /// <summary>
    /// Clears first, so a missing or wrong-rooted file leaves no ranges, and PushOne then treats
    /// temperature as unavailable.
    /// </summary>
    void LoadTemperature(string xmlPath)
    {
        _tempRanges.Clear();
        if (!File.Exists(xmlPath)) return;

        var doc = XDocument.Load(xmlPath);
        var root = doc.Root;
        // Only a root element named TemperaturePack is accepted. Any other root loads nothing.
        if (root == null || root.Name.LocalName != "TemperaturePack") return;

        foreach (var r in root.Elements("Range"))
        {
            var tr = new TempRange
            {
                Id   = (string)r.Attribute("id") ?? "unknown",
                Min  = (int?)r.Attribute("min") ?? 0,
                Max  = (int?)r.Attribute("max") ?? 0,
                Icon = ((string)r.Attribute("icon"))?.Trim()
            };

            // Line texts are trimmed and blank ones are dropped.
            tr.Lines = r.Elements("Line")
                        .Select(x => (x.Value ?? "").Trim())
                        .Where(x => x.Length > 0)
                        .ToList();

            // Makes sure each range has at least one line, so PickTemperatureLine can always index
            // into Lines.
            if (tr.Lines.Count == 0) tr.Lines.Add("Temperature update.");
            _tempRanges.Add(tr);
        }
    }


    // ---------- Civilian incident (News) ----------
    void TriggerCivilianNews(bool multiple)
    {
        // Picks the category by the multiple flag that OnTick computes from the kill count in the
        // window.
        string targetId = multiple ? "civilian_multiple" : "civilian_incident";

        var cat = categories.FirstOrDefault(c =>
            string.Equals(c.Id, targetId, StringComparison.OrdinalIgnoreCase));

        // Nothing is posted when the category is missing or has no items.
        if (cat == null || cat.Items == null || cat.Items.Count == 0) return;

        // Pick random headline/narative
        var item = cat.Items[rng.Next(cat.Items.Count)];

        // Get location/area label
        string areaLabel = GetAreaLabel(Game.Player.Character.Position);
        // Stays empty unless both the area label and the category prefix are non-blank. Otherwise
        // it is the prefix, a colon, the label and a newline.
        string locationLine = "";
        if (!string.IsNullOrWhiteSpace(areaLabel) && !string.IsNullOrWhiteSpace(cat.LocationPrefix))
        {
            locationLine = cat.LocationPrefix + ": " + areaLabel + "\n";
        }

        // Join all item entries with newline
        string entryText = string.Join("\n", item.Entries);

        // Fit entirely into the Lifeinvader message text
        string fitted = CapCivilian(locationLine, entryText);

        // All of the item's entries are joined, not a random subset, before CapCivilian trims
        // them.
        ShowFeed(cat, fitted);
    }

    /// <summary>
    /// Returns null or whitespace unchanged. The result is at most maxChars long. For example,
    /// "hello world again" with maxChars 10 is cut to 7 characters, "hello w", plus "...". When the
    /// cut ends on a space, that space becomes a period first.
    /// </summary>
    string TruncateWithDots(string text, int maxChars)
    {
        if (string.IsNullOrWhiteSpace(text)) return text;
        text = text.Trim();

        if (text.Length <= maxChars) return text;
        // Too small a budget to keep any text, so only the dots are returned.
        if (maxChars <= 3) return "...";

        int cut = maxChars - 3;
        string s = text.Substring(0, cut);

        // "abcdef ghij" cut to 7 characters gives "abcdef ", which becomes "abcdef." and then
        // "abcdef....".
        if (s.Length > 0 && char.IsWhiteSpace(s[s.Length - 1]))
        {
            s = s.Substring(0, s.Length - 1) + ".";
        }
        return s + "...";
    }

    // Getter for Area Label
    string GetAreaLabel(Vector3 pos)
    {
        // Both output arguments are required by the native call, but only the street hash is used.
        OutputArgument streetHashOut = new OutputArgument();
        OutputArgument crossingHashOut = new OutputArgument();

        Function.Call(Hash.GET_STREET_NAME_AT_COORD,
            pos.X, pos.Y, pos.Z,
            streetHashOut,
            crossingHashOut);

        // A hash of zero means no street was found, so no name lookup is made.
        int streetHash = streetHashOut.GetResult<int>();

        string streetLabel = "";
        if (streetHash != 0)
        {
            streetLabel = Function.Call<string>(Hash.GET_STREET_NAME_FROM_HASH_KEY, streetHash);
        }

        // The native returns a zone key, and the key is turned into readable text through the
        // game's localized strings.
        string zoneKey = Function.Call<string>(Hash.GET_NAME_OF_ZONE, pos.X, pos.Y, pos.Z);

        string zoneLabel = string.IsNullOrWhiteSpace(zoneKey)
            ? ""
            : Game.GetLocalizedString(zoneKey);

        // Prefers "street, zone", then the zone alone, then the street alone, and finally an empty
        // string, which TriggerCivilianNews treats as no location.
        if (!string.IsNullOrWhiteSpace(streetLabel) && !string.IsNullOrWhiteSpace(zoneLabel))
            return streetLabel + ", " + zoneLabel;

        if (!string.IsNullOrWhiteSpace(zoneLabel))
            return zoneLabel;

        if (!string.IsNullOrWhiteSpace(streetLabel))
            return streetLabel;

        return "";
    }

    // The main detection logic called in OnTick
    void CheckCivilianIncident()
    {
        // Scans peds within 35 metres each tick and counts new deaths caused by the player, either
        // directly or by a vehicle the player drives. Only counted deaths go into
        // _processedDeadPeds, so a dead ped killed by someone else is checked again on every tick
        // while it stays nearby.
        if (NoCivilianReports) return;

        int now = Game.GameTime;
        var player = Game.Player.Character;

        int newKills = 0;

        // Handles of peds that no longer exist are dropped, as the game hands them out again.
        _processedDeadPeds.RemoveWhere(h => !Function.Call<bool>(Hash.DOES_ENTITY_EXIST, h));

        // World.GetNearbyPeds takes the player, so the radius is measured around the player.
        foreach (var ped in World.GetNearbyPeds(player, 35.0f))
        {
            if (ped == null || !ped.Exists()) continue;
            if (!ped.IsHuman) continue;
            if (ped == player) continue;

            // A dead ped is counted only once while its handle stays in the set.
            if (ped.IsDead && !_processedDeadPeds.Contains(ped.Handle))
            {
                // The source of death comes back as a general entity, so the code compares it with
                // the player and otherwise tries it as a vehicle.
                Entity lastDamager = Function.Call<Entity>(Hash.GET_PED_SOURCE_OF_DEATH, ped);

                bool isPlayerKill = false;
                if (lastDamager == player)
                {
                    isPlayerKill = true;
                }
                else
                {
                    var vehicle = lastDamager as Vehicle;
                    if (vehicle != null && vehicle.Exists() && vehicle.Driver == player)
                    {
                        isPlayerKill = true;
                    }
                }

                if (isPlayerKill)
                {
                    // Recorded before counting, so later ticks skip this ped.
                    _processedDeadPeds.Add(ped.Handle);
                    newKills++;
                }
            }
        }

        if (newKills > 0)
        {
            // Starts a new window when there is none yet, or when more than CIVILIAN_COOLDOWN_MS
            // has passed since the window began. Older kills are then dropped from the count.
            if (_civilianKillWindowStartMs == 0 || (now - _civilianKillWindowStartMs > CIVILIAN_COOLDOWN_MS))
            {
                _civilianKillWindowStartMs = now;
                _civilianKillCountInWindow = 0;
            }

            _civilianKillCountInWindow += newKills;

            // Kills still add to the window during the report cooldown, but a new report is only
            // armed when none is pending and the cooldown since the last report has passed.
            if (!_civilianPending && (now - _lastCivilianReportMs >= CIVILIAN_COOLDOWN_MS))
            {
                _civilianPending = true;
                _pendingCivilianSinceMs = now;
            }
        }
    }

    /// <summary>
    /// Runs every frame, and the order of the steps matters: icons, then kill scan, then civilian
    /// report, then wanted check, then timed bulletin.
    /// </summary>
    void OnTick(object sender, EventArgs e)
    {
        // Requests the dictionary until it is loaded. After that, EnsureTxdLoaded does nothing.
        EnsureTxdLoaded("nnw_icons");
        if (!_iconsReady)
        {
            // Checked each tick only until it first succeeds.
            _iconsReady = Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, "nnw_icons");
            if (!_iconsReady) return; // Wait for texture loading before showing so PostScaleform binds correctly
        }

        // Monitor for civilian kills / death reports
        CheckCivilianIncident();

        // Disabling civilian reports also drops any report that was already pending.
        if (NoCivilianReports)
        {
            _civilianPending = false;
        }
        else if (_civilianPending)
        {
            int now = Game.GameTime;
            // The report waits CIVILIAN_DELAY_MS from the moment it was armed, not from the latest
            // kill.
            if (now - _pendingCivilianSinceMs >= CIVILIAN_DELAY_MS)
            {
                // Uses the window count at the moment the report fires, which may include kills
                // made during the delay.
                bool multiple = (_civilianKillCountInWindow >= CIVILIAN_MULTI_THRESHOLD);

                TriggerCivilianNews(multiple);
                _lastCivilianReportMs = now;
                _civilianPending = false;
                _pendingCivilianSinceMs = 0;
            }
        }

        // Runs every tick after icons are ready. The wanted check uses its own timing, separate
        // from the timed bulletins.
        TryWantedBulletin();

        // Rescheduling happens after each push even when the push posted nothing, so a skipped
        // bulletin is not retried early.
        if (Game.GameTime >= nextAtMs)
        {
            PushOne();
            ScheduleNext();
        }
    }

    /// <summary>
    /// Only requests the dictionary and does not wait for it. Callers check
    /// HAS_STREAMED_TEXTURE_DICT_LOADED themselves and use fallback icons while loading is still
    /// underway.
    /// </summary>
    void EnsureTxdLoaded(string txd)
    {
        if (string.IsNullOrWhiteSpace(txd)) return;
        if (!Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, txd))
        {
            Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, txd, true);
        }
    }


    /// <summary>
    /// Weather counts as available whenever it is enabled, even without text packs, since its
    /// prefix alone is still a message. News needs categories, and temperature needs ranges.
    /// </summary>
    void PushOne()
    {
        bool hasNews = !NoNews && categories.Count > 0;
        bool hasWx = !NoWeatherForecast;
        bool hasTemp = !NoTemperature && _tempRanges.Count > 0;

        if (!hasNews && !hasWx && !hasTemp) return;

        // One draw decides every split. For example, with all three kinds enabled, r = 0.72 falls
        // in the 0.50 to 0.80 band and shows weather.
        double r = rng.NextDouble();

        // Pick one based on what's enabled
        if (hasNews && hasWx && hasTemp)
        {
            // 50% news, 30% weather, 20% temp (adjustable)
            if (r < 0.50) ShowNewsOnly();
            else if (r < 0.80) ShowWeatherOnly();
            else ShowTemperatureOnly();
            return;
        }

        // With only news and weather enabled, the split is 65 % to 35 %. With only weather and
        // temperature, it is 60 % to 40 %. With only news and temperature, it is 70 % to 30 %.
        if (hasNews && hasWx) { if (r < 0.65) ShowNewsOnly(); else ShowWeatherOnly(); return; }
        if (hasWx && hasTemp) { if (r < 0.60) ShowWeatherOnly(); else ShowTemperatureOnly(); return; }
        if (hasNews && hasTemp) { if (r < 0.70) ShowNewsOnly(); else ShowTemperatureOnly(); return; }

        // Only one kind is enabled, so it is shown without a draw.
        if (hasNews) ShowNewsOnly();
        else if (hasWx) ShowWeatherOnly();
        else ShowTemperatureOnly();
    }

    // -------------------------
    // Length capping (punctuation-aware)
    // -------------------------
    string CapWeather(string prefix, string nowLine, string nextLine)
    {
        // The budget comes from the fixed worst-case prefix, not the actual one. That prefix is 30
        // characters, so bodyMax is 96 - 30 = 66.
        int prefixLen = WEATHER_WORST_PREFIX.Length; // ini kunci biar konsisten "worst"
        int bodyMax = FEED_SAFE - prefixLen;
        // Lower bound that keeps a minimum body if the fixed prefix ever grows past FEED_SAFE -
        // 10.
        if (bodyMax < 10) bodyMax = 10; // jaga-jaga kalau prefix panjang

        // A blank line separates the current and next weather text. When nextLine is blank, only
        // the current text is used.
        string body = nowLine ?? "";
        if (!string.IsNullOrWhiteSpace(nextLine))
            body = body + "\n\n" + nextLine;

        // The limit of 9999 characters leaves this call with only line capping to do.
        // TruncateWithDots then applies the real character budget.
        body = SafeFeedText(body, 9999, WEATHER_MAX_LINES);
        body = TruncateWithDots(body, bodyMax);

        // The prefix is added after truncation, so it is never cut.
        return prefix + body;
    }

    /// <summary>
    /// Limits to NEWS_MAX_LINES lines first, then cuts to FEED_SAFE characters with dots.
    /// </summary>
    string CapNews(string text)
    {
        text = SafeFeedText(text, 9999, NEWS_MAX_LINES);
        return TruncateWithDots(text, FEED_SAFE);
    }

    /// <summary>
    /// Gives the location line priority while it fits. For example, a 30-character location line
    /// leaves 66 characters for the entries.
    /// </summary>
    string CapCivilian(string locationLine, string entryText)
    {
        entryText = SafeFeedText(entryText, 9999, NEWS_MAX_LINES);

        // A location line longer than 55 characters is dropped entirely rather than cut.
        if (!string.IsNullOrEmpty(locationLine) && locationLine.Length > 55)
            locationLine = "";

        int textMax = FEED_SAFE - (locationLine?.Length ?? 0);

        if (textMax < 15)
        {
            locationLine = "";
            textMax = FEED_SAFE;
        }

        // Only the entry text is truncated. The location line is kept whole.
        entryText = TruncateWithDots(entryText, textMax);

        return locationLine + entryText;
    }

    /// <summary>
    /// PickNewsSafe always returns usable entries, using a placeholder when needed, so this path
    /// does not need null checks.
    /// </summary>
    void ShowNewsOnly()
    {
        var (cat, item) = PickNewsSafe();

        // Takes up to MaxNewsLines random entries, and CapNews then fits them to the feed.
        string body = PickLines(item.Entries, MaxNewsLines);

        string msg = CapNews(body);
        ShowFeed(cat, msg);

        _lastWasWeather = false;
    }
    // ---------------------------
    // DEBUG + TEMP SHOW
    // ---------------------------

    void DebugTicker(string text)
    {
        UI.Notification.PostTicker("NNW: " + text, true, true);
    }

    /// <summary>
    /// Returns without posting while the game is paused, loading or showing a results screen, and
    /// the bulletin is not queued.
    /// </summary>
    void ShowFeedWeather(string title, string subtitle, string msg)
    {
        if (Game.IsPaused) return;
        if (Function.Call<bool>(Hash.IS_LOADING_SCREEN_ACTIVE)) return;
        if (Function.Call<bool>(Hash.IS_RESULTS_SCREEN_ACTIVE)) return;

        // "weather" is the texture name inside the "nnw_icons" dictionary.
        string icon = "nnw_icons";
        string name = "weather";

        // pastiin TXD sudah minta load (kita wajib ensure juga)
        EnsureTxdLoaded(icon);

        // kalau texture belum loaded, fallback ke native icon Lifeinvader
        bool loaded = Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, icon);
        // When the dictionary is not loaded yet, the built-in contact picture is used for both
        // dictionary and texture name.
        if (!loaded)
        {
            icon = "CHAR_LIFEINVADER";
            name = "CHAR_LIFEINVADER";
        }

        // Feed post sequence: begin with a plain string, add the message, post it as message text
        // with icon, title and subtitle, then end as a ticker.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, msg);

        Function.Call(
            Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
            icon, name,
            false, // flash?
            4,     // msgtype
            title,
            subtitle
        );

        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, false, false);
    }

    void ShowWeatherOnly()
    {
        string now = World.Weather.ToString();
        // A cached next weather is used if one exists. Otherwise a next weather is drawn from the
        // transition table, and it is the current weather when it has no transition of positive weight.
        string next = cachedNextWeather ?? PickNextWeather(now);

        // Returns "" when the pack has no text for this weather. If both texts are empty, the
        // message is just the prefix.
        string nowLine = PickWeatherText(weatherNowText, now);
        string nextLine = PickWeatherText(weatherNextText, next);

        // Languages other than EN and RU fall through to the Indonesian label.
        string currentLabel = Language == "EN" ? "Current weather" : (Language == "RU" ? "Текущая погода" : "Cuaca Sekarang");

        // The weather name is the game's enum name as text, not a localized label.
        string prefix = currentLabel + ": " + now + "\n";

        string msg = CapWeather(prefix, nowLine, nextLine);

        // show weather notification
        ShowFeedWeather("Weather Update", "Lifeinvader", msg);
        // The title and subtitle here are fixed English strings, whatever the language.
        _lastWasWeather = true;
    }
    
    /// <summary>
    /// Returns without posting while the game is paused, loading or showing a results screen.
    /// Callers still count the bulletin as shown.
    /// </summary>
    void ShowFeed(NewsCategory cat, string msg)
    {
        if (Game.IsPaused) return;
        if (Function.Call<bool>(Hash.IS_LOADING_SCREEN_ACTIVE)) return;
        if (Function.Call<bool>(Hash.IS_RESULTS_SCREEN_ACTIVE)) return;

        // 1) Default: category-based icon
        string icon = cat.IconDict;
        // Tries the category's own icon first, requesting its dictionary if needed.
        string name = cat.IconName;

        // Ensure first try
        if (!string.IsNullOrEmpty(icon))
            EnsureTxdLoaded(icon);

        // Fallback if TXD/name invalid
        if (string.IsNullOrEmpty(icon) ||
            !Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, icon) ||
            string.IsNullOrWhiteSpace(name))
        {
            // The fallback pair defaults to the built-in contact picture in LoadNews. The
            // placeholder category from PickNewsSafe leaves the pair null.
            icon = cat.FBIconDict;
            name = cat.FBIconName;
        }

        // 3) Notification post
        Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        // The message is passed as a player-name substring, the component type used for free text.
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, msg);

        Function.Call(
            Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
            icon, name,
            false,                 // flashIcon
            4,                     // msgType
            cat.Title,             // headline
            cat.Subtitle           // subheadline
        );

        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, false, false);
    }

    // -------------------------
    // Safe output helpers
    // -------------------------
    string SafeFeedText(string text, int maxChars, int maxLines)
    {
        // Trims, keeps at most maxLines lines, then cuts at the last whitespace within maxChars -
        // 3 and adds "...". For example, "the quick brown fox jumps" with maxChars 20 is cut at
        // index 15, giving "the quick brown...".
        if (string.IsNullOrWhiteSpace(text)) return text;

        text = text.Trim();
        

        // 2) batasi line count
        var lines = text.Replace("\r", "").Split('\n');
        // Lines past the limit are dropped whole, and the trimmed rest is rejoined with "\n".
        if (lines.Length > maxLines)
            text = string.Join("\n", lines.Take(maxLines)).Trim();

        // 3) batasi chars (rapi, aman ditambah "...")
        if (text.Length <= maxChars) return text;

        // Start of the backward search for whitespace, kept inside both the budget and the string.
        int cut = Math.Min(maxChars - 3, text.Length - 1);
        while (cut > 0 && !char.IsWhiteSpace(text[cut])) cut--;
        // No whitespace was found, so the cut falls in the middle of a word at maxChars - 3.
        if (cut <= 0) cut = maxChars - 3;

        return text.Substring(0, cut).TrimEnd() + "...";
    }

    // ---------- Scheduling ----------
    void ScheduleNext()
    {
        // With the defaults, Next(45, 121) draws a whole number of seconds from 45 to 120
        // inclusive. The Max calls keep min at least 1 and max at least min.
        int min = Math.Max(1, MinTime);
        int max = Math.Max(min, MaxTime);

        int s = rng.Next(min, max + 1);
        // Delays are measured on game time, so paused time does not count toward them.
        nextAtMs = Game.GameTime + (s * 1000);
    }

    // ---------- News picking ----------
    (NewsCategory cat, NewsItem item) PickNewsSafe()
    {
        // With no categories, a placeholder bulletin is returned, so callers always get a category
        // and an item.
        if (categories.Count == 0)
        {
            var dummyCat = new NewsCategory
            {
                Title = "Breaking News",
                Subtitle = "Lifeinvader",
                IconDict = "CHAR_LIFEINVADER",
                IconName = "CHAR_LIFEINVADER",
                Weight = 1
            };
            var dummyItem = new NewsItem { Entries = new List<string> { "No details." } };
            return (dummyCat, dummyItem);
        }

        // Categories with a weight of zero or less cannot be drawn.
        var cat = WeightedPick(
            categories.Select(c => (c, c.Weight))
        );

        // WeightedPick returns null when every weight is zero or less, and then the first category
        // with items is used instead.
        if (cat == null || cat.Items == null || cat.Items.Count == 0)
        {
            // fallback ke kategori pertama yang punya items, kalau ada
            var any = categories.FirstOrDefault(c => c.Items != null && c.Items.Count > 0);
            // Same placeholder as above, for when no category has any items.
            if (any == null)
            {
                var dummyCat = new NewsCategory
                {
                    Title = "Breaking News",
                    Subtitle = "Lifeinvader",
                    IconDict = "CHAR_LIFEINVADER",
                    IconName = "CHAR_LIFEINVADER",
                    Weight = 1
                };
                var dummyItem = new NewsItem { Entries = new List<string> { "No details." } };
                return (dummyCat, dummyItem);
            }
            cat = any;
        }

        // Any item of the chosen category is equally likely.
        var item = cat.Items[rng.Next(cat.Items.Count)];

        // Repairs the stored item in place, so later picks of it already have an entry.
        if (item.Entries == null || item.Entries.Count == 0)
            item.Entries = new List<string> { "No details." };

        return (cat, item);
    }

    // ---------- Pick lines ----------
    string PickLines(List<string> entries, int maxLines)
    {
        // Orders the entries by random keys and takes the first lines. For example, 5 entries with
        // a limit of 2 give two different entries in random order.
        if (entries == null || entries.Count == 0) return "No details.";
        int lines = Math.Max(1, maxLines);

        // pakai shuffle supaya setiap notif bisa beda urutan line
        return string.Join("\n", entries.OrderBy(_ => rng.Next()).Take(lines));
    }

    string PickWeatherText(Dictionary<string, List<string>> dict, string weatherName)
    {
        // Returns one random line for the weather, or "" when the pack has none.
        if (dict.TryGetValue(weatherName, out var lines) && lines.Count > 0)
            return lines[rng.Next(lines.Count)];

        return "";
    }

    string PickNextWeather(string from)
    {
        // Without transitions for the current weather, the forecast repeats it. WeightedPick
        // returning null, when all weights are zero or less, also falls back to it.
        if (transitions.TryGetValue(from, out var list) && list.Count > 0)
        {
            var next = WeightedPick(list.Select(x => (x.to, x.weight)));
            return next ?? from;
        }
        return from;
    }

    T WeightedPick<T>(IEnumerable<(T item, int weight)> items)
    {
        // Weights of zero or less are dropped. For example, A=3, B=0, C=2 gives a total of 5 and r
        // from 1 to 5. A r of 1 to 3 gives A, and 4 to 5 gives C.
        var safe = items.Where(x => x.weight > 0).ToList();
        if (safe.Count == 0) return default(T);

        int total = 0;
        for (int i = 0; i < safe.Count; i++) total += safe[i].weight;

        int r = rng.Next(1, total + 1);
        int accum = 0;

        for (int i = 0; i < safe.Count; i++)
        {
            accum += safe[i].weight;
            if (r <= accum) return safe[i].item;
        }

        return safe[safe.Count - 1].item;
    }

    // ---------- Loading ----------
    void LoadAll()
    {
        // Paths are relative to the process working directory. The data folder is created so the
        // INI and packs have a place to go.
        string root = "scripts";
        string dataDir = Path.Combine(root, "NNW_Data");
        string iniPath = Path.Combine(root, "NotificationNewsWeather.ini");
        Directory.CreateDirectory(dataDir);

        // 1) Load INI FIRST so Language is already set from ini
        LoadIni(iniPath);

        // 2) Build language-aware filenames (EN/ID)
        string newsPath    = Path.Combine(dataDir, "News_" + Language + ".xml");
        // Weights use one file for all languages, unlike news, weather and temperature.
        string weatherPath = Path.Combine(dataDir, "Weather_" + Language + ".xml");
        string weightsPath = Path.Combine(dataDir, "NNW_Weights.xml");

        // Temperature pack is language-aware too (fallback EN)
        string tempPath    = Path.Combine(dataDir, "Temperature_" + Language + ".xml");
        // Temperature checks for its localized file before loading and falls back to
        // Temperature_EN.xml.
        if (!File.Exists(tempPath)) tempPath = Path.Combine(dataDir, "Temperature_EN.xml");

        // 3) Load temperature pack (optional)
        LoadTemperature(tempPath);

        // 4) Fallback for EN/ID filenames
        if (!File.Exists(newsPath))    newsPath    = Path.Combine(dataDir, "News_EN.xml");
        // News and weather also fall back to EN. If that file is missing too, their loaders leave
        // the collections empty.
        if (!File.Exists(weatherPath)) weatherPath = Path.Combine(dataDir, "Weather_EN.xml");
        

        // Each loader clears its own collections first, so a missing file yields empty data rather
        // than stale entries.
        LoadNews(newsPath);
        LoadWeatherText(weatherPath);
        LoadWeights(weightsPath);
    }


    /// <summary>
    /// Builds a temperature in °C from the current weather, the hour, the player's zone and a
    /// random offset. For example, Clear gives 27, 22:00 takes off 4 for 23, a zone in the second
    /// list adds 5 for 28, and the random step makes it 26 to 30.
    /// </summary>
    int GetFakeTemperatureC()
    {
        // Simple "climate model" based on current weather id, localized to zone.
        string w = World.Weather.ToString().ToUpperInvariant();

        // Weathers not in the switch keep this 21 °C base.
        int baseTempC = 21;

        switch (w)
        {
            case "EXTRASUNNY": baseTempC = 30; break;
            case "CLEAR":      baseTempC = 27; break;
            case "CLOUDS":     baseTempC = 23; break;
            case "SMOG":       baseTempC = 26; break;
            case "FOGGY":      baseTempC = 18; break;
            case "OVERCAST":   baseTempC = 20; break;
            case "RAINING":    baseTempC = 19; break;
            case "THUNDERSTORM": baseTempC = 18; break;
            case "CLEARING":   baseTempC = 22; break;
            case "NEUTRAL":    baseTempC = 21; break;

            case "SNOWING":    baseTempC = -2; break;
            case "BLIZZARD":   baseTempC = -10; break;
            case "SNOWLIGHT":  baseTempC = -4; break;
            case "CHRISTMAS":  baseTempC = -5; break;

            case "HALLOWEEN":      baseTempC = 17; break;
            case "RAIN_HALLOWEEN": baseTempC = 16; break;
            case "SNOW_HALLOWEEN": baseTempC = -3; break;

            default: baseTempC = 21; break;
        }

        // Time-of-day modifier (town time)
        int hour = Function.Call<int>(Hash.GET_CLOCK_HOURS);
        // Night covers 20:00 to 05:59, so hours 20 to 23 and 0 to 5 take off 4 degrees.
        bool isNight = (hour >= 20 || hour <= 5);
        if (isNight) baseTempC -= 4;

        // Zone/location modifier (general, fictional)
        Vector3 ppos = Game.Player.Character.Position;
        // Compared with raw zone keys, so a null result becomes "" and matches no group.
        string zone = Function.Call<string>(Hash.GET_NAME_OF_ZONE, ppos.X, ppos.Y, ppos.Z) ?? "";

        // North / coast - slightly warmer
        if (zone == "DELBE" || zone == "VESP" || zone == "VESPU" || zone == "CHU") baseTempC += 2;
        // South / Desert - hotter
        if (zone == "SANDY" || zone == "GRAPES" || zone == "ZANCUDO") baseTempC += 5;
        // High-altitude - cooler
        if (zone == "MTCHIL" || zone == "MTGORDO" || zone == "PALHIGH") baseTempC -= 6;
        // City core - warmer (Los Santos downtown vibe)
        if (zone == "DOWNT" || zone == "ALTA" || zone == "PBOX" || zone == "TEXTI") baseTempC += 1;

        // Small randomness
        baseTempC += rng.Next(-2, 3);

        // Clamp
        if (baseTempC < -50) baseTempC = -50;
        // The clamp keeps the value in -50 to 60 °C, a range wider than the modifiers can reach
        // from the listed bases.
        if (baseTempC > 60) baseTempC = 60;

        return baseTempC;
    }

    (TempRange tr, string line) PickTemperatureLine(int tempC)
    {
        // Returns no range and no line when there are no ranges, and the caller then shows only
        // the number.
        if (_tempRanges.Count == 0) return (null, "");

        // Prefer exact range match
        var exact = _tempRanges.FirstOrDefault(r => tempC >= r.Min && tempC <= r.Max);
        // When no range contains the value, the nearest midpoint wins. Midpoints use integer
        // division, so a range of 10 to 15 has a midpoint of 12.
        if (exact == null)
        {
            // Fallback: closest range by midpoint distance (robust against mis-typed content)
            exact = _tempRanges
                .OrderBy(r => Math.Abs(((r.Min + r.Max) / 2) - tempC))
                .FirstOrDefault();
        }
        // Kept as a guard, though the list is known to be non-empty at this point.
        if (exact == null) return (null, "");

        // Lines are never empty, since LoadTemperature adds a default line.
        string line = exact.Lines[rng.Next(exact.Lines.Count)];
        return (exact, line);
    }

    void ShowTemperatureOnly()
    {
        if (Game.IsPaused) return;
        int tempC = GetFakeTemperatureC();
        int shownTemp = tempC;
        string sym = "°C";
        if (TemperatureUnit == "F")
        {
            // Converts to °F and rounds to the nearest degree. For example, 26 °C gives 78.8,
            // shown as 79 °F.
            shownTemp = (int)Math.Round((tempC * 9.0 / 5.0) + 32.0);
            sym = "°F";
        }

        // The label stays in English whatever the language, and range matching still uses the °C
        // value.
        string msg = string.Format("Temperature: {0}{1}", shownTemp, sym);
        var pick = PickTemperatureLine(tempC);
        // The flavour line goes below the reading when one was found.
        if (!string.IsNullOrWhiteSpace(pick.line)) msg = msg + "\n" + pick.line;

        // safety cap
        msg = TruncateWithDots(msg, FEED_SAFE);

        string icon = "nnw_icons";
        // The matched range's icon is used when set, otherwise "weather", both inside "nnw_icons".
        string name = pick.tr?.Icon ?? "weather";

        // Ensure texture is requested+loaded in committed mode (tick is already committed)
        EnsureTxdLoaded(icon);

        bool loaded = Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, icon);
        // Falls back to the built-in contact picture when the dictionary is not loaded or no icon
        // name is left.
        if (!loaded || string.IsNullOrWhiteSpace(name))
        {
            icon = "CHAR_LIFEINVADER";
            name = "CHAR_LIFEINVADER";
        }

        Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, msg);

        Function.Call(
            Hash.END_TEXT_COMMAND_THEFEED_POST_MESSAGETEXT,
            icon,
            name,
            false,
            4,
            "Temperature Update",
            "Lifeinvader"
        );

        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, false, false);
    }

    /// <summary>
    /// Reads every setting with defaults, normalizes it, writes it back and saves, so the INI ends
    /// up holding every key with its value in use.
    /// </summary>
    void LoadIni(string iniPath)
    {
        var ini = ScriptSettings.Load(iniPath);
        MinTime = ini.GetValue<int>("General", "MinTime", 45);
        MaxTime = ini.GetValue<int>("General", "MaxTime", 120);
        // Kept in step with ScheduleNext, which clamps the same way.
        if (MaxTime < MinTime) MaxTime = MinTime;

        // Null or blank falls back to "ID". The value is trimmed and uppercased because it becomes
        // part of the data file names.
        Language = (ini.GetValue<string>("General", "Language", "ID") ?? "ID").Trim().ToUpperInvariant();

        NoNews            = ini.GetValue<bool>("General", "NoNews", false);
        NoWeatherForecast = ini.GetValue<bool>("General", "NoWeatherForecast", false);
        NoTemperature     = ini.GetValue<bool>("General", "NoTemperature", false);
        NoWantedAlerts    = ini.GetValue<bool>("General", "NoWantedAlerts", false);
        NoCivilianReports = ini.GetValue<bool>("General", "NoCivilianReports", false);

        TemperatureUnit = (ini.GetValue<string>("General", "TemperatureUnit", "C") ?? "C").Trim().ToUpperInvariant();
        // Any unit other than C or F is reset to C.
        if (TemperatureUnit != "C" && TemperatureUnit != "F") TemperatureUnit = "C";

        // Values below 1 are raised to 1.
        MaxNewsLines = Math.Max(1, ini.GetValue<int>("General", "MaxNewsLines", 2));

        // The normalized values are written back, not the raw ones read above.
        ini.SetValue<int>("General", "MinTime", MinTime);
        ini.SetValue<int>("General", "MaxTime", MaxTime);
        ini.SetValue<string>("General", "Language", Language);

        ini.SetValue<bool>("General", "NoNews", NoNews);
        ini.SetValue<bool>("General", "NoWeatherForecast", NoWeatherForecast);
        ini.SetValue<bool>("General", "NoTemperature", NoTemperature);
        ini.SetValue<bool>("General", "NoWantedAlerts", NoWantedAlerts);
        ini.SetValue<bool>("General", "NoCivilianReports", NoCivilianReports);

        ini.SetValue<string>("General", "TemperatureUnit", TemperatureUnit);
        ini.SetValue<int>("General", "MaxNewsLines", MaxNewsLines);

        ini.Save();
    }

    // ---------- News loader ----------
    void LoadNews(string xmlPath)
    {
        // Clears first, so a missing file or a root not named NewsPack leaves no categories and
        // switches timed news off in PushOne.
        categories.Clear();
        if (!File.Exists(xmlPath)) return;

        var doc = XDocument.Load(xmlPath);
        var root = doc.Root;
        if (root == null || root.Name.LocalName != "NewsPack") return;

        foreach (var c in root.Elements("Category"))
        {
            // Missing attributes get defaults: weight 1, a generic title and subtitle, the
            // built-in fallback icon and no location prefix. The primary icon stays null.
            var cat = new NewsCategory
            {
                Id       = (string)c.Attribute("id") ?? "unknown",
                Weight   = (int?)c.Attribute("weight") ?? 1,
                Title    = (string)c.Attribute("title") ?? "Breaking News",
                Subtitle = (string)c.Attribute("subtitle") ?? "Lifeinvader",
                IconDict = ((string)c.Attribute("iconDict"))?.Trim(),
                IconName = ((string)c.Attribute("iconName"))?.Trim(),
                FBIconDict = ((string)c.Attribute("FBiconDict"))?.Trim()   ?? "CHAR_LIFEINVADER",
                FBIconName = ((string)c.Attribute("FBiconName"))?.Trim()  ?? "CHAR_LIFEINVADER",
                LocationPrefix = ((string)c.Attribute("locationPrefix"))?.Trim() ?? ""
            };

            foreach (var itemEl in c.Elements("Item"))
            {
                var item = new NewsItem
                {
                    Headline    = (string)itemEl.Attribute("headline") ?? "",
                    Subheadline = (string)itemEl.Attribute("subheadline") ?? "",
                    Entries     = itemEl.Elements("Entry")
                                       .Select(x => (x.Value ?? "").Trim())
                                       .Where(x => x.Length > 0)
                                       .ToList()
                };
                

                // Ensures every item has at least one entry for the pickers.
                if (item.Entries.Count == 0) item.Entries.Add("No details.");
                cat.Items.Add(item);
            }

            // Categories without any Item elements are dropped, including wanted and civilian
            // ones, and their bulletins then post nothing.
            if (cat.Items.Count > 0)
                categories.Add(cat);
        }
    }

    // ---------- Weather text loader ----------
    void LoadWeatherText(string xmlPath)
    {
        // Both maps are cleared before the file check, so a missing pack leaves weather bulletins
        // with the prefix only.
        weatherNowText.Clear();
        weatherNextText.Clear();

        if (!File.Exists(xmlPath)) return;

        var doc = XDocument.Load(xmlPath);
        var root = doc.Root;
        if (root == null || root.Name.LocalName != "WeatherText") return;

        // A missing Now or Next section just leaves that map empty.
        ReadWeatherSection(root.Element("Now"), weatherNowText);
        ReadWeatherSection(root.Element("Next"), weatherNextText);
    }


    void ReadWeatherSection(XElement section, Dictionary<string, List<string>> target)
    {
        // Groups Line elements by their weather attribute. Several lines for one weather add up
        // into one list.
        if (section == null) return;

        foreach (var lineEl in section.Elements("Line"))
        {
            string weatherName = (string)lineEl.Attribute("weather") ?? "";
            string text = (lineEl.Value ?? "").Trim();

            // Lines without a weather name or text are skipped.
            if (weatherName.Length == 0 || text.Length == 0) continue;

            // The target map ignores case, so "Clear" and "CLEAR" fill the same list.
            if (!target.TryGetValue(weatherName, out var list))
            {
                list = new List<string>();
                target[weatherName] = list;
            }
            list.Add(text);
        }
    }

    // ---------- Weights loader ----------
    void LoadWeights(string xmlPath)
    {
        // Both collections are cleared first, so a missing file leaves no transitions, and
        // forecasts then repeat the current weather.
        forecastTypeWeights.Clear();
        transitions.Clear();

        if (!File.Exists(xmlPath))
        {
            return;
        }

        var doc = XDocument.Load(xmlPath);
        var root = doc.Root;
        if (root == null || root.Name.LocalName != "Weights") return;

        // ForecastType weights
        var ftRoot = root.Element("ForecastType");
        foreach (var t in (ftRoot?.Elements("Type") ?? Enumerable.Empty<XElement>()))
        {
            string id = (string)t.Attribute("id") ?? "now";
            int w = (int?)t.Attribute("weight") ?? 1;
            // A repeated id overwrites the earlier one, so the last weight wins.
            forecastTypeWeights[id] = w;
        }

        // If user provides empty/malformed file, we keep fallback (now=70)
        if (forecastTypeWeights.Count == 0)
        {
            // Default used when the file has no Type entries.
            forecastTypeWeights["now"] = 70;
        }

        // Transitions: supports multiple <Transitions from="..."> groups
        foreach (var tr in root.Elements("Transitions"))
        {
            // Transition groups without a from attribute are skipped.
            string from = (string)tr.Attribute("from") ?? "";
            if (from.Length == 0) continue;

            var list = new List<(string, int)>();
            foreach (var toEl in tr.Elements("To"))
            {
                string to = (string)toEl.Attribute("weather") ?? "";
                int w = (int?)toEl.Attribute("weight") ?? 1;
                // A missing weight defaults to 1. Weights of zero or less are kept here, but
                // WeightedPick ignores them.
                if (to.Length > 0) list.Add((to, w));
            }

            // A later group with the same from value replaces the earlier one instead of adding to
            // it.
            if (list.Count > 0)
                transitions[from] = list;
        }
    }
}
