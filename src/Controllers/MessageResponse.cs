namespace e_signature_dotnet.src.Controllers
{
    public class MessageResponse<T>
    {
        public T Message { get; set; }

        public MessageResponse(T message)
        {
            Message = message;
        }
    }
}
