using System.Reflection;

// The version of Scanner.exe: Help > About shows it and the online check compares it with the
// published version (both read the file version, which the compiler takes from this attribute).
// It is the version the instrument's version manifest names for the host libraries.
[assembly: AssemblyVersion("1.0.0.0")]
