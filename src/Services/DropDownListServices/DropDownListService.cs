/*
 * Wraps the drop-down list repository and turns its results into ResponseType values carrying HTTP
 * status codes. GetRoles builds the response itself: a non-empty list gives 200, an empty list
 * gives 404, and any exception gives 500 with the exception message. GetRequestTypes passes the
 * repository's own ResponseType straight through and adds only the 500 case for exceptions.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Repositories.DropDownListRepositories;
using e_signature_dotnet.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

using System;
using System.Threading.Tasks;

namespace e_signature_dotnet.src.Services.DropDownListServices
{
    public class DropDownListService : IDropDownListService
    {
        /// <summary>
        /// Injected repository and the only data source for both methods; the service keeps no
        /// other state.
        /// </summary>
        private readonly IDropDownListRepo _dropDownListRepo;

        public DropDownListService(IDropDownListRepo dropDownListRepo)
        {
            _dropDownListRepo = dropDownListRepo;
        }

        public async Task<ResponseType> GetRoles()
        {
            try
            {
                var roles = await _dropDownListRepo.GetRolesAsync();
                // A count of zero yields 404 rather than 200 with an empty list; a null result
                // would throw on Count and be reported as a 500 by the catch below.
                if (roles.Count > 0)
                {
                    return new ResponseType()
                    {
                        StatusCode = StatusCodes.Status200OK,
                        Message = "Data found.",
                        Data = roles
                    };
                }
                else
                {
                    return new ResponseType()
                    {
                        StatusCode = StatusCodes.Status404NotFound,
                        Message = "Data not found.",
                    };
                }
            }
            catch (Exception ex)
            {
                return new ResponseType()
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }


        public async Task<ResponseType> GetRequestTypes(string type, int documentId)
        {
            try
            {
                // The repository already returns a complete ResponseType, so its status code,
                // message and data reach the caller unchanged.
                var roles = await _dropDownListRepo.GetRequestTypes(type, documentId);

                return roles;
            }
            catch (Exception ex)
            {
                return new ResponseType()
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.Message
                };
            }
        }
    }
}
