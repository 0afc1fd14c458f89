/*
 * Declares an empty public class with no fields or methods.
 */
namespace TSAgentModel
{
    public class Class1
    {
    }
}
