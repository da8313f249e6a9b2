/*
 * Paging and name filter for request type lists, plus a RequestMode and the inherited sort fields.
 */
using System;

namespace e_signature_dotnet.DTO;

using e_signature_dotnet.Configurations.Enums;

public class GetRequestTypeViewDto : FilterDto
{
    public int PageNo { get; set; }
    public int PageSize { get; set; } = 10;
    public string? Name { get; set; }
    public RequestMode Type { get; set; }
}
