namespace e_signature_dotnet.DTO.BulkTemplateDto
{
    // One recipient of one row: the template role (the assignee's label) and who fills it.
    public class MyContactDto
    {
        public string Role { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string Email { get; set; }
    }
}
