/*
 * Paging, date range and name filter for template lists, on top of the inherited sort fields.
 */
using System;

namespace e_signature_dotnet.DTO;

public class GetTemplateViewDto : FilterDto
{
    public int PageNo { get; set; }
    public int PageSize { get; set; } = 10;
    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    public string? Name { get; set; }
}
