/*
 * Describes one named scan attribute whose value is kept as a string and tagged with one of five
 * value kinds.
 */
using System;

namespace Agilent.MicroArrayScanner.ExtDataLib
{
    public enum eAttributeType
    {
        // valid types
        eString,
        eInt,
        eFloat,
        ePath,
        eDateTime
    }

    public class AGWScanAttribute
    {
        public string Name { get; set; }
        public eAttributeType Type { get; set; }
        public string Value { get; set; }
    }
}
