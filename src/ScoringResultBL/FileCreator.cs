/*
 * Declares FileCreator, a class with no members.
 */
namespace ScoringResultBL
{
    public class FileCreator
    {
    }
}
