/*
 * Signs a user in by e-mail and password and returns an ExpandoObject holding a status code, a
 * message and, on success, data. Login rejects unknown or blocked users, checks the password, then
 * checks the status of the parent account. Accounts with e-mail authentication need two calls. The
 * first call stores and mails a six-digit code along with a token. The second call sends both
 * back, and Login checks them and their age before issuing a JWT. AdminLogin filters by role and
 * then hands off to Login.
 */
using System.Dynamic;
using BCrypt.Net;
using e_signature_dotnet.DTO.Auth;
using e_signature_dotnet.EmailTemplates;
using e_signature_dotnet.src.Configurations.Enums;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace e_signature_dotnet.src.Services.Auth;

public partial class GetLogin : ControllerBase, IGetLogin
{
	public async Task<ExpandoObject> Login(LoginDto request)
	{
		dynamic response = new ExpandoObject();

		var user = await _context.Users
			.Include(r => r.UserRole)
			.Include(u => u.Organizations)
			.FirstOrDefaultAsync(u => u.Email == request.Email);

		if (user == null)
		{
			response.StatusCode = 401;
			response.message = "Invalid email or password.";
			return response;
		}
		if (user.Status == UserStatus.Blocked)
		{
			response.StatusCode = 403;
			response.message = "Your account is blocked, please contact at support@signing-desk.example.";
			return response;
		}

		// The status that governs sign-in is the parent's when ParentId is set, otherwise the
		// user's own; a user with ParentId 7 is checked against user 7.
		var userParentId = user?.ParentId != null ? user?.ParentId : user?.Id;
		var usr = await _context.Users.FindAsync(userParentId);

		// Verify uses a SHA384 pre-hash without enhanced entropy, so stored hashes must have been
		// made with the same settings or every check fails.
		var isPasswordValid = BCrypt.Net.BCrypt.Verify(request.Password, user.Password, enhancedEntropy: false, hashType: HashType.SHA384);
		if (!isPasswordValid)
		{
			response.StatusCode = 401;
			response.message = "Invalid email or password.";
			return response;
		}

		if (usr.Status != UserStatus.Active)
		{
			response.StatusCode = 403;
			response.message = "Unable to login, please contact at support@signing-desk.example.";
			return response;
		}

		// The acceptance flag is recomputed from whether any PolicyConditions row exists for this
		// user, then saved.
		var isCorePolicyConditionsAccepted = await _context.PolicyConditions.AnyAsync(pc => pc.UserId == user.Id);
		user.IsAcceptedPolicyConditions = isCorePolicyConditionsAccepted;
		await _context.SaveChangesAsync();

		if (user.IsEmailAuth)
		{
			// When both the code and the token are present, this is the second step. When either
			// is empty, a fresh code and token are issued, replacing any earlier pair.
			if (request.OtpCode != string.Empty && request.Token != string.Empty)
			{
				if (user.OtpCode != request.OtpCode)
				{
					response.StatusCode = 409;
					response.message = "Invalid otp code!";
					return response;
				}

				if (user.TempToken != request.Token)
				{
					response.StatusCode = 409;
					response.message = "Invalid token!";
					return response;
				}

				var isOtpCodeValid = IsOtpCodeValid(user);
				if (!isOtpCodeValid)
				{
					response.StatusCode = 409;
					response.message = "OTP code has been expired!";
					return response;
				}

				// Clearing the code, token and timestamp makes each pair single-use.
				user.OtpCode = string.Empty;
				user.TempToken = string.Empty;
				user.OtpGeneratedTimestamp = null;

				await SetLastSessionResetDateAsync(user);
				user.LastAccessAt = DateTime.UtcNow;

				await _context.SaveChangesAsync();

				var result = _jwtToken.GenerateToken(user, 1);

				response.StatusCode = 200;
				response.message = "Logged in successfully.";
				response.data = new { user.FirstName, user.LastName, user.Email, user.AccountType, Token = result, isAcceptedTerms = user.IsAcceptedPolicyConditions };
				return response;
			}
			else
			{
				var otpCode = GenerateOtpCode(6);
				var token = GenerateRandomToken(32);
				user.OtpCode = otpCode;
				user.TempToken = token;
				// Stored in Unix seconds so that IsOtpCodeValid can judge expiry.
				user.OtpGeneratedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

				await _context.SaveChangesAsync();

				var info = LoginOtpEmailTemplate.GetTemplate(otpCode);
				var subject = "Login OTP";
				await _forgetPassword.SendEmailAsync(user.Email, subject, info);

				response.StatusCode = 200;
				response.message = "An OTP has been sent to your email address. Please check your inbox to proceed.";
				// The client must return this token together with the mailed code on its next
				// call.
				response.data = new { token, isEmailSent = true, isAcceptedTerms = user.IsAcceptedPolicyConditions };

				return response;
			}
		}
		else
		{
			await SetLastSessionResetDateAsync(user);
			user.LastAccessAt = DateTime.UtcNow;

			await _context.SaveChangesAsync();

			var result = _jwtToken.GenerateToken(user, 1);

			response.StatusCode = 200;
			response.message = "Logged in successfully.";
			response.data = new { user.FirstName, user.LastName, user.Email, user.AccountType, Token = result, isAcceptedTerms = user.IsAcceptedPolicyConditions };
			response.isEmailSent = false;
			return response;
		}
	}

	/// <summary>
	/// The same sign-in, open only to the Admin and Admin Staff roles. Any other account gets the
	/// reply of a wrong e-mail or password.
	/// </summary>
	public async Task<ExpandoObject> AdminLogin(LoginDto request)
	{
		var roleName = await _context.Users
			.Where(u => u.Email == request.Email)
			.Select(u => u.UserRole.Name)
			.FirstOrDefaultAsync();

		// An unknown e-mail yields a null role name, which fails here too, so it gets the same 401
		// reply as a non-admin account.
		if (roleName != "Admin" && roleName != "Admin Staff")
		{
			dynamic response = new ExpandoObject();
			response.StatusCode = 401;
			response.message = "Invalid email or password.";
			return response;
		}

		return await Login(request);
	}
}
