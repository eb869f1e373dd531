/*
 * Reflection metadata pairing a MemberInfo with its Type and an IsField flag.
 */
using System;
using System.Reflection;


namespace LitJson
{
    internal struct PropertyMetadata
    {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}
