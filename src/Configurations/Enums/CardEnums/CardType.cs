/*
 * Card brands without Display labels, so their text form is the member name; UnKnownCardType is
 * value 5.
 */
namespace e_signature_dotnet.src.Configurations.Enums.CardEnums;

public enum CardType
{
    MasterCard,
    VisaCard,
    AmericanExpress,

    Discover,

    JCB,
    UnKnownCardType
}
