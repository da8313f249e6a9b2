/*
 * Carries a document chat between layers. A chat holds its participant list and its message list.
 * Each participant may carry a nested assignee with name and email, and each message records its
 * sender, read state and text. Records link by integer ids: DocChatId on participants and messages
 * points back to the chat's Id. Neither list has an initializer, so both are null unless assigned.
 */
using System;
using System.Collections.Generic;

namespace e_signature_dotnet.DTO;

public class DocChatCustomDto
{
    public int Id { get; set; }
    public string? Title { get; set; }
    public int ChatType { get; set; }
    public int DocumentId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public List<DocChatCustomParticipantDto> DocChatParticipants { get; set; }
    public List<DocChatCustomMessageDto> DocChatMessages { get; set; }
}

public class DocChatCustomParticipantDto
{
    public int Id { get; set; }
    public int DocChatId { get; set; }
    /// <summary>
    /// Unlike the chat's own DocumentId, these two ids are nullable, so a participant may have
    /// neither.
    /// </summary>
    public int? DocumentId { get; set; }
    public int? AssigneeId { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public AssigneeCustomDto? Assignee { get; set; }
}

public class AssigneeCustomDto
{
    public int Id { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    
}



public class DocChatCustomMessageDto
{
    public int Id { get; set; }
    public int DocChatId { get; set; }
    public int SenderId { get; set; }
    public string? SenderName { get; set; }
    public bool IsRead { get; set; }
    public string? SentFrom { get; set; }
    public string? MessageText { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}
