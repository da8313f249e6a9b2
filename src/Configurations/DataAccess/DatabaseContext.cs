using e_signature_dotnet.Configurations.Enums;
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Models;
using Microsoft.EntityFrameworkCore;
using File = e_signature_dotnet.Models.File;

namespace e_signature_dotnet.Configurations.DataAccess;

// Base class written in full: a namespace e_signature_dotnet.DbContext would shadow it.
public class DatabaseContext : Microsoft.EntityFrameworkCore.DbContext
{
    public DatabaseContext(DbContextOptions<DatabaseContext> options) : base(options)
    {
    }

    public DbSet<User> Users { get; set; }
    public DbSet<Organization> Organizations { get; set; }
    public DbSet<Workspace> Workspaces { get; set; }
    public DbSet<UserWorkspace> UserWorkspaces { get; set; }
    public DbSet<UserRole> UserRole { get; set; }
    public DbSet<Role> Roles { get; set; }
    public DbSet<Permission> Permissions { get; set; }
    public DbSet<PermissionName> PermissionNames { get; set; }
    public DbSet<Document> Documents { get; set; }
    public DbSet<Assignee> Assignees { get; set; }
    public DbSet<Overlay> Overlays { get; set; }
    public DbSet<File> Files { get; set; }
    public DbSet<FileLink> FileLinks { get; set; }
    public DbSet<Attachment> Attachments { get; set; }
    public DbSet<Signature> Signatures { get; set; }
    public DbSet<DocumentHistory> DocumentHistories { get; set; }
    public DbSet<DocumentSetting> DocumentSettings { get; set; }
    public DbSet<Activity> Activities { get; set; }
    public DbSet<Notification> Notifications { get; set; }
    public DbSet<Plan> Plans { get; set; }
    public DbSet<Payment> Payments { get; set; }
    public DbSet<BillingInfo> billingInfos { get; set; }
    public DbSet<Setting> Settings { get; set; }
    public DbSet<Group> Groups { get; set; }
    public DbSet<Message> Messages { get; set; }
    public DbSet<CoverImage> CoverImages { get; set; }
    public DbSet<BlacklistedToken> BlacklistedTokens { get; set; }
    public DbSet<OtpCode> OtpCodes { get; set; }
    public DbSet<PolicyCondition> PolicyConditions { get; set; }
    public DbSet<RequestType> RequestTypes { get; set; }
    public DbSet<RequestTypeWorkspace> RequestTypeWorkspaces { get; set; }
    public DbSet<OrganizationCardIndexing> organizationCardIndexings { get; set; }
    public DbSet<DocChat> DocChats { get; set; }
    public DbSet<DocChatMessage> DocChatMessages { get; set; }
    public DbSet<DocChatParticipant> DocChatParticipants { get; set; }
    public DbSet<RenewalRequest> RenewalRequests { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.Entity<User>(user =>
        {
            user.HasOne(u => u.UserRole).WithMany().HasForeignKey(u => u.UserRoleId);
            user.HasOne(u => u.Role).WithMany().HasForeignKey(u => u.RoleId);
            user.HasMany(u => u.Roles).WithOne().HasForeignKey(r => r.UserId);
            user.HasOne(u => u.Billing).WithOne().HasForeignKey<BillingInfo>(b => b.UserId);
            user.HasMany(u => u.Organizations).WithOne(o => o.User).HasForeignKey(o => o.UserId);
        });

        // Workspace members are the users that have a UserWorkspace row for it.
        modelBuilder.Entity<Workspace>()
            .HasMany(w => w.Users)
            .WithMany()
            .UsingEntity<UserWorkspace>(
                r => r.HasOne(uw => uw.User).WithMany(u => u.UserWorkspaces).HasForeignKey(uw => uw.UserId),
                l => l.HasOne(uw => uw.Workspace).WithMany(w => w.UserWorkspaces).HasForeignKey(uw => uw.WorkspaceId),
                j => j.HasKey(uw => uw.Id));

        modelBuilder.Entity<Document>(document =>
        {
            // Soft delete: the trash and restore code reads deleted rows with IgnoreQueryFilters().
            document.HasQueryFilter(d => !d.IsDeleted);
            document.HasOne(d => d.Creator).WithMany().HasForeignKey(d => d.CreatorId);
            document.HasOne(d => d.Initiator).WithMany().HasForeignKey(d => d.InitiatorId);
            document.HasOne(d => d.User).WithMany().HasForeignKey(d => d.SenderId);
            document.HasOne(d => d.UpdatedBy).WithMany().HasForeignKey(d => d.UpdatedById);
            document.HasOne(d => d.DeletedBy).WithMany().HasForeignKey(d => d.DeletedById);
            document.HasOne(d => d.DocumentSetting).WithOne(s => s.Document).HasForeignKey<DocumentSetting>(s => s.DocumentId);
            document.HasOne(d => d.Group).WithOne(g => g.Document).HasForeignKey<Group>(g => g.DocumentId);
            document.HasMany(d => d.documentHistories).WithOne().HasForeignKey(h => h.DocumentId);
        });

        modelBuilder.Entity<Assignee>().HasOne(a => a.User).WithMany().HasForeignKey("UserId");
        // Deleting a document (trash) or its assignees keeps these rows and clears their link.
        modelBuilder.Entity<Notification>().HasOne(n => n.Document).WithMany().HasForeignKey(n => n.DocumentId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<Message>().HasOne(m => m.Assignee).WithMany().HasForeignKey(m => m.AssigneeId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<DocChatParticipant>().HasOne(p => p.Assignee).WithMany().HasForeignKey(p => p.AssigneeId).OnDelete(DeleteBehavior.SetNull);
        modelBuilder.Entity<File>().HasOne(f => f.Assignee).WithMany().HasForeignKey("AssigneeId");
        modelBuilder.Entity<DocumentHistory>().HasOne(h => h.Assignee).WithMany().HasForeignKey("AssigneeId");

        // Rows no endpoint creates.
        modelBuilder.Entity<UserRole>().HasData(
            new UserRole { Id = 1, Name = "User" },
            new UserRole { Id = 2, Name = "User Staff" },
            new UserRole { Id = 3, Name = "Admin" },
            new UserRole { Id = 4, Name = "Admin Staff" },
            new UserRole { Id = 5, Name = "GuestUser" });

        // Names as LookupsController orders them.
        modelBuilder.Entity<PermissionName>().HasData(
            new PermissionName { Id = 1, Name = "Dashboard", IsAdmin = false },
            new PermissionName { Id = 2, Name = "Templates", IsAdmin = false },
            new PermissionName { Id = 3, Name = "Documents", IsAdmin = false },
            new PermissionName { Id = 4, Name = "Revision/Decline Requests", IsAdmin = false },
            new PermissionName { Id = 5, Name = "Trash", IsAdmin = false },
            new PermissionName { Id = 6, Name = "Organizations", IsAdmin = false },
            new PermissionName { Id = 7, Name = "Workspaces", IsAdmin = false },
            new PermissionName { Id = 8, Name = "Roles and Permissions", IsAdmin = false },
            new PermissionName { Id = 9, Name = "Reporting", IsAdmin = false },
            new PermissionName { Id = 10, Name = "Billings", IsAdmin = false },
            new PermissionName { Id = 11, Name = "Profile", IsAdmin = false },
            new PermissionName { Id = 12, Name = "Dashboard", IsAdmin = true },
            new PermissionName { Id = 13, Name = "Subscribers", IsAdmin = true },
            new PermissionName { Id = 14, Name = "Memberships", IsAdmin = true },
            new PermissionName { Id = 15, Name = "Staff Management", IsAdmin = true },
            new PermissionName { Id = 16, Name = "Payments", IsAdmin = true },
            new PermissionName { Id = 17, Name = "Stripe Settings", IsAdmin = true },
            new PermissionName { Id = 18, Name = "Profile", IsAdmin = true });

        // One plan per billing period; admins change prices through PUT api/plans.
        modelBuilder.Entity<Plan>().HasData(
            new Plan { Id = 1, Name = "Monthly", Price = 10m, Type = PlanType.Monthly, CreatedAt = new DateTime(2025, 1, 1) },
            new Plan { Id = 2, Name = "Yearly", Price = 100m, Type = PlanType.Yearly, CreatedAt = new DateTime(2025, 1, 1) });

        // The cover catalogue the profile offers; pictures are a blank placeholder under wwwroot/.
        modelBuilder.Entity<CoverImage>().HasData(
            new CoverImage { Id = 1, ImageType = CoverImageType.Gradient, Image = "/images/cover-placeholder.png" },
            new CoverImage { Id = 2, ImageType = CoverImageType.Texture, Image = "/images/cover-placeholder.png" },
            new CoverImage { Id = 3, ImageType = CoverImageType.Color, Color = "#1E88E5" },
            new CoverImage { Id = 4, ImageType = CoverImageType.Color, Color = "#43A047" });
    }
}
