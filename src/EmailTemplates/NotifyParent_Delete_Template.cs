/*
 * Returns a notification body in which every {{orgName}} marker of its literal is swapped for the
 * orgName argument; nothing is kept between calls.
 */
using System; 
namespace e_signature_dotnet.src.EmailTemplates;


public static class NotifyParent_Delete_Template
{
    public static string GetTemplate(string OrgnaizationName , string userName , string orgName)
    {
       string notifyUserForApproval = @"" ;
       notifyUserForApproval = notifyUserForApproval.Replace("{{orgName}}" , orgName);
        return notifyUserForApproval;
    }
}
