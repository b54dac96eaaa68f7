/*
 * Holds an application identifier and its label in two public string fields.
 */
using System;

namespace melnolia.common.router.miura
{
    public class Application
    {
        public String applicationIdentifier;
        public String applicationLabel;
    }
}
