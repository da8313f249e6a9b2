/*
 * Exposes subscriber management over HTTP under api/subscribers, with each action forwarding to
 * ISubscriberRepository and turning the outcome into a status code. The controller keeps no state
 * between requests beyond its injected dependencies, and each action awaits a single repository
 * call. Failures are mapped per action: listing, creating and deleting answer 400 with the
 * exception message, the single lookup answers 500 with fixed text, and update separates
 * ArgumentException (404) from other errors (500).
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.src.DTO.SubscriberDto;
using e_signature_dotnet.src.DTO.ViewUserDto;
using e_signature_dotnet.src.Services.SubscriberRepository;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System.Security.Claims;
namespace e_signature_dotnet.src.Controllers.SubscribersController
{
    /// <summary>
    /// The Authorize attribute applies to every action here, so unauthenticated requests are
    /// rejected before any action runs.
    /// </summary>
    [Route("api/subscribers")]
    [ApiController]
    [Authorize]
    public class SubscriberController : ControllerBase
    {
        private readonly DatabaseContext _dbcontext;
        private readonly ISubscriberRepository _subscriberRepository;

        public int Id { get; set; }

        /// <summary>
        /// Both dependencies are supplied by dependency injection for each request.
        /// </summary>
        public SubscriberController(DatabaseContext dbcontext, ISubscriberRepository subscriberRepository)
        {
            _subscriberRepository = subscriberRepository;
            _dbcontext = dbcontext;
        }

        /// <summary>
        /// This method used to get subscribers data with filter values.
        /// </summary>
        /// <param name="pageNo"></param>
        /// <param name="pageSize"></param>
        /// <param name="firstName"></param>
        /// <param name="lastName"></param>
        /// <param name="phoneNumber"></param>
        /// <param name="Email"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        [HttpGet("getAll")]
        public async Task<object> GetSubscribersAsync(int pageNo = 0, int pageSize = 10, string firstName = null, string lastName = null, string phoneNumber = null, string Email = null, string status = null)
        {
            // The repository result is returned as a plain object, so it is serialized as-is with
            // a 200 status. The paging defaults (page 0, size 10) and any null filters are passed
            // through unchanged.
            try
            {
                var subscribers = await _subscriberRepository.GetSubscribersAsync(pageNo, pageSize, firstName, lastName, phoneNumber, Email, status);
                return subscribers;
            }
            catch (Exception ex)
            {
                // Any exception, whatever its type, becomes a 400 carrying only the exception
                // message.
                return BadRequest(ex.Message);
            }
        }



        /// <summary>
        /// This method used to get a subscriber by id.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("{id}")]
        public async Task<ActionResult<ViewUserDto>> GetSubscriberByIdAsync(int id)
        {
            try
            {
                var subscriber = await _subscriberRepository.GetSubscriberByIdAsync(id);
                // A null from the repository is the only not-found signal and yields 404.
                // Exceptions go to the 500 branch below.
                if (subscriber == null)
                {
                    return NotFound("Subscriber not found");
                }

                return Ok(subscriber);
            }
            catch (Exception)
            {
                // The exception detail is dropped, and the caller sees only this fixed text.
                return StatusCode(500, "An error occurred while retrieving the subscriber.");
            }
        }

        /// <summary>
        /// This method used to post subscribers data with subscribers.
        /// </summary>
        /// <param name="subscriber"></param>
        /// <returns></returns>
        [HttpPost]

        public async Task<IActionResult> CreateSubscriberAsync([FromBody] SubscriberDto subscriber)
        {
            try
            {
                await _subscriberRepository.CreateSubscriberAsync(subscriber);
                return Ok("Subscriber created successfully.");
            }
            catch (Exception ex)
            {
                // The submitted DTO is echoed back in the error body, so the client can see which
                // payload was rejected.
                return BadRequest(new { Message = ex.Message, InvalidSubscriber = subscriber });
            }
        }


        /// <summary>
        /// This method used to update the user details.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="updatedSubscriber"></param>
        /// <returns></returns>
        [HttpPut("{id}")]
        public async Task<IActionResult> UpdateSubscriberAsync(int id, [FromBody] UpdateSubscriberDto updatedSubscriber)
        {
            try
            {
                var result = await _subscriberRepository.UpdateSubscriberAsync(id, updatedSubscriber);
                // A null result is treated as a failed update and answered with an empty 400.
                if (result != null)
                {
                    return Ok(new { Message = "Subscriber updated successfully.", Subscriber = result });
                }
                else
                {
                    return BadRequest();
                }

            }
            catch (ArgumentException ex)
            {
                // ArgumentException is reported as 404 with its message. This catch must come
                // before the general one, which would otherwise handle it.
                return NotFound(ex.Message);
            }
            catch (Exception ex)
            {
                return StatusCode(500, ex.Message);
            }
        }


        /// <summary>
        /// This method used to delete multiple subscribers.
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>  
        [HttpDelete]
        public async Task<IActionResult> DeleteMultipleSubscribersAsync([FromBody] List<int> ids)
        {
            try
            {
                // A null or empty body is rejected here, so the repository is never called with an
                // empty list.
                if (ids == null || ids.Count == 0)
                {
                    return BadRequest("No IDs provided for deletion.");
                }

                await this._subscriberRepository.DeleteMultipleSubscribersAsync(ids);
                return Ok("Deleted Successfully");
            }
            catch (Exception ex)
            {
                return BadRequest(ex.Message);
            }
        }


        /// <summary>
        /// The repository reports success as a bool: true gives 200 and false gives 409. This
        /// action has no catch, so any exception propagates out of it.
        /// </summary>
        [HttpPut("update-subscriber-status")]
        public async Task<object> UpdateSubscriberStatus(UpdateSubscriberStatusDto updateSubscriberStatus)
        {
            bool IsSubscriberUpdated = await _subscriberRepository.UpdateSubscriberStatus(updateSubscriberStatus);

            if (IsSubscriberUpdated)
            {
                return StatusCode(200, new { message = "User status has been updated" });
            }
            return StatusCode(409, new { message = "Soemthing went wrong" });
        }
    }



}
