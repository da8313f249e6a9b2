/*
 * Tells which side of an exchange a party is on; Sender is 0 and is the default.
 */
using System.ComponentModel.DataAnnotations;


namespace e_signature_dotnet.src.Configurations.Enums;

public enum SenderOrReciever
{
    [Display(Name = "Sender")] Sender,
    [Display(Name = "Reciver")] Reciver
}
