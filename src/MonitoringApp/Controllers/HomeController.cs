/*
 * An MVC controller for a small light-monitoring site backed by a SQLite file. It registers
 * accounts, checks logins against stored password hashes, records each successful login and stamps
 * the newest one on logout. It also switches one light on or off. Each action builds options for
 * the same database file and opens and disposes its own context, so nothing is held between
 * requests. A successful login redirects to LightStatus, which renders the LightPanel view with
 * all light rows; the switch actions update the first light row, drive pin 17 through the GPIO
 * utility, then redirect back to LightStatus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using MonitoringApp.Entities;
using MonitoringApp.Models;

namespace MonitoringApp.Controllers
{
    public class HomeController : Controller
    {
        public IActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Renders the panel view with no model; the populated panel comes from LightStatus.
        /// </summary>
        public ActionResult LightPanel()
        {
            return View();
        }

        /// <summary>
        /// The GET form is served from the view named "View", which the POST action also returns on
        /// each failure.
        /// </summary>
        public ActionResult Registration()
        {
            return View("View");
        }

        /// <summary>
        /// Lists the recorded logins, with login and any logout times, as the view's model.
        /// </summary>
        public ActionResult LoginHistory()
        {
            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");

            using (var context = new ConnectionToDB(builder.Options))
            {
                
                // ToList runs the query inside the using block, so the list stays usable after the
                // context is disposed.
                List<Users> users = context.Users.ToList();

                if (users != null)
                {
                    return View(users);

                }
            }

            return View();
        }


        /// <summary>
        /// Rejects the form unless every field is filled and the password has at least six
        /// characters and matches its confirmation; for example "abc12" fails on length before any
        /// database access.
        /// </summary>
        [HttpPost]
        public ActionResult Registration(RegisterUser registerUser)
        {
            if (registerUser.UserName == null || registerUser.Email == null || registerUser.ConfirmPassword == null
                || registerUser.UserName == null
                || registerUser.FullName == null || registerUser.Password == null || registerUser.Password.Length < 6
                || registerUser.Password != registerUser.ConfirmPassword)
            {
                TempData["testmsg"] = " Uzupelnij poprawnie formularz ";
                return View("View");
            }

            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");

            // Flag for the view: false by default and set true only when the email is already
            // registered.
            ViewBag.StatusMessage = false;
                

            using (var context = new ConnectionToDB(builder.Options))
            {
                // Email is the only uniqueness check; user names may repeat.
                if (context.RegisterUsers.Any(x => x.Email == registerUser.Email))
                {
                    ViewBag.StatusMessage = true;
                    ViewBag.Message = "Podany Email znajduje sie juz w bazie danych";
                    return View("View");
                }

                // Only a salted hash of the password is stored; the confirmation equals it.
                var passwordHash = new PasswordHasher<RegisterUser>().HashPassword(registerUser, registerUser.Password);
                context.Add(new RegisterUser
                        {
                            UserName = registerUser.UserName,
                            FullName = registerUser.FullName,
                            Email = registerUser.Email,
                            Password = passwordHash,
                            ConfirmPassword = passwordHash

                        });

                    context.SaveChanges();


            }

            return View("Index");
        }


        /// <summary>
        /// The route binds this POST to /Home/LightPanel, so the login form posts to the panel's
        /// address while a GET there still reaches LightPanel.
        /// </summary>
        [HttpPost]
        [Route("/Home/LightPanel")]
        public ActionResult Login(Users user)
        {

            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");

            ViewBag.LoginStatus = false;
            

            using (var context = new ConnectionToDB(builder.Options))
            {
                // The submitted Login is matched against the registered Email; if several rows
                // share it, the first one returned is used.
                var userQuery = context.RegisterUsers.FirstOrDefault(x => x.Email == user.Login);

                // Only Failed is rejected, so SuccessRehashNeeded also logs the user in; the
                // stored hash is not rewritten.
                if (userQuery != null && user.Password != null && new PasswordHasher<RegisterUser>().VerifyHashedPassword(userQuery, userQuery.Password, user.Password) != PasswordVerificationResult.Failed)
                {
                    // The login is recorded without its password.
                    context.Add(new Users
                    {
                        Login = user.Login,
                        LoginTime = DateTime.Now

                    });

                    context.SaveChanges();

                    return RedirectToAction("LightStatus");
                }

                // An unknown email and a wrong password give the same message, and the home view
                // is rendered with LoginStatus true.
                ViewBag.LoginStatus = true;
                ViewBag.Message = "Email lub haslo jest nieprawidlowe";
                
                return View("Index");
            }
            
        }

        public ActionResult LightStatus()
        {
            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");

            using (var context = new ConnectionToDB(builder.Options))
            {

                List<LightStatus> light = context.LightStatuses.ToList();
                    
                if (light != null)
                {
                    context.SaveChanges();
                    return View("LightPanel", light);
                }

            }

            return this.Ok(200);
        }

        /// <summary>
        /// The row is saved as on before the pin is driven, so if starting the process throws, the
        /// row already reads on.
        /// </summary>
        public ActionResult SwitchPinOn()
        {
            
            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");


            using (var context = new ConnectionToDB(builder.Options))
            {
                // Only the first row is used; with no rows nothing is written and an OK result is
                // returned instead of the panel.
                var status = context.LightStatuses.FirstOrDefault();

                if (status != null)
                {
                   
                   status.Status = true;
                   context.LightStatuses.Update(status);
                    context.SaveChanges();
                    
                    // The board's GPIO utility drives pin 17; the request chooses no part of the command.
                    var info = new ProcessStartInfo("gpio", new[] { "-g", "write", "17", "1" });

                    info.RedirectStandardOutput = true;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;

                    using var process = Process.Start(info);
                    // Reading all output before WaitForExit keeps a full output pipe from stalling
                    // the child process.
                    process.StandardOutput.ReadToEnd();

                    process.WaitForExit();

                    // The row is passed as route values, so its properties go into the redirect's
                    // query string; LightStatus takes no parameters.
                    return RedirectToAction("LightStatus", status);
                }
               

            }
            return this.Ok(200);
        }

        /// <summary>
        /// Mirrors SwitchPinOn, storing false and writing 0 to pin 17.
        /// </summary>
        public ActionResult SwitchPinOff()
        {
         
            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");


            using (var context = new ConnectionToDB(builder.Options))
            {
                var status = context.LightStatuses.FirstOrDefault();

                if (status != null)
                {                    
                    status.Status = false;
                    context.Update(status);
                    context.SaveChanges();
                   
                    // The board's GPIO utility drives pin 17; the request chooses no part of the command.
                    var info = new ProcessStartInfo("gpio", new[] { "-g", "write", "17", "0" });

                    info.RedirectStandardOutput = true;
                    info.CreateNoWindow = true;
                    info.UseShellExecute = false;
                   
                    using var process = Process.Start(info);
                    process.StandardOutput.ReadToEnd();

                    process.WaitForExit();
                    return RedirectToAction("LightStatus", status);
                }


            }

            return this.Ok(200);
        }

        /// <summary>
        /// No user is identified here, so the logout time goes on whichever login record is newest;
        /// with no records it just shows the home view.
        /// </summary>
        public ActionResult Logout()
        {

            DbContextOptionsBuilder<ConnectionToDB> builder = new DbContextOptionsBuilder<ConnectionToDB>();

            builder.UseSqlite("Data Source=MononitoringAppDBHighQuality.db");


            using (var context = new ConnectionToDB(builder.Options))
            {
                // OrderBy then LastOrDefault picks the newest login; records at 09:00 and 10:30
                // give the 10:30 one.
                var userQuery = context.Users.OrderBy(x => x.LoginTime).LastOrDefault();

                if (userQuery != null)
                {
                    userQuery.LogoutTime = DateTime.Now;
                    context.Update(userQuery);
                    context.SaveChanges();


                    return View("Index");
                }
            }
            return View("Index");
        }



    }
}
