/*
 * Plain data holder for three strings: asset ID, result and session ID.
 */
namespace DrataLin
{
    public class RegisterResponse
    {
        public string assetID { get; set; }
        public string result { get; set; }
        public string sessionID { get; set; }
    }
}
