/*
 * Lets code read an attribute's metadata class Type through a single read-only property.
 */
using System;
using System.Security;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Serialization
{
    internal interface IMetadataTypeAttribute
    {
        Type MetadataClassType { get; }
    }
}
