/*
 * Declares Stripe settings access. One call returns the Setting entity, and the other filters by
 * user id and view options, returning an untyped object.
 */
using e_signature_dotnet.DTO;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.PlanDto;
using e_signature_dotnet.src.DTO.StripeSettingDto;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Services.StripeSettingServices
{
    public interface IStripeSettingServices
    {
        Task<Setting> GetAllStripeSettingsAsync();
        Task<object> GetStripeSettingsAsync(int userId, ViewStripeSettingDto viewStripeSettingDto);
        
    }
}
