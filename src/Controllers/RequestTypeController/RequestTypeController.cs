/*
 * Provides authenticated create, read, update and delete endpoints for request types under
 * api/typerequest, each delegating to the injected request-type service. Most actions use the
 * service result's StatusCode as the HTTP status and send the whole result as the body, and they
 * turn exceptions into a 500 carrying { message }. The list action differs: it returns the service
 * result as a plain object, and on failure it returns a ResponseType whose StatusCode field is
 * 500.
 */
using e_signature_dotnet.src.DTO.TypeRequestDto;
using e_signature_dotnet.src.Models;
using e_signature_dotnet.Repositories;
using e_signature_dotnet.src.Repositories;
using e_signature_dotnet.src.Services.TypeRequestServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Security.Claims;
using e_signature_dotnet.DTO;
using e_signature_dotnet.Utils;

namespace e_signature_dotnet.src.Controllers.RequestTypeController
{
        [Route("api/typerequest")]
        [ApiController]
        [Authorize]
        public class RequestTypeController : ControllerBase
        {
            private readonly IRequestTypeServices _requestTypeService;

            public RequestTypeController(IRequestTypeServices requestTypeService)
            {
                _requestTypeService = requestTypeService;
            }

            /// <summary>
            /// Listing is a POST, so the GetRequestTypeViewDto arrives in the request body.
            /// </summary>
            [HttpPost("getall")]
            public async Task<object> GetRequestTypesAsync(GetRequestTypeViewDto dto)
            {
                try
                {
                    var result= await _requestTypeService.GetRequestTypesAsync(dto);
                    return result;
                }
                catch (Exception ex)
                {
                    // The 500 is set only inside the returned ResponseType object; no
                    // StatusCode(...) result is built here, unlike the other actions.
                    return new e_signature_dotnet.Utils.ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.Message };
                }
            }

        /// <summary>
        /// id comes from the route, e.g. GET api/typerequest/7 asks the service for request type 7.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetRequestTypeById(int id)
        {
            try
            {
                var requestType = await _requestTypeService.GetRequestTypeByIdAsync(id);
                return StatusCode(requestType.StatusCode, requestType);
            }
            catch (Exception ex)
            {
                // Only the message is sent back, as { message }; the ResponseType just carries the
                // 500 code and text. The same pattern repeats in the actions below.
                var response = new e_signature_dotnet.Utils.ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.Message };
                return StatusCode(response.StatusCode, new { message = response.Message });
            }
        }


        [HttpPost]
            public async Task<IActionResult> CreateRequestTypeAsync([FromBody] RequestTypeDto requestType)
            {
            try
            {
                var requestTypeModel = await _requestTypeService.CreateRequestTypeAsync(requestType);
                return StatusCode(requestTypeModel.StatusCode, requestTypeModel);
            }
            catch (Exception ex)
            {
                var response = new e_signature_dotnet.Utils.ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.Message };
                return StatusCode(response.StatusCode, new { message = response.Message });
            }
        }

            /// <summary>
            /// Declared to return object, but each path returns a StatusCode(...) result, which
            /// ASP.NET Core executes as an action result.
            /// </summary>
            [HttpPut("{id}")]
            public async Task<object> UpdateRequestTypeAsync(int id, [FromBody] RequestTypeDto requestType)
            {
            try
            {
                var res = await _requestTypeService.UpdateRequestTypeAsync(id, requestType);
                return StatusCode(res.StatusCode, res);
            }
            catch (Exception ex)
            {
                var response = new e_signature_dotnet.Utils.ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.Message };
                return StatusCode(response.StatusCode, new { message = response.Message });
            }
        }

            /// <summary>
            /// An absent or empty id list is rejected with 400 before the service is called, so the
            /// service always gets at least one id.
            /// </summary>
            [HttpDelete]
            public async Task<IActionResult> DeleteMultipleRequestType(List<int> ids)
            {
            try
            {
 
                if (ids == null || ids.Count == 0)
                {
                    return BadRequest("No RequestType provided for deletion.");
                }

                var result = await _requestTypeService.DeleteMultipleRequestTypeAsync(ids);

                return StatusCode(result.StatusCode, result);
            }
            catch (Exception ex)
            {
                var response = new e_signature_dotnet.Utils.ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.Message };
                return StatusCode(response.StatusCode, new { message = response.Message });
            }
        }
    }
}
