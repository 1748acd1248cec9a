/*
 * Maps each conversion target to its output file extension and the name shown to users.
 */
namespace InstantConvertPro.Core;

/// <summary>File extension and display name for each conversion target.</summary>
public static class ConversionTargetExtensions
{
    /// <summary>
    /// Both switches throw ArgumentOutOfRangeException for any value outside the four defined
    /// targets.
    /// </summary>
    public static string Extension(this ConversionTarget t) => t switch
    {
        ConversionTarget.Word => ".docx",
        ConversionTarget.Excel => ".xlsx",
        ConversionTarget.PowerPoint => ".pptx",
        ConversionTarget.SearchablePdf => ".pdf",
        _ => throw new ArgumentOutOfRangeException(nameof(t)),
    };

    public static string DisplayName(this ConversionTarget t) => t switch
    {
        ConversionTarget.Word => "Word",
        ConversionTarget.Excel => "Excel",
        ConversionTarget.PowerPoint => "PowerPoint",
        ConversionTarget.SearchablePdf => "Searchable PDF",
        _ => throw new ArgumentOutOfRangeException(nameof(t)),
    };
}
