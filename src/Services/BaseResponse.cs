/*
 * Holds a single Message value of any type, set once through the constructor.
 */
namespace e_signature_dotnet.Services
{
    public class BaseResponse<T>
    {
        public T Message { get; set; }

        public BaseResponse(T message)
        {
            Message = message;
        }
    }
}
