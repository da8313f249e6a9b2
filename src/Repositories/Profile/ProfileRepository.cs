/*
 * Builds a ResponseType by copying every name yielded by ExpressTimeZone.AllTimezones() into a
 * list and returning it with a 200 status. Any exception thrown in the try block is caught and
 * turned into a 500 response that carries the exception's message.
 */
using System.Net;
using e_signature_dotnet.src.DTO;
using e_signature_dotnet.Utils;
using ExpressTimezone;
namespace e_signature_dotnet.Repositories.Profile
{
    public class ProfileRepository : IProfileRepository
    {
        public async Task<ResponseType> UpdateTimezone(TimezoneSetDto timezoneSetDto)
        {
            ResponseType response = new ResponseType();
            try
            {
                List<string> lstTimezone = new List<string>();
                foreach (var item in ExpressTimeZone.AllTimezones())
                {
                    lstTimezone.Add(item);
                }
                response.StatusCode = (int)HttpStatusCode.OK;
                response.Message = "Timezone updated successfully.";
                response.Data = lstTimezone;
                return response;
            }
            catch (Exception ex)
            {
                // Data is not assigned on this path, so the caller gets only the status code and
                // message.
                response.StatusCode = (int)HttpStatusCode.InternalServerError;
                response.Message = ex.Message;
                return response;
            }
        }
    }
}
