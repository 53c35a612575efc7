/*
 * One stored light: a key and a true/false status, which is false on a new row.
 */
namespace MonitoringApp.Entities
{
    public class LightStatus
    {
        public int Id { get; set; }
        public bool Status { get; set; }
    }
}
