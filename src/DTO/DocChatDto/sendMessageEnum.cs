/*
 * Chat target choices, Individual 0 and Group 1, matching ChatTypeEnum's numbering.
 */
namespace e_signature_dotnet.DTO.DocChatDto
{
    public enum SendMessageEnum
    {
        Individual,
        Group,
    }
}
