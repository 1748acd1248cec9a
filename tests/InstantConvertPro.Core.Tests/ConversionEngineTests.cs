using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using InstantConvertPro.Core;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace InstantConvertPro.Core.Tests;

public sealed class ConversionEngineTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("icp-tests-").FullName;
    private readonly ConversionEngine _engine = new();

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>Writes a PDF with one page per array, one text line per string; an empty array is a blank page.</summary>
    private string MakePdf(params string[][] pages)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var lines in pages)
        {
            var page = builder.AddPage(PageSize.A4);
            for (int i = 0; i < lines.Length; i++)
                page.AddText(lines[i], 10, new PdfPoint(50, 800 - 14 * i), font);
        }
        var path = Path.Combine(_dir, $"in{Directory.GetFiles(_dir).Length}.pdf");
        File.WriteAllBytes(path, builder.Build());
        return path;
    }

    private string ThreePagesBlankMiddle() => MakePdf(["Apples and pears", "Pear    7    2.50"], [], ["Last page"]);

    private Task<ConversionResult> Convert(string pdf, ConversionTarget target, string? password = null) =>
        _engine.ConvertAsync(pdf, target, Path.Combine(_dir, "out" + target.Extension()), password: password);

    private static void AssertValid(OpenXmlPackage package) => Assert.Empty(new OpenXmlValidator().Validate(package));

    [Fact]
    public void Inspect_ReadsPageCountSizeAndEncryption()
    {
        var pdf = ThreePagesBlankMiddle();

        var info = ConversionEngine.Inspect(pdf);

        Assert.Equal(3, info.PageCount);
        Assert.Equal(new FileInfo(pdf).Length, info.SizeBytes);
        Assert.Equal("1 KB", info.SizeDisplay);
        Assert.False(info.IsEncrypted);
    }

    [Fact]
    public async Task Word_OneParagraphPerLineWithPageBreaks()
    {
        var result = await Convert(ThreePagesBlankMiddle(), ConversionTarget.Word);

        using var doc = WordprocessingDocument.Open(result.OutputPath, false);
        AssertValid(doc);
        var body = doc.MainDocumentPart!.Document!.Body!;
        var texts = body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().Select(p => p.InnerText).ToList();
        Assert.Equal("Apples and pears", texts[0]);
        Assert.Contains("Last page", texts);
        Assert.Equal(2, body.Descendants<DocumentFormat.OpenXml.Wordprocessing.Break>().Count());
    }

    [Fact]
    public async Task Excel_SplitsLinesIntoCellsOnWideGaps()
    {
        var result = await Convert(ThreePagesBlankMiddle(), ConversionTarget.Excel);

        using var doc = SpreadsheetDocument.Open(result.OutputPath, false);
        AssertValid(doc);
        var rows = doc.WorkbookPart!.WorksheetParts.Single().Worksheet!
            .Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>()
            .Select(r => r.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>().Select(c => c.InnerText).ToArray()).ToList();
        Assert.Equal(["Apples and pears"], rows[0]);
        Assert.Equal(["Pear", "7", "2.50"], rows[1]);
        Assert.Equal(["Last page"], rows[^1]);
    }

    [Fact]
    public async Task PowerPoint_OneSlidePerPage()
    {
        var result = await Convert(ThreePagesBlankMiddle(), ConversionTarget.PowerPoint);

        using var doc = PresentationDocument.Open(result.OutputPath, false);
        AssertValid(doc);
        var slides = doc.PresentationPart!.Presentation!.SlideIdList!.Elements<DocumentFormat.OpenXml.Presentation.SlideId>()
            .Select(id => ((SlidePart)doc.PresentationPart.GetPartById(id.RelationshipId!)).Slide!.InnerText).ToList();
        Assert.Equal(3, slides.Count);
        Assert.Equal("Apples and pearsPear    7    2.50", slides[0]);
        Assert.Equal("", slides[1]);
        Assert.Equal("Last page", slides[2]);
    }

    [Fact]
    public async Task SearchablePdf_CopiesTheInput()
    {
        var pdf = ThreePagesBlankMiddle();

        var result = await Convert(pdf, ConversionTarget.SearchablePdf);

        Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(result.OutputPath));
        Assert.Contains("Scanned pages kept as images; OCR text layer is on the roadmap.", result.Notes);
    }

    [Fact]
    public async Task Password_Windows1251BytesOpenTheFile()
    {
        // Made once with qpdf: user password "пароль" given as its Windows-1251 bytes.
        var pdf = Path.Combine(AppContext.BaseDirectory, "encrypted-1251.pdf");

        var info = ConversionEngine.Inspect(pdf, "пароль");
        var result = await Convert(pdf, ConversionTarget.Word, "пароль");

        Assert.True(info.IsEncrypted);
        Assert.Equal(1, info.PageCount);
        Assert.Contains("Secret", result.PreviewText);
        Assert.ThrowsAny<Exception>(() => ConversionEngine.Inspect(pdf));
        Assert.ThrowsAny<Exception>(() => ConversionEngine.Inspect(pdf, "пароли"));
    }

    [Fact]
    public async Task Batch_ProgressReachesFullOnTheLastFile()
    {
        var reports = new List<ConversionProgress>();
        var progress = new SyncProgress(reports.Add);

        await _engine.ConvertAsync(ThreePagesBlankMiddle(), ConversionTarget.Word, Path.Combine(_dir, "b.docx"),
            progress, fileIndex: 2, fileCount: 2);

        // Extraction fills 80% of this file's half: page 1 of 3 on file 2 of 2 is 50 + 80 / 3 / 2.
        Assert.Equal(63.333, reports[0].Percent, 3);
        Assert.Equal(new ConversionProgress(2, 2, 3, 3, 100), reports[^1]);
    }

    [Fact]
    public async Task Batch_CancelledTokenThrowsAndWritesNothing()
    {
        var output = Path.Combine(_dir, "cancelled.docx");

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => _engine.ConvertAsync(
            ThreePagesBlankMiddle(), ConversionTarget.Word, output, ct: new CancellationToken(true)));

        Assert.False(File.Exists(output));
    }

    [Fact]
    public async Task Batch_PausedConversionWaitsForResume()
    {
        bool paused = true;
        var output = Path.Combine(_dir, "paused.docx");

        var task = _engine.ConvertAsync(ThreePagesBlankMiddle(), ConversionTarget.Word, output, isPaused: () => paused);
        await Task.Delay(500);
        Assert.False(task.IsCompleted);
        Assert.False(File.Exists(output));
        paused = false;

        await task;
        Assert.True(File.Exists(output));
    }

    [Fact]
    public async Task Notes_CountBlankPages()
    {
        var result = await Convert(ThreePagesBlankMiddle(), ConversionTarget.Word);

        Assert.Equal(3, result.Pages);
        Assert.Equal(3, result.NonEmptyLines);
        Assert.Contains("1 page(s) contain no extractable text (likely scanned images — OCR is on the roadmap).", result.Notes);
    }

    [Fact]
    public async Task Notes_TextOnEveryPageMeansSearchableAsIs()
    {
        var result = await Convert(MakePdf(["One"], ["Two"]), ConversionTarget.SearchablePdf);

        Assert.Contains("All pages already contain a text layer — the PDF is searchable as-is.", result.Notes);
        Assert.DoesNotContain(result.Notes, n => n.Contains("no extractable text"));
    }

    [Fact]
    public async Task Preview_IsCappedAt400Lines()
    {
        var lines = Enumerable.Range(1, 60).Select(i => $"Line {i}").ToArray();
        var pages = Enumerable.Repeat(lines, 10).ToArray();

        var result = await Convert(MakePdf(pages), ConversionTarget.Word);

        var preview = result.PreviewText.Split(Environment.NewLine).SkipLast(1).ToList();
        Assert.Equal(400, preview.Count);
        Assert.Equal("———  page 2  ———", preview[61]);
    }

    [Fact]
    public void StripInvalidXmlChars_DropsWhatXmlCannotHold()
    {
        Assert.Equal("a\tb\nc", ConversionEngine.StripInvalidXmlChars("a\0\tb\f\nc\uFFFE"));
        Assert.Equal("x😀y", ConversionEngine.StripInvalidXmlChars("x\uD83D\uDE00y"));
        Assert.Equal("xy", ConversionEngine.StripInvalidXmlChars("x\uD83Dy\uDE00"));
        Assert.Equal("", ConversionEngine.StripInvalidXmlChars(""));
    }

    /// <summary>Reports on the caller's thread, so every report is in the list when the task ends.</summary>
    private sealed class SyncProgress(Action<ConversionProgress> report) : IProgress<ConversionProgress>
    {
        public void Report(ConversionProgress value) => report(value);
    }
}
