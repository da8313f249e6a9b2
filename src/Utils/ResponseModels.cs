/*
 * Builds response bodies on Response<T>, which holds one Message of any type. ErrorResponse,
 * ErrorModel, Bad and SuccessModel<T> add only a name, SuccessModel<T1, T2> adds Data, and
 * CodeMessageResponse adds Code. ValidationResponseDto stands apart and holds Errors in place of a
 * Message.
 */
namespace e_signature_dotnet.Utils
{
    // Bodies that actions send beside or instead of a ResponseType: a message, and data where given.
    public class Response<T>
    {
        public T Message { get; set; }

        public Response(T message)
        {
            Message = message;
        }
    }

    public class ErrorResponse<T> : Response<T>
    {
        public ErrorResponse(T message) : base(message) { }
    }

    public class ErrorModel<T> : Response<T>
    {
        public ErrorModel(T message) : base(message) { }
    }

    public class Bad<T> : Response<T>
    {
        public Bad(T message) : base(message) { }
    }

    public class SuccessModel<T> : Response<T>
    {
        public SuccessModel(T message) : base(message) { }
    }

    /// <summary>
    /// The message and the data take separate types; for example, SuccessModel&lt;string, int&gt;
    /// holds a string Message and an int Data.
    /// </summary>
    public class SuccessModel<T1, T2> : Response<T1>
    {
        public T2 Data { get; set; }

        public SuccessModel(T1 message, T2 data) : base(message)
        {
            Data = data;
        }
    }

    public class CodeMessageResponse<TCode, TMessage> : Response<TMessage>
    {
        public TCode Code { get; set; }

        public CodeMessageResponse(TCode code, TMessage message) : base(message)
        {
            Code = code;
        }
    }

    /// <summary>
    /// This class does not derive from Response&lt;T&gt;, so it has no Message property, only
    /// Errors.
    /// </summary>
    public class ValidationResponseDto<T>
    {
        public T Errors { get; set; }

        public ValidationResponseDto(T errors)
        {
            Errors = errors;
        }
    }
}
