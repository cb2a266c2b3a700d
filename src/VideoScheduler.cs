/*
 * Declares an empty VideoScheduler class with no members.
 */
namespace DrataLin
{
    public class VideoScheduler
    {
    }
}
