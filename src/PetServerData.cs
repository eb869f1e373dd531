/*
 * Server record of one pet: level, state code and "type.subtype" string.
 */
using System.Reflection;
using System;

[Obfuscation( Exclude = true, ApplyToMembers = true )] 
class PetServerData
{
    public int currentLevel { get; set; }
    public int state { get; set; }
    public String type { get; set; }
}
