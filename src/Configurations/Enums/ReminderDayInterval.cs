/*
 * Reminder intervals: Never 0, Everyday 1, ThreeDays 2, SevenDays 3, Default 4. The last three
 * have no Display name.
 */
using System.ComponentModel.DataAnnotations;

namespace e_signature_dotnet.Configurations.Enums {
    public enum ReminderDayInterval
    {
        [Display(Name = "Never")]
         Never,
         
         [Display(Name = "Everyday")]
         Everyday,
         
         ThreeDays,
         SevenDays,

         Default
    }
}
