/*
 * Native dialog modes with explicit values 0 and 1.
 */
using UnityEngine;

namespace NativeDialogModes
{
	public enum eModes
	{
		WEBVIEW_DIALOG_MODE = 0,
		FAST_APP_SWITCH_SHARE_DIALOG = 1
	}

}
