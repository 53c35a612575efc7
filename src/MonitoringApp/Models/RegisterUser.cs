/*
 * Registration form data, also kept as a table row; the web tests check that stored passwords
 * differ from the submitted text.
 */
namespace MonitoringApp.Models
{
    public class RegisterUser
    {
        public int Id { get; set; }
        public string UserName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string ConfirmPassword { get; set; }
    }
}
