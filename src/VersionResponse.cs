/*
 * Holds the msg and version_number fields of a version reply, which JSON fills by property name.
 */
namespace DrataLin
{
    public class VersionResponse
    {
        public string msg { get; set; }
        public string version_number { get; set; }
    }
}
