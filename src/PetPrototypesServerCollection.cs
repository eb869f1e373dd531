/*
 * Pet prototypes from the server, keyed by string id, plus default damages.
 */
using System.Collections.Generic;
using System.Reflection;
using System;

[Obfuscation( Exclude = true, ApplyToMembers = true )] 
class PetPrototypesServerCollection
{
    public Dictionary< String, PetPrototype > pets { get; set; }
    public List< int > defaultDamages { get; set; }
}
