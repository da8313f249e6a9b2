/*
 * Declares subscriber persistence: a paged, filtered list, lookup as ViewUserDto, create, update
 * returning the User entity, bulk delete and a status change.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.SubscriberDto;
using e_signature_dotnet.src.DTO.ViewUserDto;

namespace e_signature_dotnet.src.Services.SubscriberRepository
{
    public interface ISubscriberRepository
    {
        /// <summary>
        /// Paged query in which every text filter is nullable.
        /// </summary>
        Task<object> GetSubscribersAsync(int pageNo, int pageSize, string? firstName, string? lastName, string? phoneNumber, string? Email, string? status);
        Task<ViewUserDto?> GetSubscriberByIdAsync(int id);
        Task CreateSubscriberAsync(SubscriberDto subscriber);
        /// <summary>
        /// The nullable result allows a null return.
        /// </summary>
        Task<User?> UpdateSubscriberAsync(int id, UpdateSubscriberDto updatedSubscriber);
        Task DeleteMultipleSubscribersAsync(List<int> ids);

        Task<bool> UpdateSubscriberStatus(UpdateSubscriberStatusDto updateSubscriberStatus);
    }
}
