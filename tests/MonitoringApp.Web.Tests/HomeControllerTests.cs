/*
 * Integration tests for the light panel web app. Each test boots WebProgram in memory through
 * WebApplicationFactory and drives it with form posts and GETs. It checks both the returned HTML
 * and the SQLite rows, read through a second ConnectionToDB on the same file. Covered are the
 * login form, registration with validation and a duplicate-email check, and login that records a
 * time but no password. Also covered are the light status and switching pages, and logout with
 * login history.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using MonitoringApp.Entities;
using Xunit;

namespace MonitoringApp.Web.Tests
{
    /// <summary>
    /// Each test starts the panel afresh on a new database in the working folder.
    /// </summary>
    public class HomeControllerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own factory and host.
        /// </summary>
        private readonly WebApplicationFactory<WebProgram> factory = new WebApplicationFactory<WebProgram>();
        private readonly HttpClient client;

        public HomeControllerTests()
        {
            // Pooled SQLite connections can keep the file open, so they are cleared first to let
            // the delete succeed. CreateClient then starts the host, which recreates the file and
            // its single light row.
            SqliteConnection.ClearAllPools();
            File.Delete("MononitoringAppDBHighQuality.db");
            client = factory.CreateClient();
        }

        public void Dispose()
        {
            // Disposing the factory stops the host; the database file stays until the next
            // constructor deletes it.
            factory.Dispose();
        }

        private string Post(string url, params string[] fields)
        {
            // Each field is written as 'name=value'. Only the text before the first '=' and the
            // text between the first and any second '=' are used.
            var form = fields.Select(f => f.Split('=')).Select(p => new KeyValuePair<string, string>(p[0], p[1]));
            // .Result blocks on the asynchronous call so the tests stay synchronous. The body is
            // returned whatever the status code is.
            var response = client.PostAsync(url, new FormUrlEncodedContent(form)).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        private string Get(string url)
        {
            return client.GetStringAsync(url).Result;
        }

        private string Register(string email, string password, string confirmPassword)
        {
            // UserName and FullName are fixed; only the fields the validation tests vary are
            // parameters.
            return Post("/Home/Registration", "UserName=jan", "FullName=Jan Kowalski", "Email=" + email, "Password=" + password, "ConfirmPassword=" + confirmPassword);
        }

        /// <summary>
        /// A separate context on the same file the host uses, so assertions see what the controller
        /// saved.
        /// </summary>
        private static ConnectionToDB Db()
        {
            return new ConnectionToDB(new DbContextOptionsBuilder<ConnectionToDB>().UseSqlite("Data Source=MononitoringAppDBHighQuality.db").Options);
        }

        [Fact]
        public void HomePageShowsLoginForm()
        {
            var page = Get("/");

            Assert.Contains("action=\"/Home/LightPanel\"", page);
            Assert.Contains("name=\"Login\"", page);
            Assert.Contains("name=\"Password\"", page);
        }

        [Fact]
        public void RegistrationStoresUserAndShowsHome()
        {
            Assert.Contains("name=\"ConfirmPassword\"", Get("/Home/Registration"));

            var page = Register("jan@example.com", "secret1", "secret1");

            Assert.Contains("<h1>Logowanie</h1>", page);
            using (var db = Db())
            {
                var user = db.RegisterUsers.Single(u => u.Email == "jan@example.com");
                Assert.Equal("Jan Kowalski", user.FullName);
                // Neither stored password field may contain the submitted password as it was
                // typed.
                Assert.DoesNotContain("secret1", user.Password + user.ConfirmPassword);
            }
        }

        /// <summary>
        /// Three rejected forms: an empty email, a five-character password, and a confirmation that
        /// differs. None of them may add a row.
        /// </summary>
        [Theory]
        [InlineData("", "secret1", "secret1")]
        [InlineData("jan@example.com", "short", "short")]
        [InlineData("jan@example.com", "secret1", "secret2")]
        public void RegistrationRejectsIncompleteForm(string email, string password, string confirmPassword)
        {
            Assert.Contains("Uzupelnij poprawnie formularz", Register(email, password, confirmPassword));
            using (var db = Db())
            {
                Assert.Empty(db.RegisterUsers);
            }
        }

        [Fact]
        public void RegistrationRejectsStoredEmail()
        {
            Register("jan@example.com", "secret1", "secret1");

            // A second registration with an email already stored is refused, even with a different
            // password.
            Assert.Contains("Podany Email znajduje sie juz w bazie danych", Register("jan@example.com", "other12", "other12"));
        }

        [Fact]
        public void LoginRecordsTimeAndOpensPanel()
        {
            Register("jan@example.com", "secret1", "secret1");

            var page = Post("/Home/LightPanel", "Login=jan@example.com", "Password=secret1");

            Assert.Contains("Swiatlo 1: wylaczone", page);
            using (var db = Db())
            {
                // Exactly one login row is expected. Its Password stays null and its LoginTime is
                // the current local time, within a minute.
                var login = db.Users.Single();
                Assert.Equal("jan@example.com", login.Login);
                Assert.Null(login.Password);
                Assert.True((DateTime.Now - login.LoginTime).TotalMinutes < 1);
            }
        }

        [Fact]
        public void LoginRejectsWrongPassword()
        {
            Register("jan@example.com", "secret1", "secret1");

            Assert.Contains("Email lub haslo jest nieprawidlowe", Post("/Home/LightPanel", "Login=jan@example.com", "Password=secret2"));
            using (var db = Db())
            {
                // A failed login writes no login row.
                Assert.Empty(db.Users);
            }
        }

        [Fact]
        public void LightPanelShowsStatusOnlyFromLightStatus()
        {
            // The status line for the seeded light appears only on the LightStatus page, while
            // both pages carry the switch links.
            var status = Get("/Home/LightStatus");
            var panel = Get("/Home/LightPanel");

            Assert.Contains("Swiatlo 1: wylaczone", status);
            Assert.Contains("/Home/SwitchPinOn", status);
            Assert.Contains("/Home/SwitchPinOff", status);
            Assert.DoesNotContain("Swiatlo 1", panel);
            Assert.Contains("/Home/SwitchPinOn", panel);
        }

        [Fact]
        public void SwitchingDrivesPinAndStoresStatus()
        {
            // The panel runs the board's gpio utility, here the stand-in in stubs/.
            var gpio = Directory.CreateTempSubdirectory().FullName;
            // These variables are process-wide, so the in-memory host sees them too. The stubs
            // folder, five levels above the test output folder, is put first on PATH so its gpio
            // command is found.
            Environment.SetEnvironmentVariable("GPIO_STUB_DIR", gpio);
            Environment.SetEnvironmentVariable("PATH", Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs")) + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Pin 17 is read back as a file named 17 under GPIO_STUB_DIR. It must hold '1' after
            // switching on and '0' after switching off.
            var pin = Path.Combine(gpio, "17");

            var on = Get("/Home/SwitchPinOn");
            Assert.Contains("Swiatlo 1: wlaczone", on);
            Assert.Equal("1", File.ReadAllText(pin).Trim());

            var off = Get("/Home/SwitchPinOff");
            Assert.Contains("Swiatlo 1: wylaczone", off);
            Assert.Equal("0", File.ReadAllText(pin).Trim());
        }

        [Fact]
        public void LogoutEndsLatestLoginAndHistoryListsLogins()
        {
            Register("jan@example.com", "secret1", "secret1");
            Register("ola@example.com", "secret1", "secret1");
            // Two logins in order; logout must close only the later one and leave the earlier
            // LogoutTime null.
            Post("/Home/LightPanel", "Login=jan@example.com", "Password=secret1");
            Post("/Home/LightPanel", "Login=ola@example.com", "Password=secret1");

            Assert.Contains("<h1>Logowanie</h1>", Get("/Home/Logout"));

            using (var db = Db())
            {
                Assert.Null(db.Users.Single(u => u.Login == "jan@example.com").LogoutTime);
                Assert.NotNull(db.Users.Single(u => u.Login == "ola@example.com").LogoutTime);
            }
            // The history lists both logins, the one still open included.
            var history = Get("/Home/LoginHistory");
            Assert.Contains("<td>jan@example.com</td>", history);
            Assert.Contains("<td>ola@example.com</td>", history);
        }
    }
}
