/*
 * Bulk sending from a template: a sample sheet and the role list come from the template id, an
 * uploaded file goes to ProcessFile, the only synchronous member, and ProcessTemplates runs with
 * the client IP.
 */
using e_signature_dotnet.DTO.BulkTemplateDto;
using e_signature_dotnet.Utils;
using e_signature_dotnet.src.DTO.BulkTemplateDto;

namespace e_signature_dotnet.src.Repositories.BulkTemplatesRepositories;

public interface IBulkTemplateRepo
{
    Task<ResponseType> DownloadSampleSheet(int templateId);
    Task<ResponseType> GetTemplateRoles(int templateId);
    ResponseType ProcessFile(ProcessFileDto processFileDto);
    Task<ResponseType> ProcessTemplates(ProcessTemplateDto processTemplateDto, string clientIp);
}
