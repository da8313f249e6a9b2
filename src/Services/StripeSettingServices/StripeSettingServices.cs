/*
 * Reads and writes Stripe keys in the Settings table through the EF Core context, treating the
 * first row found as the one settings record. GetAllStripeSettingsAsync only reads that row.
 * GetStripeSettingsAsync writes it: with no row it inserts a new one, otherwise it overwrites the
 * keys and user id on the existing row and stamps the update time.
 */
using e_signature_dotnet.Configurations.DataAccess;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.DTO.StripeSettingDto;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.StripeSettingServices
{

    public class StripeSettingServices : IStripeSettingServices
    {
        private readonly DatabaseContext _context;
        public StripeSettingServices(DatabaseContext context)
        {
            _context=context;
        }

        public async Task<Setting> GetAllStripeSettingsAsync()
        {

            // Returns null when the Settings table has no rows, so callers must handle that case.
            var getStripe =await _context.Settings.FirstOrDefaultAsync();
            
            return getStripe;
        }

        public async Task<object> GetStripeSettingsAsync(int userId,ViewStripeSettingDto viewStripeSettingDto)
        {
            var getSettings =await _context.Settings.FirstOrDefaultAsync();
            // An empty table leads to an insert; UpdatedAd is left unset on this path.
            if(getSettings == null)
            {
                var setting=new Setting();
                setting.UserId = userId;
                setting.StripePublicKey = viewStripeSettingDto.StripePublicKey;
                setting.StripePrivateKey = viewStripeSettingDto.StripePrivateKey;

              _context.Settings.Add(setting);
              await _context.SaveChangesAsync();

              return setting;
            }
            else
            {
                getSettings.StripePrivateKey = viewStripeSettingDto.StripePrivateKey;
                getSettings.StripePublicKey = viewStripeSettingDto.StripePublicKey;
                getSettings.UserId = userId;
                // Only the update path records a timestamp, using UTC time.
                getSettings.UpdatedAd = DateTime.UtcNow;
                // Update marks every property as modified, so all columns are written back, not
                // just the four changed above.
                _context.Settings.Update(getSettings);
                await _context.SaveChangesAsync();

                return getSettings;
                
            }
        }
    }
}
