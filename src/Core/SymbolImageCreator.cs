/*
 * Declares an empty class with no members or behaviour.
 */
namespace Core
{
    public class SymbolImageCreator
    {
    }
}
