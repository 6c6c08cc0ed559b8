/*
 * Serves the MVC home page, setting its title before rendering the default view.
 */
using System.Web.Mvc;

namespace MelbeVel.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.Title = "Home Page";

            return View();
        }
    }
}
