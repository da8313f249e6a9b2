/*
 * Staff list rows and create and update bodies. Rows show role and invitation status as text.
 * Creation carries an int RoleId and an email, while updates carry a nullable RoleId and no email.
 */
namespace e_signature_dotnet.src.DTO.StaffManagementDto
{
    public class GetStaffManagementDto
    {
        public int Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string UserRole { get; set; }
        public string InvitationStatus { get; set; }
        public string RoleName { get; set; }
        /// <summary>
        /// Nullable, so a staff row can have no role id.
        /// </summary>
        public int? RoleId { get; set; }
    }

    public class CreateStaffManagmentDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public int RoleId { get; set; }
    }

    public class UpdateStaffManagmentDto
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public int? RoleId { get; set; }
    }
}
