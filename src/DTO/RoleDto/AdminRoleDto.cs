/*
 * Admin role bodies. A role is read with its create, update, delete and view flags for each
 * permission, created from a list of permission ids, and updated with one flag set for each
 * permission name.
 */
namespace e_signature_dotnet.src.DTO.RoleDto
{
    // Admin roles (AdminRoleService).
    public class GetAdminRoleDto
    {
        public int Id { get; set; }
        public string RoleName { get; set; }
        public DateTime CreatedAt { get; set; }
        /// <summary>
        /// Not initialized, so it is null until filled.
        /// </summary>
        public List<GetPermissionsDto> PermissionNameList { get; set; }
    }

    public class GetPermissionsDto
    {
        public int PermissionId { get; set; }
        public int PermissionNameId { get; set; }
        public string PermissionName { get; set; }
        public bool IsCreate { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsDelete { get; set; }
        public bool IsView { get; set; }
    }

    public class CreateAdminRoleDto
    {
        public string Name { get; set; }
        /// <summary>
        /// Create takes bare ids with no flags, while update takes one flag set per
        /// PermissionNameId.
        /// </summary>
        public List<int> PermissionIdList { get; set; }
    }

    public class UpdateAdminRoleDto
    {
        public string Name { get; set; }
        public List<UpdateAdminPermissionDto> PermissionIdList { get; set; }
    }

    public class UpdateAdminPermissionDto
    {
        public int PermissionNameId { get; set; }
        public bool IsCreate { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsDelete { get; set; }
        public bool IsView { get; set; }
    }
}
