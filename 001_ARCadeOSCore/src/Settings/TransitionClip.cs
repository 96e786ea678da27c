using System.Text.Json;
using System.Text.Json.Serialization;

namespace ARCadeOS.Core.Settings;

/// <summary>
/// A launch-transition video: path plus per-phase hold durations, in seconds
/// (fractional allowed — 0.5 is a half second). Holds are minimums — the
/// number the overlay sits at once nothing is still loading (docs/video.md,
/// TransitionOverlay). Backed by a JSON converter, not a custom type property,
/// so settings.json also reads the bare string form older builds wrote
/// (<c>"transition_video": "attractmode.mp4"</c>) as path-only with default
/// hold.
/// </summary>
[JsonConverter(typeof(TransitionClipJsonConverter))]
public sealed class TransitionClip
{
    public string Path { get; set; } = "";
    public double FadeInSec { get; set; } = 1.0;
    public double HoldSec { get; set; } = 1.0;
    public double FadeOutSec { get; set; } = 1.0;

    public bool HasVideo => !string.IsNullOrEmpty(Path);

    /// <summary>
    /// Whole-millisecond forms for TransitionOverlay's ms-based per-phase
    /// timing (rounded, never truncated; gentler than DisplayThreadView's
    /// shared ToMs, which floors at 1 for timer tick intervals).
    /// </summary>
    public int FadeInMs => ToMs(FadeInSec);
    public int HoldMs => ToMs(HoldSec);
    public int FadeOutMs => ToMs(FadeOutSec);

    /// <summary>
    /// Negative durations clamp to 0. Math.Round uses banker's rounding, so for example 0.0015 s is
    /// 1.5 ms and rounds to 2, and 0.5 s gives 500.
    /// </summary>
    private static int ToMs(double sec) => (int)Math.Round(Math.Max(0, sec) * 1000);
}

/// <summary>Reads both the current object form and the legacy bare-string
/// form; writes the object form (the only shape this build ever saves).</summary>
public sealed class TransitionClipJsonConverter : JsonConverter<TransitionClip>
{
    // Without this the serializer stores a JSON null as a null clip and never reaches Read.
    public override bool HandleNull => true;

    public override TransitionClip Read(
        ref Utf8JsonReader reader, Type type, JsonSerializerOptions opts)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String:
                // Legacy form: a bare path string, default hold.
                return new TransitionClip { Path = reader.GetString() ?? "" };

            case JsonTokenType.StartObject:
            {
                var t = new TransitionClip();
                // A property missing from the object keeps its one-second default, and an unknown
                // property is skipped together with its whole value.
                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject) break;
                    if (reader.TokenType != JsonTokenType.PropertyName) continue;
                    var prop = reader.GetString();
                    reader.Read();
                    switch (prop)
                    {
                        case "path":
                            // GetString throws if path holds a number or other non-string token; a
                            // JSON null becomes an empty path.
                            t.Path = reader.GetString() ?? "";
                            break;
                        case "fade_in_sec":
                            // A non-numeric value such as a string or null is ignored and the
                            // default is kept, rather than failing the whole settings load.
                            if (reader.TokenType == JsonTokenType.Number)
                                t.FadeInSec = reader.GetDouble();
                            break;
                        case "hold_sec":
                            if (reader.TokenType == JsonTokenType.Number)
                                t.HoldSec = reader.GetDouble();
                            break;
                        case "fade_out_sec":
                            if (reader.TokenType == JsonTokenType.Number)
                                t.FadeOutSec = reader.GetDouble();
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                }
                return t;
            }

            // Null yields an empty clip, so HasVideo is false and no transition plays.
            case JsonTokenType.Null:
                return new TransitionClip();

            default:
                throw new JsonException("Unexpected token for TransitionClip.");
        }
    }

    public override void Write(
        Utf8JsonWriter writer, TransitionClip value, JsonSerializerOptions opts)
    {
        // HandleNull also hands null clips here; they are written as a JSON null, which Read turns
        // into an empty clip.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        writer.WriteString("path", value.Path);
        writer.WriteNumber("fade_in_sec", value.FadeInSec);
        writer.WriteNumber("hold_sec", value.HoldSec);
        writer.WriteNumber("fade_out_sec", value.FadeOutSec);
        writer.WriteEndObject();
    }
}
