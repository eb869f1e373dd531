/// <summary>
/// How a piece is drawn, read from ElementType[ICON_TYPE_INDEX]: an OVERLAY piece (a bomb,
/// GemTypes.TYPE_BOMB) shows the icon GemData.getIconNameByData names over the gem.
/// </summary>
enum GemViewType
{
	OVERLAY = 2
}
