/*
 * Describes the request for processing a template in bulk: a template id and name, the files it
 * covers with their overlays, and contacts as a list of lists of MyContactDto. Each file's
 * overlays carry optional placement, type, value and signature fields. They are all nullable, so a
 * client may send only the fields it has.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.DTO.BulkTemplateDto
{
    public class ProcessTemplateDto
    {
        [Required]
        public int TemplateId { get; set; }
        [Required]
        public string TemplateName { get; set; }
        [Required]
        public List<MyFilesDto> Files { get; set; }
        /// <summary>
        /// Contacts starts as an empty outer list, so leaving the field out gives an empty list
        /// rather than null.
        /// </summary>
        [Required]
        public List<List<MyContactDto>> Contacts { get; set; } = new();
    }

    public class MyFilesDto
    {
        [Required]
        public int Id { get; set; }
        public List<FileOverlayDto> Overlays { get; set; }
    }

    public class FileOverlayDto
    {
         public int? Id { get; set; }
        public string? Email { get; set; }
        public int? OverlayType { get; set; }
        public bool? IsChecked { get; set; }
        public bool? IsRequired { get; set; }
        public string? Label { get; set; }
        public bool? IsMultilines { get; set; }
        public int? PageNo { get; set; }
        public double? PositionX { get; set; }
        public double? PositionY { get; set; }
        public string? TextDescription { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        public DateTime? OverlayDate { get; set; }
        public string? OverlayText { get; set; }
        public int? SignatureId { get; set; }
        public OverlaySignattureDto Signature { get; set; }
    }
    /// <summary>
    /// Holds a signature reference as an optional id and image string.
    /// </summary>
    public class OverlaySignattureDto
    {
        public int? Id { get; set; }
        public string? Image { get; set; }
    }
}
