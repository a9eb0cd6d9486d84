/*
 * Holds the generation input: a version record with a name, a version and a LIKE mask for client
 * versions, and an entity list.
 */
using System.Collections.Generic;

namespace CalroRel.CodeGeneration
{
    public class Config
    {
        public ConfigVersion ConfigVersion { get; set; } = new ConfigVersion();
        /// <summary>
        /// The list can only be filled, not replaced.
        /// </summary>
        public List<Entity> Entities { get; } = new List<Entity>();
    }

    public class ConfigVersion
    {
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        /// <summary>LIKE pattern that a client's configuration version must match.</summary>
        public string VersionMasked { get; set; } = "";
    }
}
