using e_signature_dotnet.src.Configurations.Enums.CardEnums;

namespace e_signature_dotnet.src.Utils.PaymentCards
{
    public static class Card
    {
        // The card network from the number's leading digits (IIN ranges); anything else, or a number
        // that is not 13 to 19 digits, is UnKnownCardType.
        public static CardType FindCardType(string cardNumber)
        {
            if (string.IsNullOrEmpty(cardNumber) || cardNumber.Length < 13 || cardNumber.Length > 19 || !cardNumber.All(char.IsDigit))
                return CardType.UnKnownCardType;

            int two = int.Parse(cardNumber[..2]);
            int four = int.Parse(cardNumber[..4]);
            int three = int.Parse(cardNumber[..3]);

            if (cardNumber[0] == '4') return CardType.VisaCard;
            if ((two >= 51 && two <= 55) || (four >= 2221 && four <= 2720)) return CardType.MasterCard;
            if (two == 34 || two == 37) return CardType.AmericanExpress;
            if (four == 6011 || two == 65 || (three >= 644 && three <= 649)) return CardType.Discover;
            if (four >= 3528 && four <= 3589) return CardType.JCB;
            return CardType.UnKnownCardType;
        }
    }
}
