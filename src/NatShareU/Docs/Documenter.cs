/*
 * Declares three attribute types whose constructors accept documentation keys but store nothing,
 * so applying them only marks code.
 */
using System;

namespace NatShareU.Docs
{
    public sealed class DocAttribute : Attribute
    {
        public DocAttribute(string descriptionKey) {}
        public DocAttribute(string summaryKey, string descriptionKey) {}
    }

    public sealed class CodeAttribute : Attribute
    {
        public CodeAttribute(string key) {}
    }

    public sealed class RefAttribute : Attribute
    {
        public RefAttribute(params string[] keys) {}
    }
}
