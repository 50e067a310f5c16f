/*
 * Converts each known renaming step into a JsonObject carrying a "kind" tag and all of its
 * settings, and reads such objects back into steps. Write returns null for a step type it does not
 * list. Read dispatches on the kind and builds a step only when every field passes one of the
 * small readers (Flag, Text, Whole, Choice, Kinds). Each reader sets its out value to the
 * fallback, returns true when the property is absent, and returns false when it is present but
 * null, of the wrong JSON type or out of range. Enums are written by name with ToString and read
 * back by a case-insensitive match against the declared names, so a JSON number is never accepted
 * for them.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Nameplate.Core.Renaming;

namespace Nameplate.Core.Execution;

/// <summary>
/// Renaming steps as JSON and back.
///
/// A step written here and read back behaves the same: every choice it makes is explicit
/// data in the object, never something the reader has to infer.
/// </summary>
internal static class StepJson
{
    /// <summary>One step as the data that reconstructs it.</summary>
    public static JsonObject Write(Step step) => step switch
    {
        ReplaceTextStep r => new JsonObject
        {
            ["kind"] = "replace",
            ["find"] = r.Find,
            ["replaceWith"] = r.ReplaceWith,
            ["matchCase"] = r.MatchCase,
            ["usePattern"] = r.UsePattern,
        },
        AddTextStep a => new JsonObject
        {
            ["kind"] = "add",
            ["text"] = a.Text,
            ["where"] = a.Where.ToString(),
            ["afterCharacters"] = a.AfterCharacters,
        },
        RemoveStep d => new JsonObject
        {
            ["kind"] = "remove",
            ["from"] = d.From.ToString(),
            ["count"] = d.Count,
            ["position"] = d.Position,
            ["what"] = d.What.ToString(),
            ["words"] = d.Words ?? string.Empty,
            ["kinds"] = KindsJson(d.Kinds),
            ["these"] = d.These ?? string.Empty,
            ["removeWhere"] = d.Where.ToString(),
            ["keepOnly"] = d.KeepOnly,
        },
        NumberStep n => new JsonObject
        {
            ["kind"] = "number",
            ["startAt"] = n.StartAt,
            ["digits"] = n.Digits,
            ["where"] = n.Where.ToString(),
            ["separator"] = n.Separator.ToString(),
            ["countBy"] = n.CountBy,
            ["repeat"] = n.Repeat,
            ["eachFolder"] = n.EachFolder,
            ["afterCharacters"] = n.AfterCharacters,
        },
        ChangeCaseStep c => new JsonObject
        {
            ["kind"] = "case",
            ["case"] = c.Case.ToString(),
        },
        UseDateStep u => new JsonObject
        {
            ["kind"] = "date",
            ["source"] = u.Source.ToString(),
            ["format"] = u.Format.ToString(),
            ["where"] = u.Where.ToString(),
        },
        ReformatDateStep r => new JsonObject
        {
            ["kind"] = "reformatdate",
            ["order"] = r.Order.ToString(),
            ["write"] = r.Write.ToString(),
        },
        CleanUpStep k => new JsonObject
        {
            ["kind"] = "cleanup",
            ["underscores"] = k.Underscores,
            ["dots"] = k.Dots,
            ["doubleSpaces"] = k.DoubleSpaces,
            ["trim"] = k.Trim,
        },
        _ => null,
    };

    /// <summary>
    /// A step from its JSON object, or null when it is not one we know: unknown kind,
    /// wrong type, or a value outside its range.
    ///
    /// Nothing here guesses: an object that <see cref="Write"/> produced reads back as the
    /// same step.
    /// </summary>
    public static Step Read(JsonNode node)
    {
        // A JSON array, a plain value or a null node is not a step.
        if (node is not JsonObject o)
        {
            return null;
        }
        // Text succeeds with the null fallback when "kind" is absent, so the extra null check is
        // what turns a missing kind into a rejection.
        if (!Text(o, "kind", null, out var kind) || kind == null)
        {
            return null;
        }

        // Lower-casing lets "Replace" and "REPLACE" match too. A kind that no case names falls out
        // of the switch to the final null.
        switch (kind.ToLowerInvariant())
        {
            case "replace":
                // The && chain stops at the first field that fails, and the whole step is then
                // null. The defaults given here apply only to fields that are absent altogether.
                if (Text(o, "find", string.Empty, out var find) &&
                    Text(o, "replaceWith", string.Empty, out var replaceWith) &&
                    Flag(o, "matchCase", false, out var matchCase) &&
                    Flag(o, "usePattern", false, out var usePattern))
                {
                    return new ReplaceTextStep(find, replaceWith, matchCase, usePattern);
                }
                return null;

            case "add":
                if (Text(o, "text", string.Empty, out var addText) &&
                    Choice(o, "where", TextPlace.Start, out TextPlace addWhere) &&
                    Whole(o, "afterCharacters", 0, 0, int.MaxValue, out var addAfter))
                {
                    return new AddTextStep(addText, addWhere, addAfter);
                }
                return null;

            case "remove":
                // Its Where is read from "removeWhere", the key Write uses, and not from "where".
                // An object with only {"kind":"remove"} reads as Start, count 1, position 1,
                // Characters, no kinds, Everywhere and keepOnly false. Count may be 0, but
                // position starts at 1.
                if (Choice(o, "from", RemoveFrom.Start, out RemoveFrom from) &&
                    Whole(o, "count", 1, 0, int.MaxValue, out var count) &&
                    Whole(o, "position", 1, 1, int.MaxValue, out var position) &&
                    Choice(o, "what", RemoveWhat.Characters, out RemoveWhat what) &&
                    Text(o, "words", string.Empty, out var words) &&
                    Kinds(o, "kinds", out CharacterKinds kinds) &&
                    Text(o, "these", string.Empty, out var these) &&
                    Choice(o, "removeWhere", RemoveWhere.Everywhere, out RemoveWhere where) &&
                    Flag(o, "keepOnly", false, out var keepOnly))
                {
                    return new RemoveStep(from, count, position, what, words, kinds, these,
                        where, keepOnly);
                }
                return null;

            case "number":
                // Digits must lie between 1 and StepEngine.MaxDigits. A value outside that range
                // rejects the whole step rather than being clamped.
                if (Whole(o, "startAt", 1, 0, int.MaxValue, out var startAt) &&
                    Whole(o, "digits", 3, 1, Steps.StepEngine.MaxDigits, out var digits) &&
                    Choice(o, "where", NumberPlace.End, out NumberPlace numberWhere) &&
                    Choice(o, "separator", NumberSeparator.Space, out NumberSeparator separator) &&
                    Whole(o, "countBy", 1, 1, int.MaxValue, out var countBy) &&
                    Whole(o, "repeat", 1, 1, int.MaxValue, out var repeat) &&
                    Flag(o, "eachFolder", false, out var eachFolder) &&
                    Whole(o, "afterCharacters", 0, 0, int.MaxValue, out var numberAfter))
                {
                    return new NumberStep(startAt, digits, numberWhere, separator, countBy,
                        repeat, eachFolder, numberAfter);
                }
                return null;

            case "reformatdate":
                if (Choice(o, "order", DateOrder.MonthFirst, out DateOrder order) &&
                    Choice(o, "write", DateStyle.IsoDate, out DateStyle write))
                {
                    return new ReformatDateStep(order, write);
                }
                return null;

            case "case":
                if (Choice(o, "case", CaseKind.Title, out CaseKind caseKind))
                {
                    return new ChangeCaseStep(caseKind);
                }
                return null;

            case "date":
                if (Choice(o, "source", DateSource.Taken, out DateSource source) &&
                    Choice(o, "format", DateFormat.IsoDate, out DateFormat format) &&
                    Choice(o, "where", DatePlace.Start, out DatePlace datePlace))
                {
                    return new UseDateStep(source, format, datePlace);
                }
                return null;

            case "cleanup":
                // When absent, underscores, doubleSpaces and trim default to on and dots defaults
                // to off.
                if (Flag(o, "underscores", true, out var underscores) &&
                    Flag(o, "dots", false, out var dots) &&
                    Flag(o, "doubleSpaces", true, out var doubleSpaces) &&
                    Flag(o, "trim", true, out var trim))
                {
                    return new CleanUpStep(underscores, dots, doubleSpaces, trim);
                }
                return null;
        }

        return null;
    }

    /// <summary>
    /// A Boolean that may be omitted and defaults to <paramref name="fallback"/>.
    ///
    /// A present field set to null is rejected rather than taken as a default, so that a
    /// misspelled value fails instead of guessing what was meant.
    /// </summary>
    public static bool Flag(JsonObject o, string name, bool fallback, out bool value)
    {
        // The out value is set before any return, so it is defined even when the method returns
        // false.
        value = fallback;
        if (!o.TryGetPropertyValue(name, out JsonNode node))
        {
            return true;
        }

        // A JSON null node leaves kind null, which is neither True nor False, so it is rejected.
        // The strings "true" and "false" fail the same way.
        var kind = node?.GetValueKind();
        if (kind != JsonValueKind.True && kind != JsonValueKind.False)
        {
            return false;
        }
        value = kind == JsonValueKind.True;
        return true;
    }

    private static JsonArray KindsJson(CharacterKinds kinds)
    {
        var a = new JsonArray();
        // Only these five single kinds are written, each by its name and in this fixed order. Any
        // other bit set in kinds does not appear in the array.
        foreach (CharacterKinds k in new[]
                 {
                     CharacterKinds.Letters, CharacterKinds.Digits, CharacterKinds.Symbols,
                     CharacterKinds.Brackets, CharacterKinds.These,
                 })
        {
            if ((kinds & k) != 0)
            {
                a.Add(k.ToString());
            }
        }
        return a;
    }

    /// <summary>
    /// The checkboxes for which kinds of character a Remove touches, as names: ["Letters",
    /// "Digits"]. Every name must be a defined kind; omitted means none.
    /// </summary>
    private static bool Kinds(JsonObject o, string name, out CharacterKinds value)
    {
        value = CharacterKinds.None;
        if (!o.TryGetPropertyValue(name, out JsonNode node))
        {
            return true;
        }
        if (node is not JsonArray array)
        {
            return false;
        }
        foreach (JsonNode item in array)
        {
            // Each element must be a JSON string. A number or a null element fails the whole
            // array.
            if (item is null || item.GetValueKind() != JsonValueKind.String)
            {
                return false;
            }
            // One kind by name. Anything else -- an unknown name, None, or a combination
            // of kinds -- is rejected, not coerced.
            if (!Enum.TryParse<CharacterKinds>(item.GetValue<string>(), true, out CharacterKinds kind) ||
                kind == CharacterKinds.None ||
                !Enum.IsDefined(kind))
            {
                return false;
            }
            // OR-ing repeats of the same name is harmless. For example,
            // ["Letters","digits","Letters"] gives Letters|Digits.
            value |= kind;
        }
        return true;
    }

    private static bool Text(JsonObject o, string name, string fallback, out string value)
    {
        value = fallback;
        if (!o.TryGetPropertyValue(name, out JsonNode node))
        {
            return true;
        }
        // An empty string "" is accepted as a real value and does not fall back.
        if (node is null || node.GetValueKind() != JsonValueKind.String)
        {
            return false;
        }
        value = node.GetValue<string>();
        return true;
    }

    private static bool Whole(JsonObject o, string name, int fallback, int min, int max, out int value)
    {
        value = fallback;
        if (!o.TryGetPropertyValue(name, out JsonNode node))
        {
            return true;
        }
        // The bounds are inclusive. TryGetValue into an int fails for a fraction such as 2.5 or
        // for a number beyond int range such as 3000000000, and either rejects the field. For
        // example, "position": 0 fails against min 1.
        if (node is null || node.GetValueKind() != JsonValueKind.Number ||
            !node.AsValue().TryGetValue(out int number) || number < min || number > max)
        {
            return false;
        }
        value = number;
        return true;
    }

    private static bool Choice<T>(JsonObject o, string name, T fallback, out T value) where T : struct, Enum
    {
        value = fallback;
        if (!o.TryGetPropertyValue(name, out JsonNode node))
        {
            return true;
        }
        if (node is null || node.GetValueKind() != JsonValueKind.String)
        {
            return false;
        }
        string word = node.GetValue<string>();
        // Matching only declared names, and not calling Enum.TryParse, keeps numeric strings such
        // as "1" and comma-joined names from being accepted. For example, "end" matches End.
        foreach (string declared in Enum.GetNames<T>())
        {
            if (string.Equals(declared, word, StringComparison.OrdinalIgnoreCase))
            {
                // Parsing the declared spelling gives exactly that member, whatever case the JSON
                // used.
                value = Enum.Parse<T>(declared);
                return true;
            }
        }
        // A string that names no member fails, and value keeps the fallback.
        return false;
    }
}
