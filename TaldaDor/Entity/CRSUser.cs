/*
 * Holds one user's ID, password, name, type and role flags as plain settable properties, with no
 * checks of its own.
 */
namespace TaldaDor.Entity
{
    public class CRSUser
    {
        public string UserId { get; set; }
        public string Password { get; set; }
        public string Name { get; set; }
        public int UserType { get; set; }
        public bool Admin { get; set; }
        public bool Editor { get; set; }
        public bool Viewer { get; set; }
        public bool Consolidator { get; set; }
        public bool LoggedIn { get; set; }
        public bool DBExclusiveUse { get; set; }
        public bool TableEditor { get; set; }
    }
}
