using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace InstantConvertPro.Core;

/// <summary>PDF → Word (.docx). Each page becomes a block of paragraphs, split by page breaks.</summary>
internal static class DocxWriter
{
    public static void Write(IReadOnlyList<string[]> pages, string outputPath)
    {
        using var doc = WordprocessingDocument.Create(outputPath, WordprocessingDocumentType.Document);
        var main = doc.AddMainDocumentPart();
        main.Document = new Document(new Body());
        var body = main.Document.Body!;

        for (int p = 0; p < pages.Count; p++)
        {
            foreach (var line in pages[p])
            {
                // Preserve keeps leading and repeated spaces that Word would otherwise collapse.
                var text = new Text(line) { Space = SpaceProcessingModeValues.Preserve };
                // One paragraph per line, so blank lines stay as empty paragraphs.
                body.Append(new Paragraph(new Run(text)));
            }

            // page break between pages (not after the last one)
            if (p < pages.Count - 1)
                body.Append(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
        }

        // Saved explicitly before the package is disposed.
        main.Document.Save();
    }
}
