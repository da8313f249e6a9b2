using System.Collections.Generic;
using e_signature_dotnet.DTO;

namespace e_signature_dotnet.EmailTemplates
{
    /// <summary>
    /// The mail that carries a copy of a document to a recipient: the recipient-list mail of
    /// NotifyRecipientTemplate. workSpaceEmail is not shown.
    /// </summary>
    public class DocInitiatedTemplate
    {
        public string GetTemplate(string orgName, string docTitle, List<NewRecipientDto> recipients, string fromUserName, string fromWorkspaceName, string orgLogo, string workSpaceEmail)
        {
            return NotifyRecipientTemplate.GetTemplate(orgName, docTitle, recipients, fromUserName, fromWorkspaceName, orgLogo);
        }
    }
}
