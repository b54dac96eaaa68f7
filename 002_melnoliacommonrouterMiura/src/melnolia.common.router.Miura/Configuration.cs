/*
 * Holds a configuration identifier and a version string in two public fields.
 */
using System;

namespace melnolia.common.router.miura
{
    public class Configuration
    {
        public String identifier;
        public String version;
    }
}
