using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace InstantConvertPro.Core;

/// <summary>PDF → Excel (.xlsx). One worksheet; each line becomes a row, split into cells on tabs and wide gaps.</summary>
internal static class XlsxWriter
{
    public static void Write(IReadOnlyList<string[]> pages, string outputPath)
    {
        using var doc = SpreadsheetDocument.Create(outputPath, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook);
        var workbook = doc.AddWorkbookPart();
        workbook.Workbook = new Workbook();
        var sheetPart = workbook.AddNewPart<WorksheetPart>();
        var data = new SheetData();
        sheetPart.Worksheet = new Worksheet(data);

        // Every line is a row, blank lines too, so rows stay in step with the text.
        foreach (var line in pages.SelectMany(p => p))
        {
            var row = new Row();
            // A tab or two or more spaces end a cell; empty pieces stay so columns line up.
            foreach (var piece in Regex.Split(line, @"\t| {2,}"))
                row.Append(new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text(piece)) });
            data.Append(row);
        }

        workbook.Workbook.AppendChild(new Sheets(new Sheet
        {
            Id = workbook.GetIdOfPart(sheetPart),
            SheetId = 1,
            Name = "Sheet1",
        }));
        workbook.Workbook.Save();
    }
}
