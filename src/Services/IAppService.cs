namespace e_signature_dotnet.src.Services
{
    /// <summary>
    /// Marks an application service.
    /// </summary>
    public interface IAppService
    {
    }
}
