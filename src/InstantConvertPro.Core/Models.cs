/*
 * Holds the records passed between the engine and its callers, plus the enum of conversion
 * targets.
 */
namespace InstantConvertPro.Core;

public sealed record PdfInfo(string Path, int PageCount, long SizeBytes, bool IsEncrypted = false)
{
    public string FileName => System.IO.Path.GetFileName(Path);
    public string BaseName => System.IO.Path.GetFileNameWithoutExtension(Path);
    /// <summary>
    /// Sizes of at least 1 MiB are shown with one decimal, for example 1,572,864 bytes as "1.5 MB".
    /// Smaller sizes use whole KB with a floor of 1, so 500 bytes shows as "1 KB".
    /// </summary>
    public string SizeDisplay => SizeBytes >= 1 << 20
        ? $"{SizeBytes / (double)(1 << 20):0.#} MB"
        : $"{Math.Max(1, SizeBytes / 1024)} KB";
}

public sealed record ConversionProgress(int FileIndex, int FileCount, int Page, int PageCount, double Percent);

public enum ConversionTarget { Word, Excel, PowerPoint, SearchablePdf }
