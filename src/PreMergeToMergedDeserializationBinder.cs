using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace _817_WPF
{
    // .PRG files were written when the assembly was called "HG1_WPF"; map that name (also inside generic
    // type names) to the current assembly (817_WPF). Everything else binds as usual (null).
    public sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Unrelated types return null, so the formatter binds them normally.
            if (!assemblyName.StartsWith("HG1_WPF") && !typeName.Contains("HG1_WPF, ")) return null;
            string Exe = Assembly.GetExecutingAssembly().FullName;
            // Rewrites the assembly reference up to the closing bracket inside generic arguments,
            // e.g. List`1[[...sHeader, HG1_WPF, Version=...]].
            typeName = Regex.Replace(typeName, @"HG1_WPF, Version=[^\]]*", Exe);
            if (assemblyName.StartsWith("HG1_WPF")) assemblyName = Exe;
            return Type.GetType(typeName + ", " + assemblyName);
        }
    }
}
