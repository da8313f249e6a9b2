/*
 * Defines a nested snapshot of a document for status updates: the document's own fields, its
 * workspace, its sender user, and its files, with each file holding its overlays. The classes are
 * plain data holders with no logic. Several fields start from defaults so that an object built
 * without them still has usable values: empty strings, a Sign authorization, the current UTC time
 * for Date and CreatedAt, and PageNo 1 for overlays.
 */
using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Entity;
using System;
using System.Collections.Generic;
using static e_signature_dotnet.src.Configurations.Enums.EventEnum;

namespace e_signature_dotnet.DTO.PublicDocumentDto
{
    public class DocumentStatusUpdateDocumentDTO
    {   
        public int Id { get; set; }  
        public Guid? Slug { get; set; }    
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Authorization is nullable but starts as FileAuthorizationType.Sign, so it is null only
        /// if a caller sets it to null.
        /// </summary>
        public FileAuthorizationType? Authorization { get; set; } = FileAuthorizationType.Sign;
        public DocumentType Type { get; set; }
        public DocumentStatus Status { get; set; }
        /// <summary>
        /// Date and CreatedAt get DateTime.UtcNow when the object is constructed. Assigning values
        /// copied from a stored document overwrites them.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.UtcNow;
        public bool IsDeleted { get; set; }
        public bool IsShared { get; set; }
        public ToWhome whome { get; set; }
        public SendingOptions SendingOption { get; set; }
        public string AttachmentVideo { get; set; } = string.Empty;
        public string AttachmentLink { get; set; } = string.Empty;
        public string EmailSubject { get; set; } = string.Empty;
        public string EmailMessage { get; set; } = string.Empty;
        public string ReferenceNummber { get; set; } = string.Empty;
        public string Certificate { get; set; } = string.Empty;
        public string MergerdFiles { get; set; } = string.Empty;
        public int? SenderId { get; set; }
        public int WorkspaceId { get; set; }
        public DateTime? RevisionDateTime { get; set; }
        public DateTime? DeclinedDateTime { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime? UpdatedAd { get; set; }
        public int? RequestTypeId { get; set; }

        /// <summary>
        /// Workspace, User and Files have no initializer, so they stay null until a caller fills
        /// them.
        /// </summary>
        public DocumentStatusUpdateWorkspaceDTO Workspace { get; set; }
        public DocumentStatusUpdateSenderUserDetailDto User { get; set; }
        public List<DocumentStatusUpdateFilesDTO> Files { get; set; }
    }

    /// <summary>
    /// Holds an organization's id, name and logo string.
    /// </summary>
    public class DocumentStatusUpdateOrganizationDTO
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Logo { get; set; }
    }

    public class DocumentStatusUpdateFilesDTO
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        public int Size { get; set; }
        /// <summary>
        /// FileContent has no default, unlike SignedFileContent, which starts empty, so FileContent
        /// may be null.
        /// </summary>
        public string FileContent { get; set; }
        public string SignedFileContent { get; set; } = string.Empty;
        /// <summary>
        /// Index is nullable but defaults to 0.
        /// </summary>
        public int? Index { get; set; } = 0;

        public int DocumentId { get; set; }
        public ICollection<DocumentStatusUpdateFileOverlaysDTO> Overlays { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAd { get; set; }
    }

    public class DocumentStatusUpdateFileOverlaysDTO
    {
        public int Id { get; set; }
        public OverlayTypes OverlayType { get; set; }
        public double PositionX { get; set; }
        public bool IsRequired { get; set; }
        public bool IsMultilines { get; set; }
        public double PositionY { get; set; }
        public string TextDescription { get; set; }
        public double Height { get; set; }
        public double Width { get; set; }
        public bool? IsChecked { get; set; }
        public DateTime? OverlayDate { get; set; }
        public string OverlayText { get; set; }
        public string Email { get; set; }
        public string Label { get; set; }
        public int? SignatureId { get; set; }
        /// <summary>
        /// PageNo defaults to 1 when it is not set.
        /// </summary>
        public int PageNo { get; set; } = 1;

        public int FileId { get; set; }
        /// <summary>
        /// AssigneeId and SignatureId are both nullable, so an overlay can exist with neither one
        /// set.
        /// </summary>
        public int? AssigneeId { get; set; }

        /// <summary>
        /// IpAddress starts as an empty string rather than null.
        /// </summary>
        public string IpAddress { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAd { get; set; }
    }

    public class DocumentStatusUpdateAssigneesDTO
    {
    }
}
