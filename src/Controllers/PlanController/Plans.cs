/*
 * An authenticated controller routed as api/Plans; it defines no actions, so it serves nothing.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace e_signature_dotnet.src.Controllers.PlanController
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class Plans : ControllerBase
    {
        public Plans()
        {

        }
    }
}
