/// <summary>
/// The languages Locale knows, numbered by their Windows LCIDs, the language codes the game uses
/// everywhere else (lng/{LCID}.xml, AppConfig.AvailableLanguages).
/// </summary>
enum Codepages
{
	Bulgarian = 1026,
	Czech = 1029,
	German = 1031,
	Greek = 1032,
	English = 1033,
	Spanish = 1034,
	French = 1036,
	Japanese = 1041,
	Korean = 1042,
	Polish = 1045,
	Portuguese = 1046,
	Russian = 1049,
	Turkish = 1055,
	Latvian = 1062,
	Lithuanian = 1063,
	Chinese = 2052
}
