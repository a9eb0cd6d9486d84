/*
 * Declares an empty class with no members, state or behavior.
 */
namespace CalroRel.CodeGeneration.Context
{
    public class TemplateContext
    {
    }
}
