namespace e_signature_dotnet.Utils
{
    // Named by LookupsController's `using static`; it holds nothing that the code reads.
    public static class StaticData
    {
    }
}
