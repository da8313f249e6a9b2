/*
 * Paging, date range, name, status and reminder filters for document list queries. FilterDto holds
 * the sort and filter fields that the other list requests inherit.
 */
using System;

namespace e_signature_dotnet.DTO;

using e_signature_dotnet.Configurations.Enums;

public class FilterDto
{
    public string? SortBy { get; set; }
    public string? FilterBy { get; set; }
    public SortOrder? Order { get; set; } 
    = SortOrder.None;
}

public class GetDocumentViewDto : FilterDto
{
    public int PageNo { get; set; }
    /// <summary>
    /// Omitting PageSize gives 10; omitting PageNo gives 0.
    /// </summary>
    public int PageSize { get; set; } = 10;
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public string? Name { get; set; }
    public DocumentStatus? Status { get; set; }
    public ReminderDayInterval ReminderInterval { get; set; }
        = ReminderDayInterval.Default;
}
