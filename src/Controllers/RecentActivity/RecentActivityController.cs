/*
 * Declares a plain class with only an empty constructor and no base type, routes or actions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.RecentActivity
{
    public class RecentActivityController
    {
        public RecentActivityController()
        {
        }
    }
}
