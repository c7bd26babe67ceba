/*
 * Attribute whose constructor accepts a string that it neither stores nor exposes.
 */
namespace A
{
    using System;
    using System.Runtime.CompilerServices;

    internal class AssemblyInfoAttribute : Attribute
    {
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
