/*
 * Immutable record holding one conversion's paths, target, page and line counts, preview and
 * notes.
 */
namespace InstantConvertPro.Core;

public sealed record ConversionResult(
    string InputPath,
    string OutputPath,
    ConversionTarget Target,
    int Pages,
    int NonEmptyLines,
    string PreviewText,
    IReadOnlyList<string> Notes);
