// Replacement of part of the maker's framework (QuaraNo.Cms.Models): upload model base.
namespace QuaraNo.Cms.Models;

/// <summary>Base of a file uploaded for later use.</summary>
public class TemporaryUploadedFileModel
{
}
