/*
 * Result of a sync call: success flag, uid and id.
 */
using System.Reflection;
using System;

[Obfuscation( Exclude = true, ApplyToMembers = true )] 
class SynchronizeResult
{
    public bool result { get; set; }
    public String uid { get; set; }
    public String id { get; set; }
}
