using System;

namespace MonitoringApp.Entities
{
    /// <summary>
    /// One login: the email given (its password is bound from the form, not stored), when it
    /// began and when it was logged out.
    /// </summary>
    public class Users
    {
        public int Id { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }
        public DateTime LoginTime { get; set; }
        public DateTime? LogoutTime { get; set; }
    }
}
