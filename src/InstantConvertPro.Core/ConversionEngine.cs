/*
 * Converts a PDF into Word, Excel, PowerPoint or a copied PDF, and opens password-protected files
 * by trying several encodings of the password. ConvertAsync opens the document through
 * OpenDocument, pulls each page's text into trimmed lines and cleans it with StripInvalidXmlChars.
 * It then hands the page list to the writer chosen by the target and builds a preview with
 * BuildPreview. Progress shares one 0–100 scale across a batch: extraction fills the first 80% of
 * a file's share and writing the rest. Pause and cancel are checked before each page and again
 * before writing.
 */
using System.Text;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace InstantConvertPro.Core;

/// <summary>
/// Turns a flat PDF into an editable document. Text is extracted page by page
/// with PdfPig, whitespace patterns become table cells for Excel, each page
/// becomes a slide for PowerPoint. The original PDF's text layer is preserved.
/// Scanned pages are detected and left as-is (OCR is tracked on the roadmap).
/// </summary>
public sealed class ConversionEngine
{
    public static PdfInfo Inspect(string path, string? password = null)
    {
        using var document = OpenDocument(path, password);
        // Opens the document only to read its page count and encryption flag; the size comes from
        // the file system, not from PdfPig.
        return new PdfInfo(path, document.NumberOfPages, new FileInfo(path).Length, document.IsEncrypted);
    }

    public async Task<ConversionResult> ConvertAsync(
        string pdfPath,
        ConversionTarget target,
        string outputPath,
        IProgress<ConversionProgress>? progress = null,
        Func<bool>? isPaused = null,
        CancellationToken ct = default,
        int fileIndex = 1,
        int fileCount = 1,
        string? password = null)
    {
        // All the work runs on the thread pool, so a caller on the UI thread is not blocked by
        // parsing or writing.
        return await Task.Run(async () =>
        {
            var notes = new List<string>();
            var pages = new List<string[]>(); // page -> lines
            int emptyPages = 0;

            int pageCount;
            using (var doc = OpenDocument(pdfPath, password))
            {
                pageCount = doc.NumberOfPages;
                int i = 0;
                foreach (var page in doc.GetPages())
                {
                    ct.ThrowIfCancellationRequested();
                    while (isPaused?.Invoke() == true) await Task.Delay(120, ct);

                    string pageText;
                    // If the layout-aware extractor throws on a page, the page's raw text is used
                    // instead, so one bad page does not fail the file.
                    try { pageText = ContentOrderTextExtractor.GetText(page); }
                    catch { pageText = page.Text; }

                    // Stripping happens before splitting, so the writers only ever receive
                    // XML-legal text.
                    pageText = StripInvalidXmlChars(pageText);
                    var lines = pageText.Replace("\r\n", "\n").Split('\n').Select(l => l.TrimEnd()).ToArray();
                    // An empty page still yields one empty line after the split, so it counts here
                    // as a page with no text.
                    if (lines.All(string.IsNullOrWhiteSpace)) emptyPages++;
                    pages.Add(lines);

                    i++;
                    // Example: page 3 of 4 gives 60; as file 2 of 3, OverallPercent turns this
                    // into (100 + 60) / 3 ≈ 53.3.
                    double filePct = i / (double)pageCount * 80; // extraction = 80%, writing = 20%
                    progress?.Report(new ConversionProgress(fileIndex, fileCount, i, pageCount,
                        OverallPercent(fileIndex, fileCount, filePct)));
                }
            }

            if (emptyPages > 0)
                notes.Add($"{emptyPages} page(s) contain no extractable text (likely scanned images — OCR is on the roadmap).");

            ct.ThrowIfCancellationRequested();
            while (isPaused?.Invoke() == true) await Task.Delay(120, ct);

            switch (target)
            {
                case ConversionTarget.Word:
                    DocxWriter.Write(pages, outputPath);
                    break;
                case ConversionTarget.Excel:
                    XlsxWriter.Write(pages, outputPath);
                    notes.Add("Lines were split into columns on tab stops and wide gaps.");
                    break;
                case ConversionTarget.PowerPoint:
                    PptxWriter.Write(pages, outputPath);
                    notes.Add("One slide per PDF page.");
                    break;
                case ConversionTarget.SearchablePdf:
                    // The searchable-PDF target copies the input unchanged, overwriting any
                    // existing output; only the note depends on the extracted text.
                    File.Copy(pdfPath, outputPath, overwrite: true);
                    notes.Add(emptyPages == 0
                        ? "All pages already contain a text layer — the PDF is searchable as-is."
                        : "Scanned pages kept as images; OCR text layer is on the roadmap.");
                    break;
            }

            // Writing has no steps of its own, so the file's share jumps from 80% to 100% once the
            // writer returns.
            progress?.Report(new ConversionProgress(fileIndex, fileCount, pageCount, pageCount, OverallPercent(fileIndex, fileCount, 100)));

            int nonEmptyLines = pages.Sum(p => p.Count(l => !string.IsNullOrWhiteSpace(l)));
            return new ConversionResult(
                pdfPath,
                outputPath,
                target,
                pageCount,
                nonEmptyLines,
                BuildPreview(pages),
                notes);
        }, ct);
    }

    /// <summary>Combines per-file progress into a single 0–100% bar for the batch.</summary>
    private static double OverallPercent(int fileIndex, int fileCount, double filePercent)
        => ((fileIndex - 1) * 100.0 + filePercent) / fileCount;

    private static PdfDocument OpenDocument(string path, string? password)
    {
        if (password is null)
            return PdfDocument.Open(path);

        return PdfDocument.Open(path, new ParsingOptions
        {
            Passwords = BuildPasswordCandidates(password),
        });
    }

    /// <summary>
    /// Builds the list of password forms PdfPig tries when opening the file. The HashSet with
    /// ordinal comparison drops duplicates, so a plain ASCII password, whose forms largely
    /// coincide, gives only a short list.
    /// </summary>
    private static List<string> BuildPasswordCandidates(string password)
    {
        var candidates = new HashSet<string>(StringComparer.Ordinal)
        {
            password,
            password.Normalize(NormalizationForm.FormC),
            password.Normalize(NormalizationForm.FormD),
            password.Normalize(NormalizationForm.FormKC),
            password.Normalize(NormalizationForm.FormKD),
        };

        // Iterating over a snapshot lets the loop add to the set without changing the collection
        // it enumerates, and keeps the byte-level variants from being fed back in.
        foreach (var candidate in candidates.ToArray())
        {
            // Each byte of the UTF-8 encoding becomes one Latin-1 char, so the string carries the
            // raw bytes one per char.
            candidates.Add(Encoding.Latin1.GetString(Encoding.UTF8.GetBytes(candidate)));
            // Casting each char to a byte keeps only its low 8 bits.
            candidates.Add(Encoding.Latin1.GetString(candidate.Select(character => (byte)character).ToArray()));

            if (TryEncodeRussianWindows1251(candidate) is { } windows1251)
                candidates.Add(windows1251);

            if (TryEncodeRussianDos866(candidate) is { } dos866)
                candidates.Add(dos866);

            candidates.Add(Encoding.Latin1.GetString(Encoding.BigEndianUnicode.GetBytes(candidate)));
            candidates.Add(Encoding.Latin1.GetString(Encoding.Unicode.GetBytes(candidate)));
            // These two add a UTF-16 byte order mark before the big- and little-endian bytes.
            candidates.Add(Encoding.Latin1.GetString(AddByteOrderMark(0xfe, 0xff, Encoding.BigEndianUnicode.GetBytes(candidate))));
            candidates.Add(Encoding.Latin1.GetString(AddByteOrderMark(0xff, 0xfe, Encoding.Unicode.GetBytes(candidate))));
        }

        return candidates.ToList();
    }

    /// <summary>
    /// Maps Cyrillic letters to Windows-1251 bytes and ASCII to itself; returns null if any other
    /// char appears. Example: "Ая1" becomes 192, 255, 49, since 'я' lies 63 places after 'А'.
    /// </summary>
    private static string? TryEncodeRussianWindows1251(string value)
    {
        var bytes = new byte[value.Length];
        for (int i = 0; i < value.Length; i++)
        {
            var code = value[i] switch
            {
                >= 'А' and <= 'я' => 192 + value[i] - 'А',
                'Ё' => 168,
                'ё' => 184,
                '№' => 185,
                < (char)128 => value[i],
                _ => -1,
            };
            if (code < 0) return null;
            bytes[i] = (byte)code;
        }

        return Encoding.Latin1.GetString(bytes);
    }

    /// <summary>
    /// Returns a new array two bytes longer, with the given pair first and the input copied after
    /// it.
    /// </summary>
    private static byte[] AddByteOrderMark(byte first, byte second, byte[] value)
    {
        var bytes = new byte[value.Length + 2];
        bytes[0] = first;
        bytes[1] = second;
        value.CopyTo(bytes, 2);
        return bytes;
    }

    /// <summary>
    /// Same contract for DOS code page 866, where lowercase letters are split into two ranges.
    /// Example: 'а' is 16 places after 'Р', so it maps to 160; 'р' maps to 224 and 'Я' to 159.
    /// </summary>
    private static string? TryEncodeRussianDos866(string value)
    {
        var bytes = new byte[value.Length];
        for (int i = 0; i < value.Length; i++)
        {
            var code = value[i] switch
            {
                < (char)128 => value[i],
                >= 'А' and <= 'Я' => 128 + value[i] - 'А',
                >= 'а' and <= 'п' => 144 + value[i] - 'Р',
                >= 'р' and <= 'я' => 224 + value[i] - 'р',
                'Ё' => 240,
                'ё' => 241,
                _ => -1,
            };
            if (code < 0) return null;
            bytes[i] = (byte)code;
        }

        return Encoding.Latin1.GetString(bytes);
    }

    /// <summary>
    /// Removes code points that are illegal in XML 1.0 (control chars, lone surrogates).
    /// PDFs commonly leak NULs, form feeds and stray surrogates into their text layer,
    /// and Open XML / pptx producers reject the whole file on the first one.
    /// </summary>
    internal static string StripInvalidXmlChars(string text)
    {
        // Null or empty input is returned as it is.
        if (string.IsNullOrEmpty(text)) return text;

        var sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            // A high surrogate is kept only together with the low surrogate that follows it; the
            // index then skips that pair.
            if (char.IsHighSurrogate(c))
            {
                if (i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    sb.Append(c).Append(text[i + 1]);
                    i++;
                }
                // otherwise: unpaired high surrogate — drop it
            }
            else if (char.IsLowSurrogate(c))
            {
                // unpaired low surrogate — drop it
            }
            else if (c == '\t' || c == '\n' || c == '\r'
                     || (c >= 0x20 && c <= 0xD7FF) || (c >= 0xE000 && c <= 0xFFFD))
            {
                // Chars below 0x20 other than tab, LF and CR, plus U+FFFE and U+FFFF, fall through
                // every branch and are dropped.
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    /// <summary>Preview capped at maxLines so a 500-page PDF doesn't freeze the UI.</summary>
    private static string BuildPreview(List<string[]> pages, int maxLines = 400)
    {
        var sb = new StringBuilder();
        int emitted = 0;
        for (int p = 0; p < pages.Count && emitted < maxLines; p++)
        {
            // The blank line and the page header count as two preview lines toward the cap.
            if (p > 0) { sb.AppendLine(); sb.AppendLine($"———  page {p + 1}  ———"); emitted += 2; }
            foreach (var line in pages[p])
            {
                // The post-increment counts the line before checking it, so at most maxLines
                // content lines are appended.
                if (emitted++ >= maxLines) break;
                sb.AppendLine(line);
            }
        }
        return sb.ToString();
    }
}
