using System.Collections.Generic;
using System.Linq;

namespace CalroRel.CodeGeneration
{
    /// <summary>What an entity and its tabular sections share: a table with a key and a sync filter.</summary>
    public abstract class Table
    {
        public string Name { get; set; } = "";
        public string KeyField { get; set; } = "";
        public List<Field> Fields { get; } = new List<Field>();

        public IEnumerable<Field> FieldsExceptKey
        {
            get { return Fields.Where(f => f.Name != KeyField); }
        }

        public bool LastField(string name)
        {
            return Fields[Fields.Count - 1].Name == name;
        }

        /// <summary>SQL condition on the rows a device gets; "" when none.</summary>
        public string SyncFilter { get; set; } = "";
        /// <summary>The filter goes through the table's _filterids on SyncFilterColumn.</summary>
        public bool SyncFilterIsComplicated { get; set; }
        public string SyncFilterColumn { get; set; } = "";
        public List<Parameter> SyncFilterParameters { get; } = new List<Parameter>();
    }

    public class Entity : Table
    {
        public string Schema { get; set; } = "";
        public List<TabularSection> TabularSections { get; } = new List<TabularSection>();
        /// <summary>Changes are picked by the session's office.</summary>
        public bool OfficeDepended { get; set; }
    }

    /// <summary>Child table [Schema].[Entity_Section] whose rows point at the parent through [Ref].</summary>
    public class TabularSection : Table
    {
        /// <summary>Fields that identify a row within its parent.</summary>
        public List<Field> TabularSectionKeys { get; } = new List<Field>();

        public bool HasTabularSectionKey
        {
            get { return TabularSectionKeys.Count > 0; }
        }

        public IEnumerable<Field> TabularFieldsExceptRefAndKey
        {
            get { return Fields.Where(f => f.Name != "Ref" && f.Name != KeyField); }
        }

        public IEnumerable<Field> TabularFieldsExceptKeys
        {
            get { return FieldsExceptKey.Where(f => !TabularSectionKeys.Any(k => k.Name == f.Name)); }
        }

        /// <summary>The section's filter as its select-changes query uses it; "" when none.</summary>
        public string SyncFilterPatched { get; set; } = "";
        /// <summary>The plain condition used when only the parent's filter is complicated.</summary>
        public string SyncFilterSimple { get; set; } = "";
    }

    public class Field
    {
        public string Name { get; set; } = "";
        public string SqlTypeShort { get; set; } = "";
        /// <summary>False for a reference to another entity.</summary>
        public bool SimpleType { get; set; }
    }

    public class Parameter
    {
        public string Name { get; set; } = "";
        public string SqlTypeShort { get; set; } = "";
    }
}
