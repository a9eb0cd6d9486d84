/*
 * Gives generated template classes a shared output buffer. Write appends text to a StringBuilder
 * that only subclasses can read. ToStringHelper converts values with the invariant culture, so
 * numbers and dates render the same on every machine. The empty base classes let each template
 * derive from its own named base while sharing this behaviour.
 */
using System;
using System.Globalization;
using System.Text;

namespace CalroRel.CodeGeneration.Templates
{
    /// <summary>Collects the text that a generated template writes.</summary>
    public abstract class TemplateBase
    {
        public class ToStringInstanceHelper
        {
            public string ToStringWithCulture(object objectToConvert)
            {
                // Example: 1.5 renders as "1.5" under any current culture, and a null object
                // yields an empty string.
                return Convert.ToString(objectToConvert, CultureInfo.InvariantCulture);
            }
        }

        public ToStringInstanceHelper ToStringHelper { get; } = new ToStringInstanceHelper();

        protected StringBuilder GenerationEnvironment { get; } = new StringBuilder();

        public void Write(string textToAppend)
        {
            // Text accumulates in call order, and appending null leaves the buffer unchanged.
            GenerationEnvironment.Append(textToAppend);
        }
    }
}

namespace CalroRel.CodeGeneration.Templates.Database
{
    public abstract class DatabaseAdminBase : TemplateBase { }
    public abstract class SyncPatchBase : TemplateBase { }
    public abstract class SyncPatch2Base : TemplateBase { }
    public abstract class DataBaseCreationBase : TemplateBase { }
    public abstract class DatabaseCatalogBase : TemplateBase { }
    public abstract class DatabaseExtensionBase : TemplateBase { }
    public abstract class DatabaseTempBase : TemplateBase { }
    public abstract class DatabaseUserBase : TemplateBase { }
}

namespace CalroRel.CodeGeneration.Templates.Database2
{
    public abstract class CRUDBase : TemplateBase { }
}
