namespace e_signature_dotnet.Utils
{
    // Shared constants; LookupsController imports it with `using static`.
    public static class StaticData
    {
    }
}
