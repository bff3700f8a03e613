/*
 * Saves and loads a map from string keys to card and review-log pairs as an indented snake_case
 * JSON file. Load first makes sure the folder and file exist, then reads them. SaveTo writes using
 * the same FactoryOpt settings, so both sides agree on property names. Each element keeps flat
 * _Card and _ReviewLog records, with dates as nullable ulong and enums as ints. The Card and Log
 * properties convert on every get and set, so a fetched object is new each time, and edits to it
 * are not kept until it is assigned back.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class FSRSStorageFile : Dictionary<string, FSRSStorageElement> {
    public void SaveTo(string path = "data/memory_data.json") {
        // The dictionary keys are written as they are. Only the property names of the records are
        // turned to snake_case, for example PrevDue becomes prev_due.
        var j = JsonConvert.SerializeObject(this, FactoryOpt());
        // Each save replaces the whole file's contents.
        System.IO.File.WriteAllText(path, j);
    }

    /// <summary>
    /// A new settings object is built on each call. Names given explicitly through JsonProperty,
    /// such as "log" and "card", are kept unchanged.
    /// </summary>
    public static JsonSerializerSettings FactoryOpt() => new() {
        ContractResolver = new DefaultContractResolver() {
            NamingStrategy = new SnakeCaseNamingStrategy()
        },
        Formatting = Formatting.Indented
    };

    public static FSRSStorageFile Load(string path = "data/memory_data.json") {
        // Any failure while creating the directory is swallowed. If the folder is still missing,
        // the write or read below throws instead.
        try {
            var dir = new System.IO.FileInfo(path).Directory;
            dir?.Create();
        }
        catch {
            // ignored
        }

        // A missing file is seeded with an empty JSON object, which loads as an empty map.
        if (!System.IO.File.Exists(path)) System.IO.File.WriteAllText(path, "{}");
        var text = System.IO.File.ReadAllText(path);
        var loaded = JsonConvert.DeserializeObject<FSRSStorageFile>(text, FactoryOpt());
        // If the text is the JSON literal null, deserializing returns null. An empty map is
        // returned in that case.
        return loaded ?? new FSRSStorageFile();
    }
}

public class FSRSStorageElement {
    [JsonProperty(PropertyName = "log")] public _ReviewLog _l { get; set; }

    [JsonProperty(PropertyName = "card")] public _Card _c { get; set; }

    [JsonIgnore]
    public csharp_fsrs.Card Card {
        // _c must be set, either from a "card" entry in the file or through this setter, before it
        // is read here.
        get => _c.To();
        set => _c = DataHandler.ToInternal(value);
    }

    [JsonIgnore]
    public csharp_fsrs.ReviewLog Log {
        get => _l.To();
        set => _l = DataHandler.ToInternal(value);
    }
}

public class _ReviewLog {
    public int Rating { get; set; }
    public ulong? PrevDue { get; set; }
    public double PrevStability { get; set; }
    public double PrevDifficulty { get; set; }
    public ulong PrevElapsedDays { get; set; }
    public ulong PrevScheduledDays { get; set; }
    public int PrevState { get; set; }
    public ulong? PrevLastReview { get; set; }
    public ulong ElapsedDays { get; set; }
    public ulong? Review { get; set; }

    public static _ReviewLog From(csharp_fsrs.ReviewLog l) {
        return new _ReviewLog() {
            Rating = (int)l.Rating,
            PrevDue = DataHandler.UnixTimestamp(l.PrevDue),
            PrevStability = l.PrevStability,
            PrevDifficulty = l.PrevDifficulty,
            PrevElapsedDays = l.PrevElapsedDays,
            PrevScheduledDays = l.PrevScheduledDays,
            PrevState = (int)l.PrevState,
            PrevLastReview = DataHandler.UnixTimestamp(l.PrevLastReview),
            ElapsedDays = l.ElapsedDays,
            Review = DataHandler.UnixTimestamp(l.Review)
        };
    }

    public csharp_fsrs.ReviewLog To() => new() {
        Rating = (csharp_fsrs.Rating)Rating,
        PrevDue = DataHandler.ToDateTime(PrevDue),
        PrevStability = PrevStability,
        PrevDifficulty = PrevDifficulty,
        PrevElapsedDays = PrevElapsedDays,
        PrevScheduledDays = PrevScheduledDays,
        PrevState = (csharp_fsrs.State)PrevState,
        PrevLastReview = DataHandler.ToDateTime(PrevLastReview),
        ElapsedDays = ElapsedDays,
        Review = DataHandler.ToDateTime(Review)
    };
}

public class _Card {
    public ulong? Due { get; set; }
    public double Stability { get; set; }
    public double Difficulty { get; set; }
    public ulong ElapsedDays { get; set; }
    public ulong ScheduledDays { get; set; }
    public ulong Reps { get; set; }
    public ulong Lapses { get; set; }
    public int State { get; set; }
    public ulong? LastReview { get; set; }

    public static _Card From(csharp_fsrs.Card c) => new() {
        Due = DataHandler.UnixTimestamp(c.Due),
        Stability = c.Stability,
        Difficulty = c.Difficulty,
        ElapsedDays = c.ElapsedDays,
        ScheduledDays = c.ScheduledDays,
        Reps = c.Reps,
        Lapses = c.Lapses,
        State = (int)c.State,
        LastReview = DataHandler.UnixTimestamp(c.LastReview)
    };

    public csharp_fsrs.Card To() => new(null) {
        Due = DataHandler.ToDateTime(Due),
        Stability = Stability,
        Difficulty = Difficulty,
        ElapsedDays = ElapsedDays,
        ScheduledDays = ScheduledDays,
        Reps = Reps,
        Lapses = Lapses,
        State = (csharp_fsrs.State)State,
        LastReview = DataHandler.ToDateTime(LastReview)
    };
}
